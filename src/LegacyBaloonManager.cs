/*
 * Animates floating balloons above buildings with a gentle up-and-down bob. Each balloon is
 * registered against its holder building. Every Update moves each balloon whose building asks for
 * the animation, re-reading that flag from the building only every ten frames. Destroyed balloon
 * transforms are pruned lazily, when Update meets the first one.
 */
using UnityEngine;
using System.Collections.Generic;

public class LegacyBaloonManager : MonoBehaviour
{
    private static LegacyBaloonManager sInstance;
    List<BaloonEntry> mBaloons = new List<BaloonEntry>(100);

    public static LegacyBaloonManager Instance
    {
        get
        {
            if (sInstance == null)
            {
                GameObject go = GameObject.Find("LegacyBaloonManager");
                if (go == null)
                {
                    go = new GameObject("LegacyBaloonManager");
                    sInstance = go.AddComponent<LegacyBaloonManager>();
                }
                else
                {
                    sInstance = go.GetComponent<LegacyBaloonManager>();
                }
            }
            return sInstance;
        }
    }

    class BaloonEntry
    {
        public TileBuilding HolderBuilding;
        public Transform BaloonTransform;
        public bool CachedUpdateFlag;
        public int CacheFramesToLive;
    }

    public void RegisterBaloon(TileBuilding holder, Transform baloonTransform)
    {
        // Entries are keyed by balloon transform, so registering the same transform twice keeps
        // the first holder.
        int index = mBaloons.FindIndex(
            delegate(BaloonEntry e)
            {
                return e.BaloonTransform == baloonTransform;
            });
        if (index == -1)
        {
            BaloonEntry baloon = new BaloonEntry { HolderBuilding = holder, BaloonTransform = baloonTransform };
            mBaloons.Add(baloon);
        }
    }

    public void UnregisterBaloon(Transform transform)
    {
        int index = mBaloons.FindIndex(
            delegate(BaloonEntry e)
            {
                return e.BaloonTransform == transform;
            });
        if (index != -1)
        {
            mBaloons.RemoveAt(index);
        }
    }

    /// <summary>
    /// Builds a new list of the surviving entries rather than removing in place; Unity reports
    /// destroyed objects as equal to null, which is what this filters out.
    /// </summary>
    void UnregisterNulls()
    {
        List<BaloonEntry> newBaloons = new List<BaloonEntry>();
        for (int i = 0, cnt = mBaloons.Count; i < cnt; i++)
        {
            if (mBaloons[i].BaloonTransform != null)
            {
                newBaloons.Add(mBaloons[i]);
            }
        }
        mBaloons = newBaloons;
    }

    void Update()
    {
        float time = Time.time * 4f;

        for (int i = 0, cnt = mBaloons.Count; i < cnt; i++) 
        {
            BaloonEntry entry = mBaloons[i];
            if (entry.BaloonTransform == null)
            {
                UnregisterNulls();
                // Stops after pruning, so balloons after the destroyed one are not moved this
                // frame and catch up on the next.
                break;
            }

            // New entries start at 0, so the first frame drops to -1 and reads the flag at once;
            // BaloonEntry is a class, so these writes persist in the list.
            if (--entry.CacheFramesToLive <= 0)
            {
                entry.CachedUpdateFlag = entry.HolderBuilding.BaloonNeedsUpDownAnimation;
                entry.CacheFramesToLive = 10;
            }
            if (entry.CachedUpdateFlag)
            {
                Vector3 pos = entry.HolderBuilding.BaloonPosition;
                // The phase is offset by building x so neighbours bob out of step; for example
                // Time.time 1 and x 0.5 give sin(4 + 1.5) ≈ -0.705, so dy ≈ -0.018.
                float dy = Mathf.Sin((time + entry.HolderBuilding.Transform.position.x * 3f)) * 0.025f;
                entry.BaloonTransform.localPosition = new Vector3(pos.x, pos.y + dy, pos.z);
            }
        }
    }

}
