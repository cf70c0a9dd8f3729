/*
 * Fills one entry of the news window from either a news item or an update entry, showing a header,
 * text and a preview image. The image comes from an already loaded texture or is downloaded by a
 * coroutine. A news item gets an action button whose behavior the nested ButtonWrap parses from a
 * space-separated shortcut string. An update entry instead shows a button that opens the market
 * page. Both click handlers close the owning window, so one of the Init overloads must run first
 * to set ownerWindow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIWndNewsItem : MonoBehaviour
{
	public Renderer preview;
	public tk2dTextMesh label;
	public tk2dTextMesh description;
	public tk2dTextMesh buttonLabel;
	public SpriteButton button;
	public SpriteButton updateButton;

	private GUIWndNews ownerWindow;
	private ButtonWrap buttonWrap;

	public void Init(GUIWndNews ownerWindow, NewsItem data)
	{
		this.ownerWindow = ownerWindow;
		// The preview stays hidden until SetImage succeeds, so an entry whose download fails shows
		// no image at all.
		preview.enabled = false;
		label.gameObject.SetActive(!data.header.IsNullOrEmpty());
		Utilities.setText(label, data.header);
		Utilities.setText(description, data.description);
		if (data.imageTexture != null) {
			SetImage(data.imageTexture);
		} else StartCoroutine(DownloadImage(data.imageURL));
		updateButton.gameObject.SetActive(false);
		button.gameObject.SetActive(true);
		// ButtonWrap may switch the button off again in its constructor, so it has to run after
		// the button is activated above.
		buttonWrap = new ButtonWrap(this, data.button);
	}

	public void Init(GUIWndNews ownerWindow, NewsProcessor.UpdateNewsEntry update)
	{
		this.ownerWindow = ownerWindow;
		preview.enabled = false;
		label.gameObject.SetActive(!update.header.IsNullOrEmpty());
		Utilities.setText(label, update.header);
		// The update's text lines are joined with newlines into one description.
		Utilities.setText(description, string.Join("\n", update.text));
		if (update.imageTexture != null) {
			SetImage(update.imageTexture);
		} else StartCoroutine(DownloadImage(update.image));
		// This is the reverse of the news-item layout: only the update button is visible.
		updateButton.gameObject.SetActive(true);
		button.gameObject.SetActive(false);
	}

	/// <summary>
	/// buttonWrap is created only by the news-item Init, which is also the only path that shows
	/// this button.
	/// </summary>
	public void ButtonClick() {
		ownerWindow.CloseSelf();
		buttonWrap.GotoTarget();
	}

	public void UpdateButtonClick() {
		Core.OpenURL(GameInfo.MARKET_GAME_URL, 0.3f);
		ownerWindow.CloseSelf();
	}

	IEnumerator DownloadImage(string url)
	{
		// Passing the url through Uri makes a null or malformed url throw here, before any request
		// is sent.
		var www = new WWW(new Uri(url).ToString());
		yield return www;

		var success = true;
		// The error is checked first; the texture is examined only when the request reported no
		// error.
		if (www.error != null) {
			ALNOMEX.Log.Trace("WWW DownloadNewsImage :" + www.error);
			success = false;
		} else if (www.texture == null) {
			ALNOMEX.Log.Trace("WWW DownloadNewsImage : texture null " + url);
			success = false;
		};
		if (success) {
			SetImage(www.texture);
		}
	}

	private void SetImage(Texture2D tex) {
		// A copy of the shared material is made so that the new texture does not show up on other
		// renderers that use the original material.
		var mat = new Material(preview.sharedMaterial);
		mat.mainTexture = tex;
		mat.mainTexture.mipMapBias = 0.0f;
		preview.sharedMaterial = mat;	
		preview.enabled = true;
	}

	void OnDestroy()
	{
		if ( preview.sharedMaterial.mainTexture != null ) {
		};
	}

	/// <summary>
	/// Parses a shortcut of the form "Locale Target [SubTargets...]", for example "Goto Shop
	/// PRODUCTION".
	/// </summary>
	private class ButtonWrap
	{
		public enum LocaleTypes
		{
			None,
			Goto,
		};
		public enum TargetTypes
		{
			None,
			Bank,
			Shop,
			Quest,
			Url,
			HolidayShop,
			Settings,
			PackShop
		};

		public LocaleTypes Locale {get; private set;}
		public TargetTypes Target {get; private set;}
		public string[] SubTargets {get; private set;}

		public ButtonWrap(GUIWndNewsItem owner, string shortcut)
		{
			try {
				// The early returns still run the finally block; with Locale and Target left at
				// None, it hides the button.
				if (string.IsNullOrEmpty(shortcut)) return;
				var parts = shortcut.Split( new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 2) return;
				Locale = StringConverter.TryToEnum(parts[0], LocaleTypes.None);
				Target = StringConverter.TryToEnum(parts[1], TargetTypes.None);
				// Example: "Goto Bank coins" splits into three parts, so SubTargets becomes
				// {"coins"}.
				SubTargets = new string[parts.Length-2];
				if ( SubTargets.Length > 0) {
					Array.Copy(parts, 2, SubTargets, 0, SubTargets.Length);
				}
			} finally {
				// TryToEnum is given None as its fallback, so the button stays visible only when
				// both words resolve to a member other than None.
				if ( Locale == ButtonWrap.LocaleTypes.None || Target == ButtonWrap.TargetTypes.None ) {
					owner.button.gameObject.SetActive(false);
				} else {
					Utilities.setText(owner.buttonLabel, GetLocText());
				}
			}
		}

		private string GetLocText()
		{
			switch(Locale) {
			// Goto is the only locale with label text.
			case LocaleTypes.Goto: return Localize.Text("quest_button_go");
			default: 
				ALNOMEX.Log.Error("Invalid button Locale type " + Locale);
				break;
			};
			return string.Empty;
		}

		public void GotoTarget()
		{
			switch(Target) {
				case TargetTypes.Bank:
					// Only the exact subtarget "coins" opens the coins bank; any other word, or no
					// subtarget, opens rubies.
					GUIWndBank.ShowBank(SubTargets.Length > 0 && SubTargets[0] == "coins" ? CurrencyType.CURRENCY_COINS : CurrencyType.CURRENCY_RUBIES);
					break;
				case TargetTypes.Shop:
					// With one subtarget, that word selects a store page. With two or more, the
					// second word is sent as a build name and the first is ignored, so "Goto Shop
					// X barn" calls ShowBuild("barn").
					WindowsController.EnqueueWithInitHandler<GUIWindow>( Prefabs.WindowStore, (wnd) => {
						if (SubTargets.Length > 0) {
							if (SubTargets.Length == 1) {
								var page = StringConverter.TryToEnum(SubTargets[0], BuildingTypeEnum.PRODUCTION);
								wnd.SendMessage("ShowPage", page);
							} else {
								wnd.SendMessage("ShowBuild", SubTargets[1]);
							}
						}
					});
					break;
				// Quest keeps the button visible, but clicking it only closes the news window.
				case TargetTypes.Quest: break;
				case TargetTypes.Url: 
					if (SubTargets.Length > 0) {
						Core.OpenURL(SubTargets[0]);
					} else {
						ALNOMEX.Log.Error("No URL specified");
					}
					break;
				case TargetTypes.HolidayShop:
					WindowsController.EnqueueWindow(Prefabs.WndEventShop);
					break;
				case TargetTypes.Settings:
					WindowsController.EnqueueWithInitHandler<GUIWndSettings>(Prefabs.wndSettings, (wnd) => {
						if (SubTargets.Length > 0) {
							// An unrecognized tab name falls back to the Settings tab.
							var tab = StringConverter.TryToEnum(SubTargets[0], GUIWndSettings.Tabs.Settings);
							wnd.SelectTab(tab);
						}
					} );
					break;
				case TargetTypes.PackShop:
					GUIWndPackStore.Show();
					break;
				default: 
					ALNOMEX.Log.Error("Invalid News target type " + Target);
					break;
			};
		}
	};
}
