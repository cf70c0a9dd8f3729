// Stand-in for UniWebView 2 (the native web view plugin): there is no native view, so nothing is
// shown; a loaded page reports itself loaded on the next frame through OnLoadComplete.
using SdkSupport;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public event LoadCompleteDelegate OnLoadComplete;

    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    public bool backButtonEnable = true;

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        SdkCallbacks.Later(() => { if (this != null) OnLoadComplete?.Invoke(this, true, null); });
    }

    // No native view: there is nothing to show, hide or spin.
    public void Show() { }
    public void Hide() { }
    public void SetShowSpinnerWhenLoading(bool show) { }
}

public class UniWebViewEdgeInsets
{
    public int top, left, bottom, right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

// The native view's screen size in points: on this stand-in's phone a point is a pixel.
public static class UniWebViewHelper
{
    public static int screenWidth => Screen.width;
    public static int screenHeight => Screen.height;
}
