/*
 * Keeps a map from bundle name to an entry that pairs a location string with its BundleMeta. The
 * map can start empty, be copied from an existing entry map, or be parsed from a decoded JSON
 * object in which each value has "uri" and "meta" keys.
 */
namespace dlc
{
	using System.Collections.Generic;
	using System.Linq;

	using ALNOMEX;

	using UnityEngine;

    /// <summary>
    /// Config contains list of bundles/files with meta data, which should exists in CommonAsset file.
    /// </summary>
	public class BundleConfig
	{
		public class Entry
		{
			public string uri;

			public BundleMeta meta;

			public Entry()
			{
			}

			public Entry(Dictionary<string, object> json)
			{
				this.uri = json["uri"].ToString();
				this.meta = new BundleMeta((Dictionary<string, object>)json["meta"]);
			}
		}

		private Dictionary<string, Entry> mEntires;

		public BundleConfig() : this(null as IDictionary<string, Entry>)
		{
		}

		public BundleConfig(IDictionary<string, Entry> entries)
		{
            // Copies the passed map so later changes to the caller's dictionary do not reach this
            // config; null gives an empty map.
            this.mEntires = (entries != null) ? new Dictionary<string, Entry>(entries) : new Dictionary<string, Entry>();
		}

		public BundleConfig(Dictionary<string, object> json)
		{
			this.mEntires = json.ToDictionary(pair => pair.Key, pair => new Entry((Dictionary<string, object>)pair.Value));

		}

		public IDictionary<string, Entry> entires
		{
			get { return this.mEntires; }
		}
	}
}
