/*
 * Holds one AdWords conversion entry (an id, a label and a repeat flag) and the events that such
 * entries are keyed by.
 */
namespace AdWordsTracker
{
    struct AdWordsEntry
    {
        public string id;
        public string label;
        public bool isRepeatable;
    }

    public enum AdWordsEvent
    {
        Install,
        FirstOpen,
        TutorialCompleted,
        SevenLevelAchieved,
        Payment
    }
}
