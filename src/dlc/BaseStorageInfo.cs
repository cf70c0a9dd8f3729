/*
 * Loads the bundle config that ships with the app, for storage classes built on this base.
 */
using System.IO;
using System.Collections.Generic;
using MiniJSON;

using UnityEngine;

namespace dlc
{
    public class BaseStorageInfo
    {
        /// <summary>
        /// Loads by bare file name, so "Data/bundles.json" looks up "bundles"; a missing asset logs
        /// a warning and returns null.
        /// </summary>
        protected static BundleConfig LoadLocalConfig(string assetPath)
        {
            var asset = CGResourceLoader.Load(Path.GetFileNameWithoutExtension(assetPath)) as TextAsset;
            if (asset == null)
            {
                ALNOMEX.Log.Warning("[BaseStorageInfo] Local bundle config asset not found at '{0}'", assetPath);
                return null;
            }
            return new BundleConfig(Json.Deserialize(asset.text) as Dictionary<string, object>);
        }
    }
}
