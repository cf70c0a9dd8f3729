/*
 * Keeps a list of deep links in PlayerPrefs under one key and merges new links from the native
 * Android side into it. Each GetLinks call reads the saved list, asks the native proxy for launch
 * links one index at a time, and keeps only those that parse as "promo" links. Links already saved
 * or dismissed during this instance's lifetime are dropped, and any that remain are appended and
 * written back. DismissLink removes a link from storage and remembers it in memory, so the native
 * side cannot bring it back while the same instance is in use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using ALNOMEX;

public class DeepLinkSource
{
    private string _storageName;
    /// <summary>
    /// Links dismissed through this instance; kept only in memory, so they are filtered out of
    /// native results only until the object is discarded.
    /// </summary>
    private List<LinkEntry> _removed = new List<LinkEntry>();
    /// <summary>
    /// Entries are joined with this separator on save and split on it on load; empty pieces are
    /// dropped when splitting.
    /// </summary>
    readonly string[] LINK_SEPARATOR = { "@@@" };
    public DeepLinkSource(string storageName = "deepLinkList")
    {
        _storageName = storageName;
    }

    public IEnumerable<LinkEntry> GetLinks()
    {
        return UpdateLinks();
    }

    public bool DismissLink(LinkEntry link)
    {
        // List.Remove uses LinkEntry.Equals (key and value), so only the first saved entry equal
        // to the link is removed.
        List<LinkEntry> savedLinks = GetSavedLinks().ToList();
        Log.Trace(string.Format("DeepLinkSource.SaveLinks try to remove link '{0}'", link));

        if (savedLinks.Remove(link))
        {
            Log.Trace(string.Format("DeepLinkSource.SaveLinks link '{0}' removed", link));
            // Recorded so that UpdateLinks drops the same link if the native proxy still reports
            // it.
            _removed.Add(link);
            SaveLinks(savedLinks);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Result is the saved list plus any new native links, in that order; storage is rewritten only
    /// when something new was added.
    /// </summary>
    IEnumerable<LinkEntry> UpdateLinks()
    {
        var links = GetSavedLinks().ToList();
        var native = GetNativeLinks().ToList();

        foreach (var localLink in links)
        {
            // Remove takes one match per call, so the loop repeats until every copy of the saved
            // link is gone from the native list.
            while (native.Remove(localLink)) { }
        }

        // we don't want to show same deeplink if it was dismissed. if not - it will be returned here everytime from GetNativeLinks
        foreach (var localLink in _removed)
        {
            while (native.Remove(localLink)) { }
        }

        if (native.Count > 0)
        {
            for (int i = 0; i < native.Count; i++)
                Log.Trace("DeepLinkSource.UpdateLinks new link: " + native[i]);

            links.AddRange(native);
            SaveLinks(links.ToArray());
        }

        return links;
    }

    IEnumerable<LinkEntry> GetSavedLinks()
    {
        // A missing key gives an empty string here, which yields no entries.
        string listStr = PlayerPrefs.GetString(_storageName);

        if (!string.IsNullOrEmpty(listStr))
        {
            // Each piece is parsed lazily as the caller enumerates, one LinkEntry per piece.
            string[] splitted = listStr.Split(LINK_SEPARATOR, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var str in splitted)
                yield return LinkEntry.FromString(str);
        }
    }

    void SaveLinks(IEnumerable<LinkEntry> links)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var link in links)
        {
            if (sb.Length > 0)
                sb.Append(LINK_SEPARATOR[0]);

            // Appends LinkEntry.ToString(), i.e. "key:value", which FromString parses back.
            sb.Append(link);
        }

        // An empty list deletes the key rather than storing an empty string.
        if (sb.Length > 0)
        {
            PlayerPrefs.SetString(_storageName, sb.ToString());
            Log.Trace("DeepLinkSource.SaveLinks deepLinkList=" + sb);
        }
        else
        {
            PlayerPrefs.DeleteKey(_storageName);
            Log.Trace("DeepLinkSource.SaveLinks deepLinkList deleted");
        }
    }

    bool TryParseMobileKey(string str, string key, out LinkEntry link)
    {
        /* for clicked in browser deeplink we tried to get
         * "http://host/?url_query=webview-service%3A%2F%2Fpromo%2FWELCOMEBACK"
         * "webview-service://promo/WELCOMEBACK"
         * */
        string subStr = "://" + key + "/";
        int index = str.IndexOf(subStr);
        if (index > 0)
        {
            link = new LinkEntry()
            {
                key = key,
                value = str.Substring(index + subStr.Length)
            };

            return true;
        }

        link = null;
        return false;
    }

    IEnumerable<LinkEntry> GetNativeLinks()
    {
        // The proxy is queried with increasing indexes until it returns nothing.
        AndroidJavaClass activityProxy = new AndroidJavaClass("com.ixvevik.aquapolisgame.AquapolisNativeActivityProxy");

        string deepLink;
        int index = 0;
        do
        {
            try
            {
                deepLink = activityProxy.CallStatic<string>("GetLaunchedDeepLink", index);
            }
            catch (System.Exception e)
            {
                Log.ReportException(e, false);
                // A failed call counts as an empty result, which ends the loop below.
                deepLink = string.Empty;
            }

            if (!deepLink.IsNullOrEmpty())
            {
                Log.Write("DeepLinkSource", "DeepLink got: \"" + deepLink + "\"");

                LinkEntry link;
                if (TryParseMobileKey(deepLink, "promo", out link))
                    yield return link;

                // The index advances for every non-empty link, including ones that do not parse as
                // "promo" and are skipped.
                ++index;
            }
        }
        while (!deepLink.IsNullOrEmpty());
    }

    public class LinkEntry : System.IEquatable<LinkEntry>
    {
        public string key;
        public string value;

        public override string ToString()
        {
            // Format shared with FromString; a value containing ':' would not read back, because
            // FromString then gets more than two parts.
            return string.Format("{0}:{1}", key, value);
        }

        public static LinkEntry FromString(string str)
        {
            LinkEntry link = new LinkEntry();
            if (!string.IsNullOrEmpty(str))
            {
                string[] parts = str.Split(new char[] { ':' });
                // Anything other than exactly two non-empty parts leaves key and value null.
                if (parts.Length == 2 && parts[0].Length > 0 && parts[1].Length > 0)
                {
                    link.key = parts[0];
                    link.value = parts[1];
                }
            }
            return link;
        }

        public bool Equals(LinkEntry other)
        {
            if (other == null)
                return false;

            // Reference equality, because LinkEntry does not overload ==.
            if (other == this)
                return true;

            return this.value == other.value && this.key == other.key;
        }
    }
}
