/*
 * Watches a DeepLinkSource named "deepLinkList" for links keyed "promo" and activates them one at
 * a time through DeepLinkAction.ActivateDeepLink. The pending list is rebuilt on Start, on resume,
 * on focus loss and after each activation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;

public class DeepLinkProcessor : MonoBehaviour
{
    private DeepLinkSource _source;
    private List<DeepLinkSource.LinkEntry> _pendedLinks;

    /// <summary>
    /// Subclasses return false to hold processing; the routine checks again every second.
    /// </summary>
    protected virtual bool CanProcess()
    {
        return true;
    }

    private void Start()
    {
        Log.Write($"{nameof(DeepLinkProcessor)}", "Start()");
        _source = new DeepLinkSource("deepLinkList");
        UpdateLinks();
        StartCoroutine(ProcessRoutine());
    }

    private void OnApplicationPause(bool paused)
    {
        Log.Write($"{nameof(DeepLinkProcessor)}", "OnApplicationPause({0})", paused);
        if(!paused)
            UpdateLinks();
    }

    private void OnApplicationFocus(bool focused)
    {
        Log.Write($"{nameof(DeepLinkProcessor)}", "OnApplicationFocus({0})", focused);
        if(!focused)
            UpdateLinks();
    }

    private void UpdateLinks()
    {
        _pendedLinks = new List<DeepLinkSource.LinkEntry>();
        if(_source != null)
        {
            var links = _source.GetLinks();
            if(links != null)
                links = links.Where(l => l != null && l.key == "promo");
            if(links != null)
                _pendedLinks = links.ToList();
        }
    }

    private IEnumerator ProcessRoutine()
    {
        WaitForSeconds wait = new WaitForSeconds(1);
        while(true)
        {
            if(_pendedLinks.Count == 0 || !CanProcess())
            {
                yield return wait;
                continue;
            }
            DeepLinkSource.LinkEntry link = _pendedLinks[0];
            bool activateComplete = false;
            // The callback fires on success and failure alike, so each answered link is dismissed
            // and removed while the loop waits frame by frame.
            DeepLinkAction.ActivateDeepLink(link.value, (bool a) =>
            {
                _source.DismissLink(link);
                _pendedLinks.Remove(link);
                activateComplete = true;
            });
            while(!activateComplete)
                yield return null;
            UpdateLinks();
        }
    }
}
