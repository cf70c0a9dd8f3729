/*
 * Adapts scene detail to the frame rate by switching GameObjects from an ordered list on and off.
 * Awake first turns every object off; in a low-memory or weak-CPU environment it then destroys all
 * of them and the component itself. Update counts frames over a timed window after a warming
 * period. Below MinFPS it turns off the last active object, and above MaxFPS it turns on the first
 * inactive one, so list order sets priority.
 */
using UnityEngine;

namespace ALNOMEX
{
    public class SceneLOD : MonoBehaviour
    {
        public GameObject[] LODObjects;
        /// <summary>
        /// Length of the current measuring window in seconds: intervalUp at start and after a
        /// raise, intervalDown after a drop, or 30 when no object was left to switch.
        /// </summary>
        private float interval;

        public float intervalDown = 5f;
        public float intervalUp = 0.5f;
        public float warmingInterval = 5f;

        /// <summary>
        /// A MinFPS of zero or less, or an intervalDown of 1 or less, turns off the frame-rate
        /// checks in Update.
        /// </summary>
        public int MinFPS = 15;
        public int MaxFPS = 50;

        private float mTime;
        /// <summary>
        /// Kept as a float so the division in Update gives fractional frames per second.
        /// </summary>
        private float mFrames;
        private bool mWarming = true;

        public void TurnOffAllAtOnce()
        {
            foreach (GameObject go in LODObjects)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
            // Disabling the component stops Update, so the objects cannot be switched back on
            // later.
            enabled = false;
        }

        void Awake()
        {
            interval = intervalUp;
            // All objects start inactive and Update only turns them back on one by one when the
            // frame rate stays above MaxFPS.
            DisableAll();
            DisableAllIfLowMem();
        }

        private void DisableAll()
        {
            // Each pass turns off one active object without logging; the loop ends when none are
            // left active.
            while (ApplyLODDown(true))
            {
            }
            Log.Trace("LOD: Disable ALL objects at start.");
        }

        private void DisableAllIfLowMem()
        {
            if (LowMemoryLogic.isLowMemoryEnvironment || SystemInfo.processorCount == 1 || SystemInfo.processorFrequency < 1500)
            {
                for (int i = LODObjects.Length - 1; i >= 0; --i)
                {
                    GameObject go = LODObjects[i];
                    if (go != null)
                    {
                        Destroy(go);
                    }
                }
                LODObjects = null;
                // With the array cleared and the component destroyed, no LOD switching happens at
                // all in such environments.
                Destroy(this);
            }
        }


        void Update()
        {
            float now = Time.realtimeSinceStartup;

            if (LODObjects.IsNullOrEmpty())
            {
                return;
            }
            if (MinFPS > 0 && intervalDown > 1f)
            {
                mFrames++;
                if (mFrames == 1)
                {
                    // The first counted frame marks the start of the window.
                    mTime = now;
                }
                else
                {
                    if (mWarming)
                    {
                        // don't make LOD switch during the warming interval
                        if (mTime + warmingInterval <= now)
                        {
                            mWarming = false;
                            // Resetting the count makes the next frame restart the window with a
                            // fresh start time.
                            mFrames = 0;
                        }
                    }
                    else
                    {
                        if (mTime + interval <= now)
                        {
                            // Example: 20 frames over a 0.5 second window gives 40 fps, which lies
                            // between 15 and 50, so nothing changes.
                            float fps = mFrames / interval;
                            mFrames = 0;
                            mTime = now;
                            if (fps < MinFPS)
                            {
                                interval = ApplyLODDown() ? intervalDown : 30f;
                            }
                            else if (fps > MaxFPS)
                            {
                                interval = ApplyLODUp() ? intervalUp : 30f;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null entries are skipped, and null is returned when no object qualifies.
        /// </summary>
        private GameObject GetObjectForLOD(bool up)
        {
            GameObject go;
            if (up)
            {
                for (int i = 0; i < LODObjects.Length; i++)
                {
                    go = LODObjects[i];
                    if (go != null && !go.activeSelf)
                    {
                        return go;
                    }
                }
            }
            else
            {
                for (int i = LODObjects.Length - 1; i >= 0; --i)
                {
                    go = LODObjects[i];
                    if (go != null && go.activeSelf)
                    {
                        return go;
                    }
                }
            }
            return null;
        }

        private bool ApplyLODDown(bool silent = false)
        {
            GameObject go = GetObjectForLOD(false);
            if (go != null)
            {
                if (!silent)
                {
                    Log.Trace(Time.realtimeSinceStartup + " LOD: Disable object: " + go.name);
                }
                go.SetActive(false);
                return true;
            }
            return false;
        }

        private bool ApplyLODUp(bool silent = false)
        {
            GameObject go = GetObjectForLOD(true);
            if (go != null)
            {
                if (!silent)
                {
                    Log.Trace(Time.realtimeSinceStartup + " LOD: Enable object: " + go.name);
                }
                go.SetActive(true);
                return true;
            }
            return false;
        }
    }
}
