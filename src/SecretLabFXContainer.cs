/*
 * Holds the lab's effect templates and copies them under sector objects.
 */
using UnityEngine;

public class SecretLabFXContainer : MonoBehaviour
{
    public GameObject fxOpenSectorInstance;
    public GameObject fxInProgressInstance;
    public GameObject fxReadyToLoad;
    public GameObject fxPrizeReady;
    public GameObject fxReadyToUnlock;
    public GameObject fxFireworks;

    /// <summary>
    /// When localGo is null, a copy of instanceGo is made and named like the template (without
    /// Unity's "(Clone)" suffix). It is parented and centred at the parent's local z. Otherwise
    /// localGo comes back unchanged. The caller must keep the returned object and pass it back as
    /// localGo, or every call makes a new copy.
    /// </summary>
    public GameObject GetObjectLocalCopy(GameObject instanceGo, GameObject localGo, Transform parentTransform)
    {
        GameObject returnGo;
        if (localGo == null)
        {
            returnGo = Instantiate(instanceGo);
            returnGo.name = instanceGo.name;
            returnGo.transform.parent = parentTransform;				
            returnGo.transform.localPosition = Vector3.zero + new Vector3(0, 0, parentTransform.localPosition.z);
        }
        else
        {
            returnGo = localGo;
        }
        return returnGo;
    }

    /// <summary>
    /// Unlike GetObjectLocalCopy, each call adds a new copy under parent at its local origin.
    /// </summary>
    public void InstallFX(GameObject source, GameObject parent)
    {
        GameObject go = Instantiate(source, parent.transform);
        go.name = source.name;
        go.transform.localPosition = Vector3.zero;
    }


}
