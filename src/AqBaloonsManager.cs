/*
 * Creates a copy of the prefab's GameObject and returns the AqBaloon on that copy.
 */
using UnityEngine;

public class AqBaloonsManager : MonoBehaviour
{
  public AqBaloon BaloonPrefab;

  public AqBaloon SpawnBaloon()
  {
    GameObject go = Instantiate(BaloonPrefab.gameObject);
    return go.GetComponent<AqBaloon>();
  }
}
