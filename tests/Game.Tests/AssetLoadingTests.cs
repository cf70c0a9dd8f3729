/*
 * Checks that LocalStorageInfo reads its bundle config from LocalBundleConfig.json in a fresh
 * temporary data folder. Before the file exists it gets null. After the file is written, each
 * entry's uri becomes the storage root joined with the bundle's name, and its meta fields are
 * read.
 */
using System;
using System.IO;
using dlc;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class AssetLoadingTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "asset-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Field initializers run before the constructor body, so this saves the previous data folder
    /// before the constructor replaces it.
    /// </summary>
    readonly string oldFolder = Resources.DataFolder;

    public AssetLoadingTests()
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(folder);
        Resources.DataFolder = folder;
    }

    public void Dispose()
    {
        Resources.DataFolder = oldFolder;
        Directory.Delete(folder, true);
    }

    [Fact]
    public void LocalBundleConfigIsLoadedThroughCGResourceLoaderAndMissingConfigIsNull()
    {
        var storage = new LocalStorageInfo("/storage", "1", "Android");
        Assert.Null(storage.LoadLocalConfig());

        File.WriteAllText(Path.Combine(folder, "LocalBundleConfig.json"),
            "{\"comix\":{\"uri\":\"\",\"meta\":{\"version\":2,\"origCrc\":7,\"hash128\":\"ab\",\"category\":\"story\",\"fileSize\":100,\"assets\":[\"Assets/Comix/page1.prefab\"],\"tags\":[\"start\"]}}}");
        BundleConfig config = storage.LoadLocalConfig();

        Assert.Equal(RemoteStorageRequirements.None, storage.requirements);
        // The file gives an empty uri, and the result is the storage root "/storage" plus
        // "/comix", the entry's key.
        Assert.Equal("/storage/comix", config.entires["comix"].uri);
        Assert.Equal(2, config.entires["comix"].meta.version);
    }
}
