/*
 * Modal question window with OK and Cancel buttons that reports which one was pressed. Show queues
 * the window, sets its text on init, and on close passes the stored result to the caller's
 * callback. The buttons are the only way to close it, because Start forbids any other closing.
 */
using UnityEngine;

public class GUIQuestion : GUIWindow
{
    public enum Results
    {
        Ok,
        Cancel,
        Yes
    }

    public tk2dTextMesh txtMessage;
    public SpriteButton btnOk;
    public SpriteButton btnCancel;

    public override string layer
    {
        get
        {
            return "messages";
        }
    }

    public Results result { get; private set; }

    public static void Show(string message, System.Action<Results> onClose)
    {
        WindowsController.EnqueueWithInitHandler<GUIQuestion>(Prefabs.GUIQuestion,
                                                              (wnd) => { Utilities.setText(wnd.txtMessage, message); },
                                                              true,
                                                              (wnd) => { onClose(((GUIQuestion)wnd).result); });
    }

    public static void ShowAskUserChangeSocial(string oldProviderId, string newProviderId, System.Action<Results> onClose)
    {
        // Builds the confirmation text from the localized names of the old and new social
        // providers.
        Show(Localize.Text("social_ask_change_user_confirm", new StringTemplate.QuickObject<string, string>(Core.SocialManager.GetProvider(oldProviderId).locName, Core.SocialManager.GetProvider(newProviderId).locName)), onClose);
    }

    protected override void Start()
    {
        base.Start();
        closingProhibited = true;

        btnOk.onRelease += () => CloseWithResult(Results.Ok);
        btnCancel.onRelease += () => CloseWithResult(Results.Cancel);
    }


    private void CloseWithResult(Results result)
    {
        // Closing must be allowed again before CloseSelf. The result is stored first so the close
        // callback can read it.
        closingProhibited = false;
        this.result = result;
        CloseSelf();
    }
}
