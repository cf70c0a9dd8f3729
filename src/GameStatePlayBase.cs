/*
 * Provides touch helpers shared by play states, plus a utility that converts emoji text codes.
 * GetTerritoryTouched maps the touch position to game-map coordinates and looks up the territory
 * there. ProcessTouch_BuyGrounds decides what a ground touch opens and returns false when it opens
 * nothing, so the caller can fall back. EmojiUtil uses one dictionary in both directions: Process
 * turns codes into emoji and UnProcess turns emoji back into codes.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Text;

public abstract class GameStatePlayBase : GameState
{
	protected GameStatePlayBase() : base()
	{

	}

	protected TerritoryData GetTerritoryTouched()
	{
		return TileSprite.GetTerritoryAt(AqGameMap.WorldToGameMap(SceneControl.Instance.touchPosUV));
	}

	protected bool ProcessTouch_BuyGrounds(TerritoryData territoryTouched)
	{
		bool isProcessed = false;

		// An unpurchased territory shows its promo if TryShow succeeds and the buy-land window
		// otherwise, and counts as processed either way. Among purchased territories, only id 27
		// is handled.
		if (territoryTouched != null)
		{
			// show "buy ground" window when touching not purchased ground
			// otherwise process click as default ground touch
			if (!territoryTouched.purchased)
			{
				if (!dataCore.promos.territory.TryShow(territoryTouched.id))
				{
					WindowsController.EnqueueWindow(Prefabs.WndBuyLand, territoryTouched.id);
				}
				isProcessed = true;
			}
			else if (territoryTouched.id == 27)
			{
				GUIWndHiddenBuildInfo.FindAndShowHiddenTile("b18");
				isProcessed = true;
			}
		}
		else
		{
			// Outside any territory, the ground layer's area code decides: -2, -3 and -4 each show
			// a hidden building's info. Any other code leaves the touch unprocessed.
			Vector2 mapPos = AqGameMap.WorldToGameMap(SceneControl.Instance.touchPosUV);
			int selectedArea = Render.Getlayer_Ground().SelectedArea(mapPos);

			switch (selectedArea)
			{
				case -2:
					GUIWndHiddenBuildInfo.FindAndShowHiddenTile("b2");
					isProcessed = true;
					break;

				case -3:
					GUIWndHiddenBuildInfo.FindAndShowHiddenTile("b4");
					isProcessed = true;
					break;

				case -4:
					GUIWndHiddenBuildInfo.FindAndShowHiddenTile("b18");
					isProcessed = true;
					break;

				default:
					break;
			}
		}

		return isProcessed;
	}
}

static class EmojiUtil
{
	/// <summary>
	/// Values of emojiCodes, cached on the first UnProcess call so that later calls skip rebuilding
	/// the array.
	/// </summary>
	static string[] _emojiCodeValues;

	public static string UnProcess(String src)
	{
		if (_emojiCodeValues == null)
		{
			_emojiCodeValues = new string[emojiCodes.Count];
			int i = 0;
			foreach (KeyValuePair<string, string> pair in emojiCodes)
			{
				_emojiCodeValues[i++] = pair.Value;
			}
		}

		// Only when some emoji occurs in src is a copy built and every value replaced by its key.
		// Otherwise src itself is returned. A value shared by several keys maps back to the first
		// key enumerated, because later entries no longer find it.
		foreach (string v in _emojiCodeValues)
		{
			if (src.IndexOf(v) >= 0)
			{
				StringBuilder sb = new StringBuilder(src);

				foreach (KeyValuePair<string, string> entry in emojiCodes)
				{
					sb.Replace(entry.Value, entry.Key);
				}

				return sb.ToString();
			}
		}

		return src;
	}

	public static String Process(String src)
	{
		StringBuilder sb = new StringBuilder(src);

		foreach (KeyValuePair<string, string> entry in emojiCodes)
		{
			sb.Replace(entry.Key, entry.Value);
		}

		return sb.ToString();
	}

	public static string GetAllEmoji()
	{
		StringBuilder sb = new StringBuilder();
		// Each code is followed by a space, including the last one.
		emojiCodes.Keys.ForEach(x => sb.Append(x + ' '));

		return sb.ToString();
	}

	/// <summary>
	/// Maps text codes to emoji characters. ":)" and ":-)" share one value, so a round trip through
	/// Process and UnProcess can change which code appears.
	/// </summary>
	static Dictionary<string, string> emojiCodes = new Dictionary<string, string>()
	{
	{ ":)", "😃" },
	{ ":-)", "😃" },
	{ "(highfive)", "✋" },
	{ "(snowflake)", "❄" },
	{ "(rocket)", "🚀" },
	{ "(triangular_flag_on_post)", "🚩" },
	{ "(regional_symbol_d+e)", "🇩🇪" },
	{ "(regional_symbol_f+r)", "🇫🇷" },
	{ "(regional_symbol_g+b)", "🇬🇧" },
	{ "(regional_symbol_e+s)", "🇪🇸" },
	{ "(regional_symbol_i+t)", "🇮🇹" },
	{ "(regional_symbol_r+u)", "🇷🇺" },
	{ "(regional_symbol_u+s)", "🇺🇸" },
	{ "(black_sun)", "☀" },
	{ "(cloud)", "☁" },
	{ "(anchor)", "⚓" },
	{ "(glowing_star)", "🌟" },
	{ "(chestnut)", "🌰" },
	{ "(jack-o-lantern)", "🎃" },
	{ "(christmas_tree)", "🎄" },
	{ "(father_christmas)", "🎅" },
	{ "(party_popper)", "🎉" },
	{ "(circus_tent)", "🎪" },
	{ "(fish)", "🐟" },
	{ "(tropical_fish)", "🐠" },
	{ "(blowfish)", "🐡" },
	{ "(turtle)", "🐢" },
	{ "(penguin)", "🐧" },
	{ "(dolphin)", "🐬" },
	{ "(spouting_whale)", "🐳" },
	{ "(thumbs_up_sign)", "👍" },
	{ "(ghost)", "👻" },
	{ "(gem_stone)", "💎" },
	{ "(electric_light_bulb)", "💡" },
	{ "(incoming_envelope)", "📨" },
	};
}
