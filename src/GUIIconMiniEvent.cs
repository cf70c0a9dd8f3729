/*
 * Mini event icon that shows the time left as a bar and a timer, and opens either pack receiving
 * or the pack store. A coroutine refreshes it every quarter second while the event is active and
 * not past its end date, then tells the main UI to hide the mini event.
 */
using System.Collections;
using UnityEngine;

public class GUIIconMiniEvent : MonoBehaviour
{
    public tk2dTextMesh textTimer;
    public GUIProgressBar progressBar;
    public SpriteButton buttonOpen;
    public Renderer icon;

    private MiniEvent _miniEvent;

    private void Start()
    {
        _miniEvent = DataCore.Instance.miniEvent;
        buttonOpen.onRelease += buttonOpen_onRelease;
        StartCoroutine(UpdateRoutine());
    }

    public void SetIcon(Texture2D iconTexture)
    {
        if (icon != null)
        {
            CachedImageDownloader.ApplyTexture(icon, iconTexture);
        }
    }

    private void buttonOpen_onRelease()
    {
        // Unconsumed packs take priority; the store opens only when none are left.
        if (_miniEvent.notConsumedCount > 0)
        {
            GUIWndPackReceive.Show(_miniEvent);
        }
        else
        {
            GUIWndPackStore.Show();
        }
    }

    private IEnumerator UpdateRoutine()
    {
        var wait = new WaitForSeconds(0.25f);
        
        while (_miniEvent.isActive)
        {
            var leftSeconds = (_miniEvent.data.endDate - System.DateTime.UtcNow).TotalSeconds;
            if (leftSeconds < 0)
            {
                break;
            }

            // The bar shows the share of the whole event that is left, so 6 hours left of a 24
            // hour event gives 0.25.
            progressBar.setValue((float)(leftSeconds / (_miniEvent.data.endDate - _miniEvent.data.startDate).TotalSeconds));
            Utilities.setText(textTimer, Utilities.timeFromInt((int)leftSeconds, Utilities.TimeFormat.HH_MM_SS | Utilities.TimeFormat.Days_Hours));
            yield return wait;
        }

        SceneControl.Instance.mainUIController.ShowMiniEvent(false);
    }
}
