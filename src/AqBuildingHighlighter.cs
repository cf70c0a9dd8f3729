using UnityEngine;

public class AqBuildingHighlighter : MonoBehaviour {
	public Material spritesDefault;
	public Material spritesLite;
	public Color highliteColor;
	public static AqBuildingHighlighter instance;
	/// <summary>
	/// Each Awake overwrites instance, so the last one to wake wins.
	/// </summary>
	void Awake () {
		instance = this;
	}
}
