/*
 * Collects a support request (category, contact email and description) through on-device touch
 * keyboards, validates it and sends it to the backend together with the base64 local save file.
 * ShowSupport enqueues the window and preselects the category. Start records the labels' initial
 * texts as hints and fills in a known email. DescriptionTap and EMailTap open a keyboard and raise
 * an edit flag, and Update polls that shared keyboard each frame, copying the result into
 * stringMessage or stringEMail. Buy validates with TestIsOk, sends, shows a result popup and
 * closes.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using ALNOMEX;

public class GUIWndSupport : GUIWindow
{
    public GameObject[] choiceRadioMarkers;
    public tk2dTextMesh lblDescription;
    public tk2dTextMesh lblEMail;

    public GameObject plateErrorRed;

    public tk2dTextMesh lblErrorEmailEmpty;
    public tk2dTextMesh lblErrorDescrEmpty;
    public tk2dTextMesh lblErrorEmailWrong;
    public tk2dTextMesh lblBuy;

    public SpriteBlinkAndOnOff alertPanel;
    public tk2dTextMesh lblAlertText;

    private bool _editDescription;
    private bool _editEMail;
    int selectedTypeOfMessage = 0;

    private string hintTextEMail;
    private string hintTextDescription;

    /// <summary>
    /// The setter re-renders the label through updateInputText, so entering edit mode with empty
    /// text blanks the hint and leaving it restores the hint.
    /// </summary>
    private bool editDescription {
        get
        {
            return _editDescription;
        }
        set
        {
            _editDescription = value;
            updateInputText(lblDescription, stringMessage, hintTextDescription, value);
        }
    }
    private bool editEMail {
        get
        {
            return _editEMail;
        }
        set {
            _editEMail = value;
            updateInputText(lblEMail, stringEMail, hintTextEMail, value);
        }
    }
    /// <summary>
    /// The static defaultEmail is initialised before any instance exists, so this initializer can
    /// read it.
    /// </summary>
    private string stringEMail = defaultEmail;
    private string stringMessage = string.Empty;
    private TouchScreenKeyboard keyboard;

    /// <summary>
    /// Evaluated once for the type from the first Google account on the device. The null result is
    /// replaced by an empty string, so this field is never null.
    /// </summary>
    private static readonly string defaultEmail = GetAndroidEmail() ?? string.Empty;

    public static void ShowSupport(SupportType sType)
    {
        WindowsController.EnqueueWithInitHandler(
            Prefabs.WndSupport,
            delegate(GUIWindow sender)
            {
                GUIWndSupport wnd = (GUIWndSupport)sender;
                // The enum value is passed as its number in string form and parsed back in Select,
                // which also uses it as the marker index.
                wnd.Select(((int)sType).ToString());
                wnd.alertPanel.gameObject.SetActive(false);
            }
        );
    }

    protected override void Start()
    {
        base.Start();

        // Hints are captured only once, from whatever the labels show before any user text is
        // written into them.
        if (string.IsNullOrEmpty(hintTextEMail))
        {
            hintTextEMail = lblEMail.text;
            hintTextDescription = lblDescription.text;
            updateInputColors();
        }

        var email = Core.SocialManager.GetAnyEmail();
        Log.Write("GUIWndSupport", "defaultEmail={0} Core.SocialManager.GetAnyEmail()={1}", defaultEmail, email);
        // A non-null social email replaces the Android default, even an empty one; null keeps the
        // current value.
        stringEMail = email ?? stringEMail;

        // With no email the label keeps its hint text.
        if (!string.IsNullOrEmpty(stringEMail))
        {
            Utilities.setText(lblEMail, stringEMail);
        }
    }

    void Update()
    {
        // The keyboard is created in the same tap handler that raises the flag, so it exists
        // whenever it is read here. A done keyboard clears the flag, and its text becomes the
        // stored value.
        if (editDescription)
        {
            if (keyboard.done)
            {
                editDescription = false;
                Utilities.setText(lblDescription, keyboard.text);
                stringMessage = keyboard.text;
            }
            if (keyboard.wasCanceled)
            {
                editDescription = false;
            }
        }
        // Both edit modes read the same keyboard field; only the one whose flag is set consumes
        // it.
        if (editEMail)
        {
            if (keyboard.done)
            {
                editEMail = false;
                Utilities.setText(lblEMail, keyboard.text);
                stringEMail = keyboard.text;

            }
            if (keyboard.wasCanceled)
            {
                editEMail = false;
            }
        }

        // Runs every frame so the colours follow text changes from the keyboard.
        updateInputColors();
    }


    void updateInputColors()
    {
        updateInputColor(lblEMail, stringEMail);
        updateInputColor(lblDescription, stringMessage);
    }

    void updateInputColor(tk2dTextMesh textMesh, string text)
    {
        // Gray marks an empty value (the label shows its hint) and black marks real text.
        Color color = string.IsNullOrEmpty(text) ? Color.gray : Color.black;
        if (textMesh.color != color)
        {
            textMesh.color = color;
        }
    }

    void updateInputText(tk2dTextMesh textMesh, string text, string hintText, bool editing)
    {
        // With empty text the label is blank while editing and shows the hint otherwise; "abc" is
        // shown as "abc" in both cases.
        Utilities.setText(textMesh, string.IsNullOrEmpty(text) ? (editing ? string.Empty : hintText) : text);
    }

    /// <summary>
    /// Editor keyboard emulation: a backspace anywhere in this frame's input removes one character
    /// and ignores the rest. Other input is appended unless it contains a newline or carriage
    /// return, so "ab" added to "x" gives "xab".
    /// </summary>
    void editInputInUnityEditor(tk2dTextMesh textMesh, string hintText, ref string text)
    {
        var edited = false;
        if (Input.inputString.IndexOf('\b') >= 0)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = text.Substring(0, text.Length - 1);
                edited = true;
            }
        }
        else if (!string.IsNullOrEmpty(Input.inputString) && Input.inputString.IndexOf('\n') < 0 && Input.inputString.IndexOf('\r') < 0)
        {
            text = text + Input.inputString;
            edited = true;
        }
        if (edited)
        {
            updateInputText(textMesh, text, hintText, true);
        }
    }

    void Select(string n)
    {
        // int.Parse throws on a non-numeric argument.
        selectedTypeOfMessage = int.Parse(n);
        SelectTab(selectedTypeOfMessage);
    }

    /// <summary>
    /// Activates only the marker whose index equals selectedTypeOfMessage.
    /// </summary>
    void SelectTab(int n)
    {
        for (int i = 0; i < choiceRadioMarkers.Length; i++)
        {
            choiceRadioMarkers[i].SetActive(i == selectedTypeOfMessage);
        }
    }

    void DescriptionTap()
    {
        alertPanel.gameObject.SetActive(false);
        editDescription = true;

        // Opened without autocorrection and as multiline, starting from the current message.
        keyboard = TouchScreenKeyboard.Open(stringMessage, TouchScreenKeyboardType.Default, false, true);
    }

    void EMailTap()
    {
        alertPanel.gameObject.SetActive(false);
        editEMail = true;

        // If no email is stored yet, the keyboard starts from the Android account email.
        keyboard = TouchScreenKeyboard.Open(
            string.IsNullOrEmpty(stringEMail) ? defaultEmail : stringEMail, 
            TouchScreenKeyboardType.EmailAddress
        );
    }

    /// <summary>
    /// Checks run in order (email empty, email format, description empty), and the first failure
    /// shows its label and blinks the alert. All error labels are hidden first, so at most one is
    /// visible.
    /// </summary>
    bool TestIsOk()
    {
        lblErrorDescrEmpty.gameObject.SetActive(false);
        lblErrorEmailEmpty.gameObject.SetActive(false);
        lblErrorEmailWrong.gameObject.SetActive(false);

        Regex regexEmail = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");


        if (string.IsNullOrEmpty(stringEMail))
        {
            alertPanel.gameObject.SetActive(true);
            lblErrorEmailEmpty.gameObject.SetActive(true);
            alertPanel.blinkAndOn();
            return false;
        }

        if (!regexEmail.IsMatch(stringEMail))
        {
            alertPanel.gameObject.SetActive(true);
            lblErrorEmailWrong.gameObject.SetActive(true);
            alertPanel.blinkAndOn();
            return false;
        }

        if (string.IsNullOrEmpty(stringMessage))
        {
            alertPanel.gameObject.SetActive(true);
            lblErrorDescrEmpty.gameObject.SetActive(true);
            alertPanel.blinkAndOn();
            return false;
        }

        alertPanel.gameObject.SetActive(false);

        return true;
    }



    void Buy()
    {
        if (TestIsOk())
        {
            // sending data on server
            SendData(stringEMail, stringMessage, selectedTypeOfMessage);

            // show message
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // Reachability only selects the message text; SendData has already been called
                // either way.
                GUIErrorPopup.Show(Localize.Text("support_will_send"), SupportType.NONE, null, GUIErrorPopup.DecorType.none);
            }
            else
            {
                GUIErrorPopup.Show(
                    Localize.Text("support_success_sent"), 
                    SupportType.NONE,
                    null,
                    GUIErrorPopup.DecorType.none
                );
            }
            CloseSelf();
        }
    }

    /// <summary>
    /// Reads Settings.Secure android_id through JNI; any exception, including running off Android,
    /// yields null.
    /// </summary>
    private static string GetAndroidId()
    {
        try
        {
            var clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = clazz.GetStatic<AndroidJavaObject>("currentActivity");
            var resolver = activity.Call<AndroidJavaObject>("getContentResolver");
            var settings = new AndroidJavaClass("android.provider.Settings$Secure");
            return settings.CallStatic<string>("getString", resolver, "android_id");
        } catch(Exception) {
            // pass
        }
        return null;
    }

    /// <summary>
    /// Returns the name of the first com.google account, or null when there is none or any JNI call
    /// throws.
    /// </summary>
    private static string GetAndroidEmail()
    {
        try
        {
            var clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = clazz.GetStatic<AndroidJavaObject>("currentActivity");
            var account_manager = new AndroidJavaClass("android.accounts.AccountManager");
            var am = account_manager.CallStatic<AndroidJavaObject>("get", activity);
            var accounts = am.Call<AndroidJavaObject>("getAccountsByType", "com.google");
            var accountArray = AndroidJNIHelper.ConvertFromJNIArray<AndroidJavaObject[]>(accounts.GetRawObject());
            if (accountArray.Length > 0)
            {
                return accountArray[0].Get<string>("name");
            }
        } catch (Exception) {
        }
        return null;
    }

    static void SendData(string strEmail, string strMessage, int option)
    {
        // Without a save file an empty byte array is encoded.
        byte[] data = LocalSaveFile.Info.isExists ? LocalSaveFile.Info.GetSaveFileContent() : new byte[0];
        string strSaveFile64 = ALNOMEX.Digest.ToBase64(data);
        string languageShortCode = Localize.GetISO639_1_LanguageCode();
        string username = Core.SocialManager.GetUserName(null);
        // Sent with CallOneWay, so nothing here waits for or reads a response.
        BackEndRequest.CallOneWay(
            "support.addTicket",
            new
            {
                email = strEmail,
                description = strMessage,
                messageType = option,
                saveFile64 = strSaveFile64,
                userLang = languageShortCode,
                userName = username,
                androidEmail = defaultEmail,
            }
        );
    }

    /// <summary>
    /// The numeric values are sent as messageType and also index choiceRadioMarkers.
    /// </summary>
    public enum SupportType
    {
        COMMON = 0,
        FINANCIAL = 1,
        TECHNICAL = 2,
        NONE = 3
    }
}
