// Stand-in support for the service SDK stand-ins (not a vendor API): a native SDK answers through a
// message that arrives on a later frame, so the stand-ins run their answers from one hidden object.
using System;
using System.Collections;
using UnityEngine;

namespace SdkSupport
{
    internal sealed class SdkCallbacks : MonoBehaviour
    {
        static SdkCallbacks runner;

        // Runs the answer on the next frame (or after that many seconds of game time); a world reset
        // drops the hidden object and with it every answer still pending.
        public static void Later(Action answer, float seconds = 0f)
        {
            if (runner == null)
            {
                var go = new GameObject("SdkCallbacks") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                runner = go.AddComponent<SdkCallbacks>();
            }
            runner.StartCoroutine(Run(answer, seconds));
        }

        static IEnumerator Run(Action answer, float seconds)
        {
            if (seconds > 0f) yield return new WaitForSeconds(seconds);
            else yield return null;
            answer();
        }
    }
}
