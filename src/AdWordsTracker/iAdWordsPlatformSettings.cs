/*
 * Contract that builds a per-platform table mapping AdWords events to their conversion entries.
 */
using System.Collections.Generic;

namespace AdWordsTracker
{
    interface IAdWordsPlatformSettings
    {
        Dictionary<AdWordsEvent, AdWordsEntry> MakeEntries();
    }
}
