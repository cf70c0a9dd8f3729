/*
 * Holds one reel's tiles, each with a sharp and a blurred sprite child found by name, and swaps
 * both together by sprite name. InitReel must run first: it caches the sprite components and
 * records their original sprite ids, which RestoreState writes back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValdeTra
{
	public class SlotReel : MonoBehaviour
	{
		public GameObject[] tiles;
		
		tk2dSprite[] tilesSprites;
		tk2dSprite[] tilesBlurSprites;
		int[] savedSpriteIds;
		int[] savedBlurredSpritesIds;
		public void InitReel(string tileGoName, string tileBluredGoName)
		{		
				tilesSprites = new tk2dSprite[tiles.Length];
				tilesBlurSprites = new tk2dSprite[tiles.Length];
				savedSpriteIds  = new int[tiles.Length];
				savedBlurredSpritesIds  = new int[tiles.Length];
				
				for (int i = 0; i < tiles.Length; i++)
				{
					// Every tile must have children with both given names, or Find returns null
					// and the lookup fails.
					tilesSprites[i] = tiles[i].transform.Find(tileGoName).GetComponent<tk2dSprite>();
					tilesBlurSprites[i] = tiles[i].transform.Find(tileBluredGoName).GetComponent<tk2dSprite>();
					savedSpriteIds[i] = tilesSprites[i].spriteId;
					savedBlurredSpritesIds[i] = tilesBlurSprites[i].spriteId;
				}	
		}

		public void SwitchTo (List<string> sprNames)
		{
			// A shorter name list updates only the first tiles; the rest keep their sprites.
			for (int i = 0; i < tilesSprites.Length && i < sprNames.Count; i++)
			{
				tilesSprites[i].SetSprite(sprNames[i]);
				// The blurred sprite name is the base name plus "_blur", so "coin" becomes
				// "coin_blur".
				tilesBlurSprites[i].SetSprite(sprNames[i] + "_blur");
			}
		}
		
		public void RestoreState()
		{
			for (int i = 0; i < tiles.Length; i++)
			{
				tilesSprites[i].spriteId = savedSpriteIds[i];
				tilesBlurSprites[i].spriteId = savedBlurredSpritesIds[i];
			}
		}
	}

}
