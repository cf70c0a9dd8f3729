/*
 * Keeps its object across scene loads and instantiates each non-null prefab in commonTrackers as
 * its child, so the created trackers persist with it.
 */
using UnityEngine;

public class StartTrackersSelector : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject[] commonTrackers;
    public UnityEngine.GameObject[] kakaoTrackers;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        for (int i = 0; i < commonTrackers.Length; i++)
        {
            if (commonTrackers[i] != null)
            {
                GameObject trackerInstance = Instantiate(commonTrackers[i]);
                trackerInstance.transform.parent = transform;
            }
        }
    }
}
