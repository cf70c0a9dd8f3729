/*
 * On Awake, uses the assigned or same-object tk2dTextMesh and sets it to a random localized text
 * whose key matches textKey, leaving it unchanged when nothing matches.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dTextMesh))]
public class LocalizedText : MonoBehaviour {
	public tk2dTextMesh textMesh;
	[Tooltip("Name of the localized key. Or name with wildcards '*' and '?'.\nFor example: 'key_prefix_*'. Then system select random text from all keys starting with 'key_prefix_'.")]
	public string textKey;
	
	void Awake() {
		if (textMesh == null) {
			textMesh = gameObject.GetComponent<tk2dTextMesh>();
		}
		
		string text;
		if(textMesh != null && !string.IsNullOrEmpty(textKey) &&
            Localize.GetRandomText(textKey, out text)) {
			textMesh.text = text;
		}
	}
}
