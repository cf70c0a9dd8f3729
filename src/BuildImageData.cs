/*
 * Ignores the given table: ParseBuildImages returns a new, empty dictionary each time.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ALNOMEX;

public class BuildImageData
{
    public string name;

	public static Dictionary<string, BuildImageData> ParseBuildImages(Hashtable plist)
	{
		Dictionary<string, BuildImageData> buildImages;
		
		buildImages = new Dictionary<string, BuildImageData>();
		
		return buildImages;
	}
}
