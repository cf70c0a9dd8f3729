/*
 * A Unity component stores a tk2d sprite collection, an optional platform-specific variant and a
 * platform tag. It returns the base collection with the variant attached. Static helpers build and
 * split names of the form name@platform.
 */
using UnityEngine;

public class tk2dABSpriteCollectionData : MonoBehaviour
{
    public const char PlatformSeparator = '@';

    public const string FolderPath = "Assets/ABManagement/tk2d/PlatformData";

    [SerializeField]
    private string _platform;

    [SerializeField]
    private tk2dSpriteCollectionData _data;

    [SerializeField]
    private tk2dSpriteCollectionData _platformData;

    public bool isValid
    {
        get
        {
            return _data != null && _platformData != null;
        }
    }

    public string platform
    {
        get
        {
            return _platform;
        }
    }

    public tk2dSpriteCollectionData platformData
    {
        get
        {
            return _platformData;
        }
    }

    public void Setup(tk2dSpriteCollectionData data, string platform = null, tk2dSpriteCollectionData platformData = null)
    {
        _data = data;
        _platform = platform == null ? string.Empty : platform;
        _platformData = platformData;
    }

    public tk2dSpriteCollectionData GetSpriteCollectionData()
    {
        // Attaches the stored platform data to the base collection on every call before returning
        // it, so _data must already be set by Setup or serialization.
        _data.SetPlatformData(_platformData);
        return _data;
    }

    public static string ToPlatformIndependentName(string name)
    {
        // Keeps the text before the first '@', so "hero@2x" gives "hero"; a null or empty name is
        // returned unchanged.
        return string.IsNullOrEmpty(name) ? name : name.Split(PlatformSeparator)[0];
    }

    public static string ToPlatformSpecificName(string name, string platform)
    {
        return string.Format("{0}{1}{2}", name, PlatformSeparator, platform);
    }

    public static string ToCurrentPlatformSpecificName(string name)
    {
        return ToPlatformSpecificName(name, tk2dSystem.CurrentPlatform);
    }

    public static string PlatformFromName(string name)
    {
        var tokens = name.Split(PlatformSeparator);
        // Returns only the second token, so "a@b@c" gives "b", and a name without '@' gives an
        // empty string.
        return (tokens.Length > 1) ? tokens[1] : string.Empty;
    }
}
