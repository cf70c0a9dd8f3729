// Needs (first commit): TerritoryBannerInfo.cs, AssetFileInfo.cs, dlc/BaseStorageInfo.cs, dlc/LocalStorageInfo.cs,
// dlc/BundleConfig.cs, dlc/BundleMeta.cs, dlc/ABManager.cs, dlc/RemoteStorageInfo.cs, Localize.cs (for the last test),
// and their dependencies (GameInfo, StringConverter, Mono.Xml stand-in); plus CGResourceLoader,
// ALNOMEX.AssetBundleLoader, AssetFileInfo.Remote.cs.
using System;
using System.IO;
using ALNOMEX;
using dlc;
using UnityEngine;
using Xunit;

/// <summary>
/// The "Engine" collection keeps these tests from running in parallel with other engine tests. That
/// matters because they change static state: Resources.DataFolder and whatever EngineLoop.Reset
/// clears.
/// </summary>
[Collection("Engine")]
public class AssetLoaderTests : IDisposable
{
    readonly string folder;
    readonly string oldFolder;

    /// <summary>
    /// Each test gets a new, empty folder under the temp directory, with a GUID so that runs never
    /// share files. Resources.DataFolder is pointed at it, so every data file a loader reads must
    /// be written by the test itself.
    /// </summary>
    public AssetLoaderTests()
    {
        EngineLoop.Reset();
        oldFolder = Resources.DataFolder;
        folder = Path.Combine(Path.GetTempPath(), "asset-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Resources.DataFolder = folder;
    }

    /// <summary>
    /// Puts back the data folder saved in the constructor before deleting the temporary one with
    /// everything in it, so later tests see the old folder again.
    /// </summary>
    public void Dispose()
    {
        Resources.DataFolder = oldFolder;
        Directory.Delete(folder, true);
    }

    [Fact]
    public void BillboardPositionsAreReadFromTheDataFileOfThatName()
    {
        // The two banners write their positions in two forms, with parentheses and a space and as
        // bare "4,5", so the loader must accept both.
        File.WriteAllText(Path.Combine(folder, "TerritoryBillboards.xml"),
            "<banners><banner territoryId=\"3\" position=\"(1.5, -2)\"/><banner territoryId=\"7\" position=\"4,5\"/></banners>");

        var info = new TerritoryBannerInfo();
        info.Load();

        Vector2 pos;
        Assert.True(info.TryGetPosition(3, out pos));
        Assert.Equal(new Vector2(1.5f, -2f), pos);
        Assert.True(info.TryGetPosition(7, out pos));
        // Territory 4 is not in the file, so TryGetPosition returns false. Territory 7 is only
        // checked for presence, not for its value.
        Assert.False(info.TryGetPosition(4, out pos));
    }

    [Fact]
    public void TextAssetAskedForByNameComesFromDataAndAMissingNameGivesNull()
    {
        // The text asset is found by its file name without the .txt extension.
        File.WriteAllText(Path.Combine(folder, "EnglishFAQ.txt"), "<html>faq</html>");

        Assert.True(AssetBundleLoader.ContainsAsset("EnglishFAQ"));
        Assert.Equal("<html>faq</html>", AssetBundleLoader.LoadTextAsset("EnglishFAQ").text);

        // What GUIWndSettings / GUIWndSupportWebView check before they fall back to English.
        Assert.False(AssetBundleLoader.ContainsAsset("GermanFAQ"));
        Assert.Null(AssetBundleLoader.LoadTextAsset("GermanFAQ"));
        Assert.Null(AssetBundleLoader.TryLoadAsset<GameObject>("WndNothing"));
        Assert.Null(CGResourceLoader.Load("NoSuchPrefab"));
    }

    [Fact]
    public void ARemotePackageIsDownloadedFromTheGameServer()
    {
        var file = new AssetFileInfo("t_buildings.unity3d", 4, false);

        var server = new Uri(GameInfo.Api2Url);
        Assert.Equal(server.GetLeftPart(UriPartial.Authority) + "/assets/Android/", file.FilePath);
        Assert.EndsWith("/assets/Android/t_buildings.unity3d", file.FileNameFull);
        Assert.Equal(AssetFileInfo.FileTypeEnum.Texture, file.FileType);
    }

    [Fact]
    public void ContentVersionIsTheBuildsUntilNewerBundlesAreBroughtIn()
    {
        Assert.Equal(GeneratedVersion.APP_CONTENT_VERSION_DEFAULT, GameInfo.AppContentVersion);
        // With no newer bundles loaded, the stored content version stays the build default, and
        // GetContentVersion hands back the number it is given (9 in, 9 out).
        Assert.Equal(9, AssetBundleLoader.GetContentVersion(9));
    }
}
