/*
 * On Awake, picks a random localized text for the textKey pattern, preferring entries whose key
 * filters match PlayerPrefs values, and falls back to any matching entry when none pass.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(tk2dTextMesh))]
public class LocalizedTextWithFilter : MonoBehaviour
{
	public tk2dTextMesh textMesh;
	[Tooltip("Name of the localized key. Or name with wildcards '*' and '?'.\nFor example: 'key_prefix_*'. Then system select random text from all keys starting with 'key_prefix_'.")]
	public string textKey;
	
	private const string FILTER_SEPARATOR = "@@@";
	
	void Awake()
	{
		if (textMesh == null)
		{
			textMesh = gameObject.GetComponent<tk2dTextMesh>();
		}
		
		if(textMesh != null && !string.IsNullOrEmpty(textKey))
		{
			List<KeyValuePair<string, string>> keyTextPairs = new List<KeyValuePair<string, string>>(Localize.GetKeyTextsByPattern(textKey));
			if (keyTextPairs.Count > 0)
			{
				List<string> filteredTexts = new List<string>(keyTextPairs.Count);
				foreach (var keyTextPair in keyTextPairs)
				{
					// Key parts after the first are filters of the form prefKey:value; for
					// example, tip@@@level:3,5 passes only when the float pref level is between 3
					// and 5 inclusive.
					string[] elements = keyTextPair.Key.Split(new []{ FILTER_SEPARATOR }, System.StringSplitOptions.RemoveEmptyEntries);
					string filteredStr = keyTextPair.Value;
					bool isCorrectFilter = true;
					for (int i = 1; i < elements.Length; ++i)
					{
						string filterStr = elements[i];
						string filterKey, filterValue;
						if(TryParsePrefKeyValue(filterStr, out filterKey, out filterValue))
						{
							float? from, to;
							if (TryParseRange(filterValue, out from, out to))
							{
								float val = PlayerPrefs.GetFloat(filterKey);
								if ((!from.HasValue || (from.HasValue && val >= from.Value)) && (!to.HasValue || (to.HasValue && val <= to.Value)))
									continue;
							}
							else
							{
								// Non-numeric values, such as mode:hard, must equal the string
								// pref exactly.
								string val = PlayerPrefs.GetString(filterKey, null);
								if (val == filterValue)
									continue;
							}
						}
						// Reached when a filter is malformed, names a missing pref or does not
						// match; one failing filter rejects the entry.
						isCorrectFilter = false;
						break;
					}
					if (isCorrectFilter)
					{
						filteredTexts.Add(filteredStr);
					}
				}
				if (filteredTexts.Count > 0)
				{
					textMesh.text = filteredTexts[UnityEngine.Random.Range(0, filteredTexts.Count)];
				}
				else
				{
					// No entry passed its filters, so any matching text is used.
					textMesh.text = keyTextPairs[UnityEngine.Random.Range(0, keyTextPairs.Count)].Value;
				}
			}
		}
	}
	
	public void SetText(string text)
	{
		if (textMesh == null)
			return;
		
		textMesh.text = text;
	}
	
	private bool TryParsePrefKeyValue(string str, out string key, out string value)
	{
		key = null;
		value = null;
		string[] elements = str.Split(new char[]{':'});
		// Needs exactly one colon with text on both sides; a value that contains a colon is
		// rejected.
		if (elements.Length != 2 || string.IsNullOrEmpty(elements[0]) || string.IsNullOrEmpty(elements[1]))
		{
			return false;
		}
		key = elements[0];
		if(!PlayerPrefs.HasKey(key)) {
			return false;
		}
		value = elements[1];
		return true;
	}
	
	private bool TryParseRange(string str, out float? from, out float? to)
	{
		string[] elements = str.Split(new char[]{','});
		from = null;
		to = null;
		if(elements.Length == 1) {
			if(!string.IsNullOrEmpty(elements[0]) && StringConverter.IsFloat(elements[0])) {
				from = to = StringConverter.ToFloat(elements[0]);
			}
		}
		else if(elements.Length == 2) {
			if(!string.IsNullOrEmpty(elements[0]) && StringConverter.IsFloat(elements[0])) {
				from = StringConverter.ToFloat(elements[0]);
			}
			if(!string.IsNullOrEmpty(elements[1]) && StringConverter.IsFloat(elements[1])) {
				to = StringConverter.ToFloat(elements[1]);
			}
		}
		// False when no part parses as a float, which sends the caller to string comparison.
		return from.HasValue || to.HasValue;
	}
}
