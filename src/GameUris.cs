/*
 * Builds the backend and image URLs and adds a missing scheme to host-style addresses. The API2
 * addresses come from the GAME_SERVER_URL environment variable when it is set, and otherwise from
 * built-in host paths. Every address passes through CompleteScheme during type initialisation,
 * while the debug or release variant is chosen again on each access.
 */
using System;
using UnityEngine;

public static class GameUris
{
    public static readonly string DefaultScheme = Uri.UriSchemeHttp;

    /// <summary>
    /// When set, this one value serves both the release and the debug API address.
    /// </summary>
    private static readonly string API2_SETTING = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
    public static readonly string API2_RELEASE = CompleteScheme(API2_SETTING ?? "api.game-backend.example/api/v2_0_0/call", Schemes.ValidOrDefault);
    public static readonly string API2_DEBUG = CompleteScheme(API2_SETTING ?? "dev.game-backend.example/api/v2_0_0/call/index", Schemes.ValidOrDefault);
    public static readonly string IMAGES_RELEASE = CompleteScheme("api.game-backend.example/img/", Schemes.ValidOrDefault);
    public static readonly string IMAGES_DEBUG = CompleteScheme("dev.game-backend.example/img/", Schemes.ValidOrDefault);

    /// <summary>
    /// Debug.isDebugBuild is checked on every call, not cached.
    /// </summary>
    static public string IMAGES_ROOT
    {
        get
        {
            if (Debug.isDebugBuild)
            {
                return IMAGES_DEBUG;
            }
            return IMAGES_RELEASE;
        }
    }

    static public string GetImageUrl(string fileName)
    {
        // No separator is inserted here; IMAGES_ROOT keeps the trailing slash of its source
        // string, because CompleteWith preserves it.
        return string.Format("{0}{1}", IMAGES_ROOT, fileName);
    }

    static public string GetImageUrl(string folderName, string fileName)
    {
        return string.Format("{0}{1}/{2}", IMAGES_ROOT, folderName, fileName);
    }

    public enum Schemes
    {
        ValidOrDefault,
        ForceDefault,
    }

    /// <summary>
    /// Проверяет наличие схемы в адресе и, при необходимости, дополняет адрес схемой из параметра
    /// </summary>
    /// <param name="uriString">Строка содержащая IRI</param>
    /// <param name="scheme">Если IRI не содержит схемы, эта схема будет совмещена с IRI</param>
    public static string CompleteScheme(string uriString, Schemes scheme = Schemes.ValidOrDefault)
    {
        // ValidOrDefault leaves a well-formed absolute URI unchanged.
        // "api.game-backend.example/img/" has no scheme, so it gets the http default. Unknown enum
        // values fall through and are returned as given.
        switch (scheme)
        {
            case Schemes.ValidOrDefault:
                if (!Uri.IsWellFormedUriString(uriString, UriKind.Absolute))
                {
                    return CompleteWith(uriString, DefaultScheme);
                }
                break;
            case Schemes.ForceDefault:
                return CompleteWith(uriString, DefaultScheme);
            default:
                break;
        }

        return uriString;
    }

    private static string CompleteWith(string uriString, string schemeString)
    {
        UriBuilder builder = new UriBuilder(schemeString, uriString);
        string completeUri = builder.ToString();
        // The built string may end with a slash. It is trimmed unless the input itself ended with
        // one, so "…/call" gains no slash while "…/img/" keeps its slash.
        if (!uriString.EndsWith("/"))
        {
            completeUri = completeUri.TrimEnd("/".ToCharArray());
        }
        return completeUri;
    }
}
