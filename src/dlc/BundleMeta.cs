/*
 * Describes one bundle by its version, CRC, Unity hash string, category, size, and lists of asset
 * and tag names. It is filled from a decoded JSON object and compared against another instance to
 * decide whether the bundle differs.
 */
namespace dlc
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using ALNOMEX;

	using UnityEngine;

	public class BundleMeta
	{
        // Version of bundle
		public int version;

        // CRC of original unmodified bundle file.
        public uint origCrc;

        // hash of bundle file using unity API
		public string hash128;

        // category of asset
		public string category;

        // file size of bundle file
		public long fileSize;

		public string[] assets;

		public string[] tags;

		public BundleMeta()
		{
		}

		public BundleMeta(Dictionary<string, object> json)
		{
			this.version = Convert.ToInt32(json["version"]);
			this.origCrc = Convert.ToUInt32(json["origCrc"]);
			this.hash128 = json["hash128"].ToString();
			this.category = json["category"].ToString();
			this.fileSize = Convert.ToInt64(json["fileSize"]);
			this.assets = StringsFromJson(json["assets"]);
			this.tags = StringsFromJson(json["tags"]);
		}

		/// <summary>
		/// Converts a JSON array into a string array by calling ToString on each element; a null
		/// value gives null, not an empty array.
		/// </summary>
		private static string[] StringsFromJson(object json)
		{
			if (json == null)
			{
				return null;
			}

			var list = (IList)json;
			var result = new string[list.Count];
			for (var ii = 0; ii < list.Count; ii++)
			{
				result[ii] = list[ii].ToString();
			}
			return result;
		}

		public Hash128 GetHash128()
		{
			return Hash128.Parse(this.hash128);
		}

		public bool IsNewerThan(BundleMeta other)
		{
			// Returns true whenever the CRC or hash string differ, even if this version is lower;
			// for example, version 2 against version 3 with different hashes still gives true.
			return this.version > other.version || this.origCrc != other.origCrc || this.hash128 != other.hash128;
		}
	}
}
