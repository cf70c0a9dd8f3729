/*
 * Loads phrases from a file name or a Unity TextAsset and exposes them as a string-to-string
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IParser
{
	Dictionary<string, string> phrases  {
		get;
	}
	void Load(string fileName);
	void Load(TextAsset fileName);
}
