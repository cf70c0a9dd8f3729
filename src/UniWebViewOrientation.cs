/// <summary>
/// Portrait or landscape orientation for a UniWebView.
/// </summary>
public enum UniWebViewOrientation
{
    Portrait,
    LandScape
}
