/*
 * Turns game milestones into conversion reports for the Android AdWords conversion tracker.
 * ReportConversionEvent logs the event, turns its float value into text and hands both to one
 * static handler. The abstract handler looks the event up in a table built once at construction.
 * When the event is found, it forwards the id, label, value and repeat flag to the platform call.
 * The Android handler makes that call through a lazily created Java class handle and the cached
 * current activity.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Android native bridge for Google AdWords SDK for "Conversion Tracking".
/// </summary>
internal static class GoogleAdWordsBinding
{
    public enum ConversionEventEnum
    {
        Install,
        TutorialCompleted,
        SevenLevelAchieved,
        Payment,
    }

    interface IAdWords
    {
        void ReportEvent(ConversionEventEnum evt, String value = "0.0");
    }

    /// <summary>
    /// Built once when the class is first used; every report goes through this one handler
    /// instance.
    /// </summary>
    static IAdWords sHandler = MakeHandler();

    static IAdWords MakeHandler()
    {

        return new AdWordsAndroidNative();
    }

    abstract class AdWordsHandler : IAdWords
    {
        /// <summary>
        /// Filled once in the constructor and never changed afterwards; an event with no entry is
        /// dropped without a report or an error.
        /// </summary>
        Dictionary<ConversionEventEnum, ConversionEntry> mEntries;
        protected abstract Dictionary<ConversionEventEnum, ConversionEntry> MakeEntries();

        public AdWordsHandler()
        {
            // MakeEntries is virtual and runs before any subclass constructor body, so an override
            // must build its table without relying on its own instance fields.
            mEntries = MakeEntries();
        }

        public void ReportEvent(ConversionEventEnum evt, String value = "0.0")
        {
            ConversionEntry entry;
            // TryGetValue copies the struct out; a missing event falls through and nothing is
            // sent.
            if (mEntries.TryGetValue(evt, out entry))
            {
                ReportWithConversionId(entry.id, entry.label, value, entry.isRepeatable);
            }
        }

        protected abstract void ReportWithConversionId(string id, string label, string value, bool isRepeatable);
    }

    class AdWordsAndroidNative : AdWordsHandler
    {
        AndroidJavaClass mAdWordsConversionReporter;
        AndroidJavaObject mAndroidApplicationActivity;

        AndroidJavaClass AdWordsConversionReporter
        {
            get
            {
                // Both Java handles are created on first use and kept for the handler's lifetime;
                // only the UnityPlayer class handle is released by the using block.
                if (mAdWordsConversionReporter == null)
                {
                    mAdWordsConversionReporter = new AndroidJavaClass("com.google.ads.conversiontracking.AdWordsConversionReporter");
                }

                if (mAndroidApplicationActivity == null)
                {
                    using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        mAndroidApplicationActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    }
                }

                return mAdWordsConversionReporter;
            }
        }

        protected override Dictionary<ConversionEventEnum, ConversionEntry> MakeEntries()
        {
            Dictionary<ConversionEventEnum, ConversionEntry> dict = new Dictionary<ConversionEventEnum, ConversionEntry>();
            dict.Add(ConversionEventEnum.TutorialCompleted, new ConversionEntry() { id = "YOUR_ADWORDS_CONVERSION_ID", label = "YOUR_TUTORIAL_COMPLETED_LABEL", isRepeatable = true });
            dict.Add(ConversionEventEnum.SevenLevelAchieved, new ConversionEntry() { id = "YOUR_ADWORDS_CONVERSION_ID", label = "YOUR_SEVEN_LEVEL_ACHIEVED_LABEL", isRepeatable = true });
            dict.Add(ConversionEventEnum.Payment, new ConversionEntry() { id = "YOUR_ADWORDS_CONVERSION_ID", label = "YOUR_PAYMENT_LABEL", isRepeatable = true });
            return dict;
        }

        protected override void ReportWithConversionId(string id, string label, string value, bool isRepeatable)
        {
            // The property is evaluated before the argument list, so its getter has already filled
            // mAndroidApplicationActivity by the time that field is read as the first argument.
            AdWordsConversionReporter.CallStatic("reportWithConversionId", mAndroidApplicationActivity, id, label, value, isRepeatable);
        }
    }

    struct ConversionEntry
    {
        public string id;
        public string label;
        public bool isRepeatable;
    }

    public static void ReportConversionEvent(ConversionEventEnum eventId, float eventValue = 0f)
    {
        ALNOMEX.Log.InlineFormat("GoogleAdWordsBinding", "Event: {0}, Value: {1}", eventId, eventValue);
        // The value is turned into text here because the handler chain and the Java method both
        // take it as a string.
        string value = StringConverter.ToString(eventValue);
        sHandler.ReportEvent(eventId, value);
    }

    /// <summary>
    /// Each of these debug entries fires one event with the default value of 0.
    /// </summary>
    [DebugMenu("GoogleAdWords")]
    static void ReportInstall()
    {
        ReportConversionEvent(ConversionEventEnum.Install);
    }

    [DebugMenu("GoogleAdWords")]
    static void ReportPayment()
    {
        ReportConversionEvent(ConversionEventEnum.Payment);
    }

    [DebugMenu("GoogleAdWords")]
    static void ReportSevenLevelAchieved()
    {
        ReportConversionEvent(ConversionEventEnum.SevenLevelAchieved);
    }

    [DebugMenu("GoogleAdWords")]
    static void ReportTutorialCompleted()
    {
        ReportConversionEvent(ConversionEventEnum.TutorialCompleted);
    }
}
