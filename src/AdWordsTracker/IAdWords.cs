/*
 * Contract for reporting AdWords events and remarketing parameters. The value argument defaults to
 * the string "0.0".
 */
using System.Collections.Generic;

namespace AdWordsTracker
{
    interface IAdWords
    {
        void ReportEvent(AdWordsEvent evt, string value = "0.0");
        void ReportForRemarketing(IDictionary<string, object> parameters);
    }
}
