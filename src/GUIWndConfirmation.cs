/*
 * Yes/No dialog drawn on the "messages" layer. SetData sets the text and button labels and stores
 * the callback. The callback is fired from OnWindowClosed, so it reports whatever result holds at
 * close time, which is false unless Yes was pressed. A positive click delay hides both buttons
 * behind mini loading animations until the delay has passed.
 */
using System;
using UnityEngine;

public class GUIWndConfirmation : GUIWindow
{
    public override string layer { get {return "messages";} }

    public LocalizeTextField lbl_text;
    public LocalizeTextField lbl_yes;
    public LocalizeTextField lbl_no;

    public GameObject yesButton;
    public GameObject noButton;
    
    MiniLoadingAnimation yesMiniLoading;
    MiniLoadingAnimation noMiniLoading;

    /// <summary>
    /// Settings passed to SetData; forbidClose blocks closing until a button is pressed.
    /// </summary>
    public struct Params
    {
        public string text;
        public Action<bool> onResult;
        public bool forbidClose;
        public string yesText;
        public string noText;
        public float allowClickDelay;

        public Params(string text, Action<bool> onResult, bool forbidClose, string yesText, string noText, float allowClickDelay = 0f)
        {
            this.text = text;
            this.onResult = onResult;
            this.forbidClose = forbidClose;
            this.yesText = yesText;
            this.noText = noText;
            this.allowClickDelay = allowClickDelay;
        }
    }

    Action<bool> onResult;

    /// <summary>
    /// Defaults to false, which is what the callback receives if the window closes without a button
    /// press.
    /// </summary>
    bool result;

    public void SetData(Params parameters)
    {
        lbl_text.updateText(parameters.text);

        // An empty or null text keeps the prefab's own label.
        if (!string.IsNullOrEmpty(parameters.yesText))
            lbl_yes.updateText(parameters.yesText);
        if (!string.IsNullOrEmpty(parameters.noText))
            lbl_no.updateText(parameters.noText);

        onResult = parameters.onResult;
        closingProhibited = parameters.forbidClose;

        // Subscribed on every SetData call, so calling it twice would fire the callback twice.
        OnWindowClosed += a => onResult.Fire(result);

        if (parameters.allowClickDelay > 0f) {
            yesMiniLoading = new MiniLoadingAnimation(yesButton, true);
            yesButton.SetActive(false);
            noMiniLoading = new MiniLoadingAnimation(noButton, true);
            noButton.SetActive(false);
            // The delay is tied to this window and restores both buttons and stops their
            // animations.
            Timer.Delay(this, parameters.allowClickDelay, () => {
                yesMiniLoading.active = false;
                yesButton.SetActive(true);
                noMiniLoading.active = false;
                noButton.SetActive(true);
            });
        }
    }

    public void Yes()
    {
        // Closing is unlocked first so that CloseSelf succeeds even when forbidClose was set.
        closingProhibited = false;
        result = true;
        CloseSelf();
    }

    public void No()
    {
        closingProhibited = false;
        result = false;
        CloseSelf();
    }
}
