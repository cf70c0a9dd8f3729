/*
 * Fetches news from the back end and queues a news window once the data and images are ready.
 * RetrieveNews builds an instance and starts RetrieveNewsWorker, which waits for game data, sends
 * news.get with the language code and then polls every frame. GetNews_OnResponse parses the JSON
 * into plain entries and an optional update, then starts DownloadImages, which fetches the images
 * one at a time. GetNews_OnError clears the data. The worker waits on mRequestFinished and
 * mDownloadedImages, the only link between the callbacks and the worker.
 */
using UnityEngine;
using ALNOMEX;

public class NewsProcessor
{
    bool mRequestFinished = false;
    bool showOldNews = false;
    /// <summary>
    /// Counts finished image slots: one per plain entry, even when it has no image or the download
    /// fails, plus one for the update section.
    /// </summary>
    int mDownloadedImages = 0;

    NewsEntry[] mNewsSimple;
    UpdateNewsEntry mNewsUpdate;

    class NewsEntry
    {
        public int date;
        public string header;
        public string text;
        public string image;
        public Texture2D imageTexture;
        public string button;
        public bool is_new;
    }

    public class UpdateNewsEntry
    {
        public int date;
        public string header;
        public string[] text;
        public string image;
        public Texture2D imageTexture;
        public bool update_required;
    }

    private NewsProcessor()
    {
    }
    private NewsProcessor(bool showOldNews)
    {
        this.showOldNews = showOldNews;
    }
    public static void RetrieveNews(bool showOldNews = false)
    {
        var processor = new NewsProcessor(showOldNews);

        SceneControl.Instance.StartCoroutine(processor.RetrieveNewsWorker());
    }

    void GetNews_OnResponse(JsonObject result)
    {
        Log.Write("NewsProcessor", "responce: " + result);

        // Reset before DownloadImages starts so the worker counts only this response.
        mDownloadedImages = 0;

        var newsEntries = new System.Collections.Generic.List<NewsEntry>();
        foreach (System.Collections.IDictionary newsentry in (System.Collections.IList)result["news"])
        {
            // JSON numbers arrive boxed as long, so each is unboxed to long before narrowing to
            // int, since unboxing straight to int would throw. The shortcut field becomes the
            // button, and any non-zero is_new counts as new.
            newsEntries.Add(new NewsEntry()
            {
                date = (int)(long)newsentry["date"],
                header = (string)newsentry["header"],
                text = (string)newsentry["text"],
                image = (string)newsentry["image"],
                button = (string)newsentry["shortcut"],
                is_new = ((long)newsentry["is_new"] != 0)
            });
        }

        // Assigned before DownloadImages starts, because that coroutine iterates this array.
        mNewsSimple = newsEntries.ToArray();

        if (result.Contains("update"))
        {
            {
                var update = (System.Collections.IDictionary)result["update"];
                var textLines = new System.Collections.Generic.List<string>();
                foreach (var txtLine in (System.Collections.IList)update["text"])
                {
                    textLines.Add(txtLine.ToString());
                }

                mNewsUpdate = new UpdateNewsEntry()
                {
                    date = (int)(long)update["date"],
                    header = (string)update["header"],
                    text = textLines.ToArray(),
                    image = (string)update["image"],
                    update_required = ((long)update["update_required"] != 0)
                };
            }
        }

        CoroutineHelper.StartCoroutineWrapper(DownloadImages());

        mRequestFinished = true;
    }

    System.Collections.IEnumerator DownloadImages()
    {
        foreach (var item in mNewsSimple)
        {
            if (!string.IsNullOrEmpty(item.image))
            {
                var www = new WWW(new System.Uri(item.image).ToString());
                yield return www;

                if (www.error != null)
                {
                    Log.Trace("NEWS: NewsProcessor: WWW DownloadNewsImage :" + www.error);
                }
                else if (!www.texture)
                {
                    Log.Trace("NEWS: NewsProcessor: WWW DownloadNewsImage : texture null " + item.image);
                }
                else
                {
                    item.imageTexture = www.texture;
                }
            }
            ++mDownloadedImages;
        }

        if (mNewsUpdate != null && !string.IsNullOrEmpty(mNewsUpdate.image))
        {
            var www = new WWW(new System.Uri(mNewsUpdate.image).ToString());
            yield return www;

            if (www.error != null)
            {
                Log.Trace("NEWS: NewsProcessor: WWW DownloadNewsImage :" + www.error);
            }
            else if (!www.texture)
            {
                Log.Trace("NEWS: NewsProcessor: WWW DownloadNewsImage : texture null " + mNewsUpdate.image);
            }
            else
            {
                mNewsUpdate.imageTexture = www.texture;
            }
        }

        // Runs even without an update entry; the worker's target then counts only the plain
        // entries, so the counter ends one past it.
        ++mDownloadedImages;
    }

    void GetNews_OnError(BackEndResult result)
    {
        // Null data makes the worker stop right after the request finishes, with no window shown.
        mNewsSimple = null;
        mNewsUpdate = null;
        mRequestFinished = true;
        Log.Error("GetNews_OnError: desc={0}", result.fatalError.Message);
    }

    System.Collections.IEnumerator RetrieveNewsWorker()
    {
        while (!DataCore.AllDataIsActual)
        {
            yield return new WaitForEndOfFrame();
        }

        // Without a finished tutorial, no request is sent.
        if (!Tutorial.tutorialFinished)
            yield break;

        BackEndRequest.CallWithSession("news.get", Localize.GetISO639_1_LanguageCode(),
            GetNews_OnResponse,
            GetNews_OnError);

        while (!mRequestFinished)
        {
            yield return new WaitForEndOfFrame();
        }

        if (mNewsSimple == null)
            yield break;

        // One slot per plain entry plus one when an update exists; for example, 3 entries and an
        // update wait for 4.
        while (mDownloadedImages < (mNewsUpdate == null ? 0 : 1) + mNewsSimple.Length)
        {
            yield return new WaitForEndOfFrame();
        }

        // A required update opens the window with an empty news list, so plain entries are ignored
        // in this case.
        if (mNewsUpdate != null && mNewsUpdate.update_required)
        {
            WindowsController.EnqueueWindow(Prefabs.WndNews, new GUIWndNews.Data(new System.Collections.Generic.List<NewsItem>(), mNewsUpdate), false);
        }
        else if (mNewsSimple != null || mNewsUpdate != null)
        {
            var items = new System.Collections.Generic.List<NewsItem>();
            foreach (var item in mNewsSimple)
            {
                // Entries not marked new appear only when showOldNews was passed. Each entry's
                // date is converted from its UTC timestamp, and its shown flag starts false.
                if (item.is_new || showOldNews)
                {
                    items.Add(new NewsItem(Utilities.FromTimeStampUtc(item.date),
                        item.header, item.image, item.text, item.button, false, item.imageTexture));
                }
            }
            // An update entry alone is enough to open the window, even when no entry passed the
            // filter.
            if (items.Count > 0 || mNewsUpdate != null)
            {
                NewsItem.SortItemsByDate(items);
                WindowsController.EnqueueWindow(Prefabs.WndNews, new GUIWndNews.Data(items, mNewsUpdate), false);
            }
        }
    }
}
