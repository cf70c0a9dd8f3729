using UnityEngine;

/*! \brief Компонент локализации тесктур

	 Example:
		attach it to tk2dSprite object, which should be localized
*/
public class LocalizeSprite : MonoBehaviour {
	[HideInInspector]
	public tk2dBaseSprite locSprite; // tk2dSprite or tk2dSlicedSprite
	
	void Awake() {
		locSprite = gameObject.GetComponent<tk2dBaseSprite>();
		
		if (locSprite != null) {
			string curName = locSprite.GetCurrentSpriteDef ().name;
			// The sprite name must contain "_"; everything from the last one on is replaced by the
			// language code, so "btn_play_en" becomes "btn_play_ru" for Russian.
			var baseName = curName.Remove (curName.LastIndexOf("_"));
			locSprite.SetSprite (baseName + "_" + Localize.GetISO639_1_LanguageCode());
		}
	}
}
