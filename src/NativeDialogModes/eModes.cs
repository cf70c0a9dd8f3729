namespace NativeDialogModes
{
	/// <summary>
	/// The facebook dialog mode types that match the native iOS SDK
	/// </summary>
	public enum eModes
	{
		WEBVIEW_DIALOG_MODE = 0,
		/// <summary>
		/// Implicitly 1, following the explicit 0 above.
		/// </summary>
		FAST_APP_SWITCH_SHARE_DIALOG
	}	
}
