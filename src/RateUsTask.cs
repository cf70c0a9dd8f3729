/*
 * Queues the rate window, yields each frame until the window controller reports free, then hides
 * the loading indicator.
 */
using UnityEngine;
using System.Collections;

public class RateUsTask : Task
{
    #region implemented abstract members of Task

    public override System.Collections.IEnumerator Run()
    {
        WindowsController.EnqueueWindow(Prefabs.WndRateUs);

        while(!WindowsController.Instance.isWindowsControllerFree()) {
            yield return null;
        }

        WindowsController.ShowLoading(false);
    }

    #endregion
}
