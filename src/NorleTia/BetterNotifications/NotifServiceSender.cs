/*
 * Posts a string body to a notification-service URL once a network session exists, and logs the
 * outcome. Both public methods start the same coroutine through CoroutineHelper and return at
 * once, so callers get no result back. The coroutine waits frame by frame until
 * NetworkService.sessionId is set and appends it to the URL. It then sends the body as a UTF-8
 * POST and expects a JSON reply whose "status" is "success".
 */
namespace NorleTia.BetterNotifications
{
    using System;
    using System.Collections;
    using ALNOMEX;
    using UnityEngine;
    using UnityEngine.Networking;

    public class NotifServiceSender
    {
        public void SendEmptyRequest(string url)
        {
            // The body is a single space, not an empty string.
            CoroutineHelper.StartCoroutineWrapper(SendDataCo(" ", url));
        }

        public void SendData(JsonArray pack, string url)
        {
            CoroutineHelper.StartCoroutineWrapper(SendDataCo(pack.ToString(), url));
        }

        private IEnumerator SendDataCo(string postDataStr, string url)
        {
            // Yields one frame per check with no timeout, so the request waits as long as no
            // session exists.
            while (string.IsNullOrEmpty(NetworkService.sessionId)) {
                yield return null;
            }
            string sid = NetworkService.sessionId;
            // The URL is kept before the session id is added, so the logs show it without the sid.
            string logUrl = url;
            // Joined with "&", so the given url must already carry a query, e.g. ".../notify?x=1"
            // becomes ".../notify?x=1&sid=abc".
            url = url + "&sid=" + sid;
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(postDataStr);

            var postRequest = new UnityWebRequest(url, "POST");
            postRequest.uploadHandler = new UploadHandlerRaw(postData);
            postRequest.downloadHandler = new DownloadHandlerBuffer();


            Log.Trace("[NotificationServiceSender] Post url: {0}", logUrl);
            Log.Trace("[NotificationServiceSender] Post data:\n{0}", postDataStr);

            yield return postRequest.SendWebRequest();

            // On a transport error the details go to the trace log and a short message to the
            // error log; the response is not parsed.
            if (!string.IsNullOrEmpty(postRequest.error)) {
                Log.Trace("[NotificationServiceSender] WWW Error\n{0}", postRequest.error);
                Log.Error("[NotificationServiceSender] WWW Error");
            } else {
                JsonObject result;
                // If the reply is not valid JSON, the raw text and exception message are logged
                // and the coroutine ends.
                try {
                    Log.Trace("[NotificationServiceSender] response:"+ postRequest.downloadHandler.text);
                    result = JsonObject.FromObject(postRequest.downloadHandler.text);
                } catch (Exception e) {
                    Log.Trace(postRequest.downloadHandler.text);
                    Log.Error(e.Message);
                    yield break;
                }

                if (result.GetString("status") == "success") {
                    Log.Trace("[NotificationServiceSender] Success!");
                } else {
                    Log.Trace("[NotificationServiceSender] Bad status!\n{0}", postRequest.downloadHandler.text);
                    // A bad status is traced everywhere but logged as an error only outside the
                    // editor.
                    if (Application.isEditor == false) {
                        Log.Error("[NotificationServiceSender] Bad status!");
                    }
                }
            }
        }
    }
}
