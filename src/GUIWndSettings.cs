/*
 * Drives a settings window with three tabs: audio, language and notification options; links to
 * social groups; and a help page. The window remembers the last chosen tab in the shared generic
 * config and reopens it unless the social tutorial forces the first tab. The help page is an HTML
 * text asset shown in a UniWebView placed over the faqView renderer. That web view has its own
 * show and hide calls, so tab selection, window open and close, and app pause all have to keep it
 * in step. Social buttons first check connectivity, then open the group pages and advance the
 * social tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;
using SocialPlugins;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;

public class GUIWndSettings : GUIWindow
{
    /// <summary>
    /// Indexed by tab number, so the order must match the Tabs values. The entry at the selected
    /// index is the only one left active.
    /// </summary>
    public GameObject[] windowTabs;
    public GameObject osxFAQTab;
    public GameObject socialTabHead;
    public LanguageIcon[] langSelected;
    public GameObject[] unactiveLang;
    public CheckBoxSpriteButton settingSoundCheckBox;
    public CheckBoxSpriteButton settingMusicCheckBox;
    public CheckBoxSpriteButton settingNotificationOnCheckBox;

    public tk2dTextMesh lbl_faqUidVersion, lbl_faqUidStandaloneOSX;
    public tk2dTextMesh faqHeaderInstance;
    public tk2dTextMesh faqMessageInstance;
    public Scroll faqScroll;
    public Renderer faqView;
    /// <summary>
    /// Filled by SetFAQData from numbered localization keys. The headers and messages are paired by
    /// index.
    /// </summary>
    private List<string> faqHeaders;
    private List<string> faqMessages;
    /// <summary>
    /// Clones made by SetFAQData, destroyed and cleared on each rebuild so text is never laid out
    /// twice.
    /// </summary>
    private List<GameObject> faqTexts = new List<GameObject>();
    private const float faqCaptionSize = 0.1f;
    private const float faqBottomMargin = 0.1f;
    private const float faqSpaceBtwHeaderAndDescr = 0.02f;
    private const string FAQ_BASE_URL = "https://studio.example/aquapolis/responsive/";
    private const string FAQ_HEADER_PREFIX = "faq_header_";
    private const string FAQ_MESSAGE_PREFIX = "faq_message_";
    /// <summary>
    /// Guard that makes SetFAQData run once. SwitchLanguage clears it so the next call rebuilds the
    /// text in the new language.
    /// </summary>
    private bool FAQSettingsInstalled;
    public GameObject VKSocialGroups;
    public GameObject socialGroupsCommon;
    public GameObject socialGroupsKakao;
    public enum Tabs
    {
        Settings = 0,
        Social = 1,
        Faq = 2
    }
    private int selectedTabIndex = 0;
    private Tutorial tutorial;
    public GameObject groupsMarker;
    private WebViewHelper webViewHelper;

    public override void WindowIsActive()
    {
        base.WindowIsActive();
        UpdateSocialItems();
    }

    /// <summary>
    /// tutorial is read before any SelectTab call because SelectTab uses it for the social tab.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (this.socialGroupsCommon)
            this.socialGroupsCommon.SetActive(true);
        if (this.socialGroupsKakao)
            this.socialGroupsKakao.SetActive(false);

        tutorial = SceneControl.Instance.tutorial;
        // While the social tutorial waits at its tab step, the first tab is forced and an arrow
        // points at the social tab header. Otherwise the saved tab is restored, with "0" as the
        // default.
        if (tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_TAB))
        {
            SelectTab("0");
            Render.MakeArrowForSprite(socialTabHead, -180, new Vector2(-0f, -0.1f));
        }
        else
        {
            SelectTab(SceneControl.Instance.genericConfig[GC_SELECTED_TAB_KEY, "0"]);
        }
        Utilities.setText(lbl_faqUidVersion, string.Format("v:{0} ID:{1}", GameInfo.AppBuildVersion, GameInfo.UserId));
        Utilities.setText(lbl_faqUidStandaloneOSX, string.Format("v:{0} ID:{1}", GameInfo.AppBuildVersion, GameInfo.UserId));

        OnOpened += GUIWndSettings_OnOpened;

        foreach (var item in GetComponentsInChildren<GUIWndSettingsSocialItem>(true))
            item.UpdateState();

        HideVKGroups();

        // Languages that can't be picked have all their sprites drawn in greyscale.
        foreach (GameObject go in unactiveLang)
        {
            foreach (tk2dSprite spr in go.GetComponentsInChildren<tk2dSprite>())
                spr.blackAndWhite = true;
        }
    }

    public override void Close()
    {
        base.Close();
        // The web view is hidden separately, after the base close.
        ShowFAQView(false);
    }

    /// <summary>
    /// Maps the enum to the string index; any value outside the enum falls to the settings tab. It
    /// also resets the hidden click counter.
    /// </summary>
    public void SelectTab(Tabs tab)
    {
        socialTabClicked = 0;
        switch (tab)
        {
            case Tabs.Settings:
            default:
                SelectTab("0");
                break;
            case Tabs.Social:
                SelectTab("1");
                break;
            case Tabs.Faq:
                SelectTab("2");
                break;
        }
    }

    private const int CLICKS_TO_SHOW_TOAST = 10;
    private int socialTabClicked;
    /// <summary>
    /// Every tenth call shows a toast with the VK catalog install flag and starts the count again.
    /// </summary>
    private void ActiveSocialTabClick()
    {
        socialTabClicked++;
        if (socialTabClicked >= CLICKS_TO_SHOW_TOAST)
        {
            socialTabClicked = 0;
            Toast.Show("Installed from VK catalog: " + Vkontakte.instaledFromCatalog.ToString());
        }
    }

    /// <summary>
    /// Hides the web view while the app is paused and shows it again on resume, but only when the
    /// help tab (2) is selected.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (selectedTabIndex == 2)
            ShowFAQView(!paused);
    }

    private void GUIWndSettings_OnOpened(GUIWindow Sender)
    {
        ShowFAQView(selectedTabIndex == 2);
    }

    /// <summary>
    /// int.Parse throws on a saved value that isn't a number. An index with no matching entry in
    /// windowTabs leaves every tab inactive and runs no tab-specific setup.
    /// </summary>
    private void SelectTab(string strIndex)
    {
        HideVKGroups();

        selectedTabIndex = int.Parse(strIndex);

        for (int i = 0; i < windowTabs.Length; i++)
        {
            windowTabs[i].SetActive(i == selectedTabIndex);
        }
        // Stored as the raw string so that Start can pass it straight back here next time.
        SceneControl.Instance.genericConfig[GC_SELECTED_TAB_KEY] = strIndex;

        switch (selectedTabIndex)
        {
            case 0:
                SetMainSettings();
                break;
            case 1:
                // Advances the tutorial's groups step and points its arrow at groupsMarker.
                if (tutorial != null)
                    tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_GROUPS, new Tutorial.arrowData(groupsMarker, 90, new Vector2(-0.05f, 0)));

                break;
            case 2:
                break;
        }

        ShowFAQView(selectedTabIndex == 2);
        UpdateSocialItems();
    }

    /// <summary>
    /// Showing needs faqView and no running window effect; if either fails the request is ignored
    /// and nothing is hidden. The helper and its page load happen only the first time, and later
    /// calls just show the existing view.
    /// </summary>
    private void ShowFAQView(bool show)
    {
        if (show)
        {
            if (!isEffectRunning && faqView)
            {
                if (webViewHelper == null)
                {
                    webViewHelper = new WebViewHelper(faqView.gameObject);
                    // The asset name is the language plus "FAQ". Example: with breakdowns off and
                    // a "_nobrake" variant present, "GermanFAQ" becomes "GermanFAQ_nobrake". If
                    // the chosen name is missing, "EnglishFAQ" is used, without that suffix.
                    string faqAssetName = Localize.Instance.CurrentLanguage + "FAQ";
                    if (!UserProfile.BreakdownEnabled && AssetBundleLoader.ContainsAsset(faqAssetName + "_nobrake"))
                    {
                        faqAssetName += "_nobrake";
                    }

                    if (!AssetBundleLoader.ContainsAsset(faqAssetName))
                    {
                        faqAssetName = "EnglishFAQ";
                    }

                    TextAsset textAsset = AssetBundleLoader.LoadTextAsset(faqAssetName);
                    // Relative links in the page resolve against FAQ_BASE_URL.
                    webViewHelper.uniWebView.LoadHTMLString(
                        textAsset.text, FAQ_BASE_URL);
                }

                webViewHelper.uniWebView.Show();
            }
        }
        else
        {
            if (webViewHelper != null)
            {
                webViewHelper.uniWebView.Hide();
            }
        }
    }

    /// <summary>
    /// Lays out the help text as tk2d text meshes inside a scroll area, as an alternative to the
    /// web view.
    /// </summary>
    private void SetFAQData()
    {
        if (FAQSettingsInstalled)
            return;

        FAQSettingsInstalled = true;
        bool check = true;
        faqHeaders = new List<string>();
        faqMessages = new List<string>();
        int cnt = 0;
        // Reads pairs 0, 1, 2 and so on until a key comes back as its own name, which is taken to
        // mean it is untranslated. The first index where either the header or the message is
        // missing ends the list.
        while (check)
        {
            string header = Localize.Text(FAQ_HEADER_PREFIX + cnt);
            string msg = Localize.Text(FAQ_MESSAGE_PREFIX + cnt);
            check = header != FAQ_HEADER_PREFIX + cnt && msg != FAQ_MESSAGE_PREFIX + cnt;
            if (check)
            {
                faqHeaders.Add(header);
                faqMessages.Add(msg);
                cnt++;
            }
        }

        foreach (GameObject go in faqTexts)
            DestroyImmediate(go);

        faqTexts.Clear();

        faqHeaderInstance.gameObject.SetActive(true);
        faqMessageInstance.gameObject.SetActive(true);

        // Half the visible height. Positions are measured from the centre, so layout starts at the
        // bottom edge plus faqCaptionSize.
        float faqSpaceSize = faqScroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.y / 2f;
        float pos = -faqSpaceSize + faqCaptionSize;

        // Runs backwards while pos grows upward, so the last entry sits at the bottom and entry 0
        // at the top. Example: with a height of 2, pos starts at -0.9. A message 0.3 tall moves it
        // to -0.58, where the header goes. A header 0.1 tall moves it to -0.48, and to -0.38 when
        // the entry isn't entry 0.
        for (int i = faqHeaders.Count - 1; i >= 0; i--)
        {
            tk2dTextMesh msg = Instantiate(faqMessageInstance.gameObject).GetComponent<tk2dTextMesh>();
            msg.transform.parent = faqMessageInstance.transform.parent;
            faqTexts.Add(msg.gameObject);
            Utilities.setText(msg, faqMessages[i]);
            msg.transform.localPosition = new Vector3(faqMessageInstance.transform.localPosition.x, pos, -.1f);
            pos += msg.GetComponent<Renderer>().bounds.size.y + faqSpaceBtwHeaderAndDescr;


            tk2dTextMesh header = Instantiate(faqHeaderInstance.gameObject).GetComponent<tk2dTextMesh>();
            header.transform.parent = faqHeaderInstance.transform.parent;
            faqTexts.Add(header.gameObject);
            Utilities.setText(header, faqHeaders[i]);
            header.transform.localPosition = new Vector3(faqHeaderInstance.transform.localPosition.x, pos, -.1f);

            //bold
            tk2dTextMesh headerOutline = Instantiate(faqHeaderInstance.gameObject).GetComponent<tk2dTextMesh>();
            headerOutline.transform.parent = faqHeaderInstance.transform.parent;
            faqTexts.Add(headerOutline.gameObject);
            Utilities.setText(headerOutline, faqHeaders[i]);
            headerOutline.transform.localPosition = new Vector3(faqHeaderInstance.transform.localPosition.x + 0.003f, pos, -.1f);

            pos += header.GetComponent<Renderer>().bounds.size.y;
            // Adds one header height as a gap between entries. Entry 0 is left out because the
            // title goes above it after faqBottomMargin.
            if (i > 0)
                pos += header.GetComponent<Renderer>().bounds.size.y;
        }

        pos += faqBottomMargin;

        // Title at the top, drawn twice with the same offset trick as the headers.
        tk2dTextMesh hh = Instantiate(faqHeaderInstance.gameObject).GetComponent<tk2dTextMesh>();
        hh.transform.parent = faqHeaderInstance.transform.parent;
        faqTexts.Add(hh.gameObject);
        Utilities.setText(hh, Localize.Text("FAQ"));
        hh.transform.localPosition = new Vector3(faqHeaderInstance.transform.localPosition.x, pos, -.1f);

        tk2dTextMesh faq = Instantiate(faqHeaderInstance.gameObject).GetComponent<tk2dTextMesh>();
        faq.transform.parent = faqHeaderInstance.transform.parent;
        faqTexts.Add(faq.gameObject);
        Utilities.setText(faq, Localize.Text("FAQ"));
        faq.transform.localPosition = new Vector3(faqHeaderInstance.transform.localPosition.x + 0.003f, pos, -.1f);

        // The templates are turned off again so only the clones show.
        faqHeaderInstance.gameObject.SetActive(false);
        faqMessageInstance.gameObject.SetActive(false);

        faqScroll.height = faqScroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.y / SceneControl.texelSize;

        faqScroll.pageSize = 10;
        // The laid-out extent, from the bottom edge to the top of the title plus the margin, is
        // converted to texels and divided by the page size of 10. The result is rounded up so the
        // last partial page still scrolls into view.
        faqScroll.pagesCount = Mathf.CeilToInt((pos + faqSpaceSize + faqBottomMargin) / faqScroll.pageSize / SceneControl.texelSize);
        faqScroll.Commit();
    }
    /// <summary>
    /// Wraps the UniWebView on a given object and fits its insets to that object's on-screen
    /// rectangle.
    /// </summary>
    public class WebViewHelper
    {
        public UniWebView uniWebView { get; private set; }
        public WebViewHelper(GameObject boundsObj, Camera camera = null, bool showLoadingSpinner = false)
        {
            // An existing component is reused as it is, and its insets and spinner setting are not
            // touched. This is how a rebuilt helper after a language switch keeps the old
            // placement.
            uniWebView = boundsObj.GetComponent<UniWebView>();
            if (uniWebView == null)
            {
                uniWebView = boundsObj.AddComponent<UniWebView>();
                Bounds bounds = boundsObj.GetComponent<Renderer>().bounds;
                // Bounds are projected through the given camera, or the GUI camera by default, to
                // screen pixels.
                Vector3 min = (camera ?? SceneControl.Instance.guiCamera).WorldToScreenPoint(bounds.min);
                Vector3 max = (camera ?? SceneControl.Instance.guiCamera).WorldToScreenPoint(bounds.max);

                Log.Trace("View min={0} max={1}", min, max);
                // These ratios convert Unity screen pixels into the units UniWebViewHelper
                // reports.
                double wcoeff = Screen.width / (double) UniWebViewHelper.screenWidth;
                double hcoeff = Screen.height / (double) UniWebViewHelper.screenHeight;
                Log.Trace("View wcoeff = {0}", wcoeff);
                Log.Trace("View hcoeff = {0}", hcoeff);
                Log.Trace("View UniWebViewHelper.screenWidth = {0}", UniWebViewHelper.screenWidth);
                Log.Trace("View UniWebViewHelper.screenHeight = {0}", UniWebViewHelper.screenHeight);

                int sw = UniWebViewHelper.screenWidth;
                int sh = UniWebViewHelper.screenHeight;
                Log.Trace("View Screen.width = {0}", Screen.width);
                Log.Trace("View Screen.height = {0}", Screen.height);
                // Screen y grows upward, so top is taken from the height minus max.y and bottom is
                // min.y. Example: Screen.width 2048 with screenWidth 1024 gives wcoeff 2; min.x
                // 200 gives left 100, and max.x 1800 gives right 1024 - 900 = 124.
                int left = (int)(min.x / wcoeff);
                int right = sw - (int)(max.x / wcoeff);
                int top = sh - (int)(max.y / hcoeff);
                int bottom = (int)(min.y / hcoeff);

                Log.Trace("bounds={0} wmin={1} wmax={2} left={3} right={4} top={5} bottom={6}", bounds, min, max, left, right, top, bottom);
                uniWebView.insets = new UniWebViewEdgeInsets(top, left, bottom, right);
                uniWebView.SetShowSpinnerWhenLoading(showLoadingSpinner);
            }
        }
    }


    /// <summary>
    /// Guard used by the support and social actions. When the network is unreachable it closes
    /// every window, shows the loading error popup and returns false.
    /// </summary>
    public static bool CheckInternet()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            WindowsController.Instance.CloseAllWindows();
            GUIErrorPopup.Show("loading_error", GUIWndSupport.SupportType.TECHNICAL);
            return false;
        }
        return true;
    }

    public void GetSupport()
    {
        if (CheckInternet())
        {
            WindowsController.Instance.CloseAllWindows();
            GUIWndSupport.ShowSupport(GUIWndSupport.SupportType.COMMON);
        }
    }

    /// <summary>
    /// Makes the controls match the current audio, language and notification state. It also writes
    /// the sound flag to PlayerPrefs, as SoundOnOff does.
    /// </summary>
    private void SetMainSettings()
    {
        settingMusicCheckBox.state = SceneControl.Instance.audioManager.MusicEnabled;
        settingSoundCheckBox.state = SceneControl.Instance.audioManager.SoundEnabled;
        PlayerPrefs.SetInt("SoundEffectsEnabled", SceneControl.Instance.audioManager.SoundEnabled ? 1 : 0);
        var lang = Localize.GetLanguageEnum();
        // Turns on the marker of the icon whose language is current and turns off all others.
        foreach (var t in langSelected)
        {
            t.langSelected.SetActive(lang == t.langName);
        }
        settingNotificationOnCheckBox.state = LocalNotificationSheduler.NeedShedule;
    }

    /// <summary>
    /// Rebuilds the window in the new language. Dropping webViewHelper makes the next ShowFAQView
    /// load the page again for the new language.
    /// </summary>
    private void SwitchLanguage(string param)
    {
        Localize.Instance.SwitchLanguageByISOCode(param);
        SetMainSettings();
        // All tabs are made active while localization runs, and then only tab 0 is left on.
        // selectedTabIndex and the saved tab are not changed here.
        ActivateTab();
        Localize.Instance.LocalizeAll();
        UpdateLocalization();
        FAQSettingsInstalled = false;
        webViewHelper = null;
        UpdateSocialItems();
        ActivateTab(0);
    }

    /// <summary>
    /// A negative n activates every tab; otherwise only tab n is active.
    /// </summary>
    private void ActivateTab(int n = -1)
    {
        for (int i = 0; i < windowTabs.Length; i++)
        {
            windowTabs[i].SetActive(n < 0 || i == n);
        }
    }

    private void UpdateSocialItems()
    {
        foreach (var item in GetComponentsInChildren<GUIWndSettingsSocialItem>(true))
            item.UpdateState();
    }

    private void SoundOnOff()
    {
        SceneControl.Instance.audioManager.SoundEnabled = settingSoundCheckBox.state;
        PlayerPrefs.SetInt("SoundEffectsEnabled", SceneControl.Instance.audioManager.SoundEnabled ? 1 : 0);
        // Both audio toggles queue a save through PendSave(false) instead of saving right away.
        SceneControl.Instance.PendSave(false);
    }

    private void MusicOnOff()
    {
        SceneControl.Instance.audioManager.MusicEnabled = settingMusicCheckBox.state;
        SceneControl.Instance.PendSave(false);
    }

    private void NotificationOnOff()
    {
        LocalNotificationSheduler.NeedShedule = settingNotificationOnCheckBox.state;
        SceneControl.Instance.PendSave(false);
        // Notification changes are also sent to the back end with the current language.
        SendLangAndNotifSettings();
    }

    #region VKGroups

    /// <summary>
    /// Toggles the VK groups panel. Tab changes and Start always close it.
    /// </summary>
    private void ExpandVKGroups()
    {
        if (VKSocialGroups != null)
            VKSocialGroups.SetActive(!VKSocialGroups.activeSelf);
    }

    private void HideVKGroups()
    {
        if (VKSocialGroups != null)
            VKSocialGroups.SetActive(false);
    }

    /// <summary>
    /// When not logged in, the method logs in and calls itself again on success, so the
    /// subscription check runs with a session. After a failed login only the social items are
    /// refreshed.
    /// </summary>
    private void OpenVKGroup()
    {
        if (!CheckInternet())
            return;
        var vkProvider = Core.SocialManager.GetProvider<VkontakteProvider>();
        if (vkProvider.IsLogined)
        {
            vkProvider.CheckSubscribedOnGroup(VkontakteProvider.VKGroups.AquapolisSocialGroup, (subscribed) =>
            {
                if (subscribed)
                {
                    navigate("vk.com/aqua_polis");
                    tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
                }
                else
                {
                    // Quest credit is given only when a subscription is made here, not when the
                    // user was already subscribed.
                    vkProvider.SubscribeOnGroup(VkontakteProvider.VKGroups.AquapolisSocialGroup, (success) =>
                    {
                        if (success)
                        {
                            navigate("vk.com/aqua_polis");
                            tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
                            dataCore.questManager.JointToVKGroup("vk.com/aqua_polis");
                        }
                    });
                }
            });
        }
        else
        {
            vkProvider.Login((logined) =>
            {
                UpdateSocialItems();
                if (logined) OpenVKGroup();
            });
        }
    }

    private void OpenVKGamesGroup()
    {
        if (!CheckInternet())
            return;
        var vkProvider = Core.SocialManager.GetProvider<VkontakteProvider>();
        if (vkProvider.IsLogined)
        {
            vkProvider.CheckSubscribedOnGroup(VkontakteProvider.VKGroups.VkontakteGamesGroup, (subscribed) =>
            {
                if (subscribed)
                {
                    navigate("vk.com/vkgames");
                    tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
                }
                else
                {
                    vkProvider.SubscribeOnGroup(VkontakteProvider.VKGroups.VkontakteGamesGroup, (success) =>
                    {
                        if (success)
                        {
                            navigate("vk.com/vkgames");
                            tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
                            DataCore.questCore.JointToVKGroup("vk.com/vkgames");
                        }
                    });
                }
            });
        }
        else
        {
            vkProvider.Login((logined) =>
            {
                UpdateSocialItems();
                if (logined) OpenVKGamesGroup();
            });
        }
    }

    /// <summary>
    /// On Android the app link is used only if the native app is installed. iOS tries the app link
    /// and then the web page, and other platforms open the web page. The tutorial finishes on every
    /// path.
    /// </summary>
    private void OpenFBGroup()
    {
        if (!CheckInternet())
            return;
        if (Application.platform == RuntimePlatform.Android)
        {
            if (FacebookProvider.IsNativeApplicationInstalled)
            {
                navigate("fb://page/353141431469190");
            }
            else
            {
                navigate("facebook.com/AquapolisGame");
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            LaunchFacebookCoroutineForIOS("fb://profile/353141431469190", GameUris.CompleteScheme("facebook.com/AquapolisGame"));
        }
        else
        {
            navigate("facebook.com/AquapolisGame");
        }

        tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
    }
    /// <summary>
    /// Opens the app link, then also opens the web address if no more than one second of level time
    /// passed during that call.
    /// </summary>
    private void LaunchFacebookCoroutineForIOS(string fbScheme, string httpScheme)
    {
        float start = Time.timeSinceLevelLoad;
        navigate(fbScheme);
        if (Time.timeSinceLevelLoad - start <= 1)
        {
            navigate(httpScheme);
        }
    }

    private static void navigate(string url)
    {
        Core.OpenURL(url);
    }

    private void OpenTWGroup()
    {
        if (!CheckInternet())
            return;
        navigate("twitter.com/AquapolisGame");
        tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
    }

    private void OpenGPGroup()
    {
        if (!CheckInternet())
            return;
        navigate("plus.google.com/u/0/114788351788059405465/posts");
        tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
    }

    private void OpenInstGroup()
    {
        if (!CheckInternet())
            return;
        navigate("instagram.com/aquapolis_game");
        tutorial.SocialTutorialProgress(Tutorial.ST_STEPS.ST_FINISH);
    }

    #endregion

    /// <summary>
    /// Static, so other code can send these settings too. The work runs on a coroutine through
    /// CoroutineHelper.
    /// </summary>
    public static void SendLangAndNotifSettings()
    {
        CoroutineHelper.StartCoroutineWrapper(WaitAndSendLangAndNotifSettings());
    }

    private static IEnumerator WaitAndSendLangAndNotifSettings()
    {
        // Polls once a second with no limit until the data is in sync, so the request may wait for
        // as long as that takes.
        while (!DataCore.AllDataIsActual) //Wait for data to sync
            yield return new WaitForSeconds(1f);
        
        var userEmail = string.Empty;
        if (string.IsNullOrEmpty(userEmail))
        {
            // Uses the Facebook provider's email when there is one; otherwise an empty email is
            // sent.
            var faceProvider = Core.SocialManager.GetProvider<FacebookProvider>();
            if (faceProvider != null && !string.IsNullOrEmpty(faceProvider.userEmail))
                userEmail = faceProvider.userEmail;
        }

        int notify = LocalNotificationSheduler.NeedShedule ? 1 : 0;
        // Sends the ISO 639-1 language code, the notification flag as 1 or 0, and the email.
        BackEndRequest.CallWithSession("user.setSettings",
            new { lang = Localize.GetISO639_1_LanguageCode(), notify, email = userEmail });
    }

    /// <summary>
    /// Generic config key holding the last selected tab index as a string.
    /// </summary>
    private const string GC_SELECTED_TAB_KEY = "SETTINGS::SELECTED_TAB";
}
