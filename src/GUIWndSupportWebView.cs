/*
 * Shows a support FAQ in a web view once the window's opening effect has finished. Start launches
 * a coroutine that waits while isEffectRunning, then ShowSupportView(true) creates the helper on
 * first use. It loads the FAQ HTML for the current language from the asset bundle, with
 * FAQ_SUPPORT_URL as base URL. A close handler hides the view before the window closes.
 */
using ALNOMEX;
using System.Collections;
using UnityEngine;

public class GUIWndSupportWebView : GUIWindow
{
    public Renderer webView;

    private GUIWndSettings.WebViewHelper webViewHelper;
    private const string FAQ_SUPPORT_URL = "https://faq.example/aquapolis/responsive/";
    protected override void Start()
    {
        base.Start();
        StartCoroutine(WaitAndShowWebView());

        OnBeforeWindowClosed += delegate(GUIWindow a) { ShowSupportView(false); };
    }

    private void ShowSupportView(bool show)
    {
        if (show)
        {
            if (webViewHelper == null)
            {
                webViewHelper = new GUIWndSettings.WebViewHelper(webView.gameObject,null,false);
                // The asset name is the current language followed by "FAQ"; if the bundle lacks
                // it, "EnglishFAQ" is used.
                string localFileName = Localize.Instance.CurrentLanguage + "FAQ";
                if (!AssetBundleLoader.ContainsAsset(localFileName))
                {
                    localFileName = "EnglishFAQ";
                }
                TextAsset asset = AssetBundleLoader.LoadTextAsset(localFileName);
                webViewHelper.uniWebView.LoadHTMLString(asset.text, FAQ_SUPPORT_URL);

            }
            webViewHelper.uniWebView.Show();
        }
        else
        {
            if (webViewHelper != null)
                webViewHelper.uniWebView.Hide();


        }
    }

    private IEnumerator WaitAndShowWebView()
    {
        // Checks once per frame end, so the view appears on the first frame after the effect
        // stops.
        while (isEffectRunning)
        {
            yield return new WaitForEndOfFrame();
        }

        ShowSupportView(true);
    }

}
