/*
 * Shows short user messages through one static handler. The static constructor installs a handler
 * that only logs, then tries to replace it with a native Android toast. Show reports any exception
 * instead of throwing, so callers never fail because of a toast.
 */
using System;
using UnityEngine;

public static class Toast
{
    #region Constructors
    static Toast()
    {
        // Set before the attempt so a handler exists even if the Android one cannot be built.
        mHandler = new GenericToast();
        try
        {
            mHandler = new AndroidToast();
        }
        catch (Exception ex)
        {
            // Any failure creating the Android Java classes is reported, and the logging handler
            // stays in place.
            ALNOMEX.Log.ReportException(ex);
        }
    }
    #endregion

    #region Static Members
    public static void Show(string text)
    {
        try
        {
            mHandler.Show(text);
        }
        catch(Exception ex)
        {
            ALNOMEX.Log.ReportException(ex);
        }
    }
    #endregion

    #region HelperClasses
    private interface IToast
    {
        void Show(string text);
    }

    private class GenericToast : IToast
    {
        public void Show(string text)
        {
            // Logged at error level so the message is still visible where no native toast exists.
            ALNOMEX.Log.Error("[Toast] {0}", text);
        }
    }

    private class AndroidToast : IToast, ALNOMEX.ILogHelper
    {
        private const int LENGTH_SHORT = 0;
        private const int LENGTH_LONG = 1;

        public AndroidToast()
        {
        }

        private AndroidJavaClass mUnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        private AndroidJavaClass mToastClass = new AndroidJavaClass("android.widget.Toast");

        private AndroidJavaObject currentActivity
        {
            get { return mUnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"); }
        }

        public void Show(string text)
        {
            // currentActivity is fetched from Java on every access; here it guards against showing
            // without an activity.
            if (currentActivity == null)
            {
                ALNOMEX.LogHelperExtenstion.error(this, "Current activity == null");
                return;
            }

            // Android toasts must be created on the UI thread, so the work is posted there with
            // runOnUiThread.
            currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                CreateAndShowToast(text);
            }));
        }

        private void CreateAndShowToast(string text)
        {
            // LENGTH_LONG is the value Android's Toast uses for its long duration.
            var toastInstance = mToastClass.CallStatic<AndroidJavaObject>("makeText", currentActivity, text, AndroidToast.LENGTH_LONG);
            if (toastInstance == null)
            {
                ALNOMEX.LogHelperExtenstion.error(this, "Toast Instance == null");
                return;
            }
            toastInstance.Call("show");
        }
    }
    #endregion

    #region Members
    private static IToast mHandler;
    #endregion

    #region Debug
    /// <summary>
    /// Exposed in the debug menu to show a sample message.
    /// </summary>
    [DebugMenu("GUI")]
    private static void TestToast()
    {
        Show("Test toast message!");
    }
    #endregion
}
