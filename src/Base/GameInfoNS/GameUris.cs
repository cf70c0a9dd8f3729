/*
 * Builds the game's server addresses, switching between development and release hosts on
 * Debug.isDebugBuild. The API and image roots are written without a scheme and passed through
 * CompleteScheme during static initialization, which adds https when a string is not already a
 * well-formed absolute URI. The notification endpoints are full literals. GetImageUrl appends a
 * file name, or a folder and a file, directly to the image root.
 */
using UnityEngine;

namespace Base.GameInfoNS
{
  public static class GameUris
  {
    /// <summary>
    /// Static initializers run in textual order, so this field must stay above the fields that call
    /// CompleteScheme; if it were placed below them it would still be null when they run.
    /// </summary>
    private static readonly string DefaultScheme = System.Uri.UriSchemeHttps;

    public static readonly string API2Release = CompleteScheme(
      "api.game-server.example/api/v2_0_0/call", 
      Schemes.ValidOrDefault);

    public static readonly string API2Debug = CompleteScheme(
      "dev.game-server.example/api/v2_0_0/call/index", 
      Schemes.ValidOrDefault);

    private static readonly string ImagesRelease = CompleteScheme(
      "api.game-server.example/img/", 
      Schemes.ValidOrDefault);

    private static readonly string ImagesDebug = CompleteScheme(
      "dev.game-server.example/img/", 
      Schemes.ValidOrDefault);

    private static readonly string WEBGL_NOTIF_API_SCHEDULE_RELEASE = "https://notify.game-server.example/service/message/send-client?project=aquapolis";
    private static readonly string WEBGL_NOTIF_API_UNSCHEDULE_RELEASE = "https://notify.game-server.example/service/message/clear-client?project=aquapolis";

    private static readonly string WEBGL_NOTIF_API_SCHEDULE_DEV = "https://notify-dev.game-server.example/service/message/send-client?project=aquapolis";
    private static readonly string WEBGL_NOTIF_API_UNSCHEDULE_DEV = "https://notify-dev.game-server.example/service/message/clear-client?project=aquapolis";

    private static string imagesRoot
    {
      get
      {
        return Debug.isDebugBuild
          ? ImagesDebug
          : ImagesRelease;
      }
    }

    public static string webGLNotifScheduleAPI
    {
      get
      {
        return Debug.isDebugBuild
          ? WEBGL_NOTIF_API_SCHEDULE_DEV
          : WEBGL_NOTIF_API_SCHEDULE_RELEASE;
      }
    }

    public static string webGLNotifUnscheduleAPI
    {
      get
      {
        return Debug.isDebugBuild
          ? WEBGL_NOTIF_API_UNSCHEDULE_DEV
          : WEBGL_NOTIF_API_UNSCHEDULE_RELEASE;
      }
    }

    /// <summary>
    /// Plain concatenation that relies on the image root ending in a slash. CompleteWith does not
    /// trim that slash because the input path ends with one, so GetImageUrl("a.png") yields the
    /// image root followed directly by a.png.
    /// </summary>
    public static string GetImageUrl(string fileName)
    {
      return string.Format("{0}{1}", imagesRoot, fileName);
    }

    public static string GetImageUrl(string folderName, string fileName)
    {
      return string.Format("{0}{1}/{2}", imagesRoot, folderName, fileName);
    }

    /// <summary>
    /// Completes the scheme of Uri.
    /// </summary>
    /// <returns>The scheme.</returns>
    /// <param name="uriString">Uri string.</param>
    /// <param name="scheme">Scheme type.</param>
    public static string CompleteScheme(string uriString, Schemes scheme = Schemes.ValidOrDefault)
    {
      // ValidOrDefault keeps a string that is already a well-formed absolute URI and rebuilds
      // anything else with https. ForceDefault always rebuilds. Any other enum value falls through
      // and returns the input unchanged.
      switch (scheme)
      {
        case Schemes.ValidOrDefault:
          {
            if (!System.Uri.IsWellFormedUriString(uriString, System.UriKind.Absolute))
            {
              return CompleteWith(uriString, DefaultScheme);
            }
            break;
          }
        case Schemes.ForceDefault:
          {
            return CompleteWith(uriString, DefaultScheme);
          }
      }
      return uriString;
    }

    private static string CompleteWith(string uriString, string schemeString)
    {
      var uriBuilder = new System.UriBuilder(schemeString, uriString);
      var result = uriBuilder.ToString();

      // UriBuilder's text can carry a trailing slash the input lacked, so all trailing slashes are
      // stripped unless the input itself ended with one. The image roots keep theirs and the API
      // roots lose any.
      if (!uriString.EndsWith("/"))
      {
        result = result.TrimEnd("/".ToCharArray());
      }
      return result;
    }
    
    public enum Schemes
    {
      ValidOrDefault = 0,
      ForceDefault = 1
    }
  }
}
