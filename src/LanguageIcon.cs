// The game's language choice icon in the settings: the language it stands for and the mark shown while that language is selected.
using UnityEngine;

public class LanguageIcon : MonoBehaviour
{
	public Localize.Languages langName;
	public GameObject langSelected;
}
