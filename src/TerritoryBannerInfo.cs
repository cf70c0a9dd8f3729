/*
 * Keeps a map from territory id to banner position, filled from the "TerritoryBillboards" XML
 * asset or by SetupTerritory, and writes it back as XML in the same element layout. Enumeration
 * yields the map's pairs directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using ALNOMEX;
using Mono.Xml;
using UnityEngine;

internal class TerritoryBannerInfo : IEnumerable<KeyValuePair<int, Vector2>>
{
	private const string FileName = "TerritoryBillboards";

	private Dictionary<int, Vector2> _bannerPosition = new Dictionary<int, Vector2>();

	public TerritoryBannerInfo() {}

	public bool TryGetPosition(int territoryId, out Vector2 pos)
	{
		return _bannerPosition.TryGetValue(territoryId, out pos);
	}

	public void SetupTerritory(int territoryId, Vector2 pos)
	{
		_bannerPosition[territoryId] = pos;
	}

	/// <summary>
	/// Throws ArgumentException unless the root tag is "banners"; children with another tag or
	/// lacking either attribute are skipped, and a repeated territoryId overwrites the earlier
	/// position.
	/// </summary>
	public void Load(SecurityElement root)
	{
		if (root == null || root.Tag != "banners")
		{
			throw new ArgumentException("Bad XML", "doc");
		}
		foreach (SecurityElement item in root.Children)
		{
			if (item.Tag != "banner")
			{
				continue;
			}
			var territoryIdAttribute = item.Attribute("territoryId");
			if (territoryIdAttribute == null)
			{
				continue;
			}
			var posAttribute = item.Attribute("position");
			if (posAttribute == null)
			{
				continue;
			}
			int territoryId = StringConverter.ToInt32(item.Attribute("territoryId"));
			Vector2 pos = StringConverter.ToVector2(item.Attribute("position"));
			_bannerPosition[territoryId] = pos;
		}
	}

	public void Load()
	{
		var textAsset = AssetBundleLoader.LoadTextAsset(FileName);
		Load(SecurityParser.LoadAndGetXml(textAsset.text));
	}

	// Writes the positions in the layout Load reads, to the data folder (the billboard editor's output).
	public void Save()
	{
		var root = new SecurityElement("banners");
		foreach (var kv in _bannerPosition)
		{
			var banner = new SecurityElement("banner");
			banner.AddAttribute("territoryId", StringConverter.ToString(kv.Key));
			// Position is written as x and y joined by a comma.
			banner.AddAttribute("position", StringConverter.ToString(kv.Value.x) + "," + StringConverter.ToString(kv.Value.y));
			root.AddChild(banner);
		}
		// The file goes to persistentDataPath, not to the asset bundle that Load() reads, so
		// Load() does not pick up a saved layout by itself.
		System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, FileName + ".xml"), root.ToString());
	}

	#region IEnumerable implementation

	public IEnumerator<KeyValuePair<int, Vector2>> GetEnumerator()
	{
		return _bannerPosition.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return _bannerPosition.GetEnumerator();
	}

	#endregion
}
