// Puts a character picture into a window: the character's prefab when there is one, else a sprite of that image.
using UnityEngine;

public static class CharacterData
{
	public enum charPresentType
	{
		CHARACTER_DIALOG,
		CHARACTER_QUEST
	}

	// Characters beside a quest's task list are shown smaller than in a dialogue.
	const float QUEST_SCALE = 0.75f;

	// Replaces what the holder showed before. A prefab character keeps its own child names; a plain sprite is named
	// "sprite_<image>" so that callers can tell it by name and take its bounds.
	public static void BuildCharacterAbout(GameObject holder, string image, charPresentType type)
	{
		if (holder == null || string.IsNullOrEmpty(image))
			return;
		for (int i = holder.transform.childCount - 1; i >= 0; i--)
			Object.Destroy(holder.transform.GetChild(i).gameObject);

		GameObject character;
		GameObject prefab = CGResourceLoader.Load(image) as GameObject;
		if (prefab != null)
			character = Object.Instantiate(prefab);
		else
		{
			tk2dSprite sprite = Render.MakeSpriteForImageName(image);
			character = sprite.gameObject;
			character.name = "sprite_" + image;
		}
		character.transform.parent = holder.transform;
		character.transform.localPosition = Vector3.zero;
		float scale = type == charPresentType.CHARACTER_QUEST ? QUEST_SCALE : 1f;
		character.transform.localScale = new Vector3(scale, scale, 1f);
		SetLayer(character, holder.layer);
	}

	static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; i++)
			SetLayer(go.transform.GetChild(i).gameObject, layer);
	}
}
