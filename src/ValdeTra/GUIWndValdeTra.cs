/*
 * A slot-machine promo window with a fixed number of scripted spins. Spin lowers spinsLeft and
 * sets the Animator's SpinLeft integer. The tile-swap and effect methods use the current spinsLeft
 * as an index into the layouts parsed from spinConfigs, so spinConfigs needs an entry for each
 * value spinsLeft can take. Closing is blocked from the first spin until UnlockSpinBtn runs with
 * no spins left. SetData must be called before Start so that analytics report the right slot type.
 */
using System;
using System.Collections.Generic;
using SelnoMex;
using ValdeTra;
using UnityEngine;

namespace ValdeTra
{
	public class GUIWndValdeTra : GUIWindow
	{
		/// <summary>
		/// Each string is one row of tiles, and its comma-separated values are the reels.
		/// winIdxStrings values index into spriteNames; winFXStrings values above 0 mark tiles
		/// whose effect should play.
		/// </summary>
		[Serializable]
		public class SpinData {
			[Tooltip("example: [\"1,2,2,5,1\", \"2,1,1,5,1\",.....]")]
			public string[] winIdxStrings;
			[Tooltip("example: [\"0,1,1,1,0\", \"1,0,0,0,1\".....]")]
			public string[] winFXStrings;
		}

		public SpinData[]		spinConfigs;
		public string[]			spriteNames;
		public SlotReel[]		winReels;
		public SlotReel[]		reels;
		public FXReel[]			fxReels;
		public tk2dTextMesh		lblSpinsLeft;
		public AudioClip[]		spinSounds;
		public AudioClip		winSound;
		public AudioClip		spinBtnSound;
		public AudioClip 		winLineSound;
		public GameObject 		closeButton;
		public MaskedCameraScript maskedCam;

		private List<Array2DfromString>	winPlacements;
		private List<Array2DfromString>	fxPlacements;
		private Animator		slotAnimator;
		private AudioSource 	audioSrc;
		private bool 			_soundEnabled;
		
		public string			tileGoName = "SlotIconNormal";
		public string			tileBluredGoName = "SlotIconMove";
		
		private string MARKET_URL { 
			get { 
				return "https://slots-promo.example/install?pid=news_promo&c=" + (_slotType ==  ActionValdeTra.SlotType.egypt ? "egypt" : "pirat");
			} 
		}

		const string SPIN_PARAM = "SpinLeft";
		/// <summary>
		/// Starting spin count; it also serves as the index into winPlacements and fxPlacements.
		/// </summary>
		private int spinsLeft = 3;
		private bool spinButtonLocked = false;
		
		private bool alreadySpinned = false;
		private ActionValdeTra.SlotType _slotType;


		protected override void Start ()
		{
			slotAnimator = GetComponent<Animator>();
			audioSrc = GetComponent<AudioSource>();
			
			Array.ForEach(winReels, (x)=> x.InitReel(tileGoName, tileBluredGoName));
			Array.ForEach(reels, (x)=> x.InitReel(tileGoName, tileBluredGoName));		

			parseWinSets();
			// This reads _slotType, which SetData sets.
			Analytics.RENNEZAPromoShow((int)_slotType);
			base.Start();

			var switcher = GetComponent<tk2dABSwitcher>();
			if (switcher != null) {
				// The clipping pane is set only once the switcher's wait completes.
				switcher.Wait( () => {					
					if (maskedCam != null) {
						maskedCam.SetClippingPane();
					}
				});
			}
		}

		public void SetData(ActionValdeTra.SlotType slotType)
		{
			_slotType = slotType;
		}

		public override void Back () 
		{
			// Back closes the window only while the close button is visible.
			if (closeButton != null && closeButton.activeInHierarchy) {
				base.Back();
			}
		}
		public void SwitchTilesToWin(SlotReel[] reelsToSwitch)
		{
			for (int reelIndex = 0; reelIndex < reelsToSwitch.Length; reelIndex++) {
				List<string> sprNames = new List<string>();
				// Rows of the layout are tiles and columns are reels; for example, with spinsLeft
				// 2, winPlacements[2][0,1] = 5 puts spriteNames[5] on the first tile of reel 1.
				for(int tileIndex = 0; tileIndex < winPlacements[spinsLeft].GetLength(0); tileIndex++) {
					sprNames.Add( spriteNames[ winPlacements[spinsLeft][tileIndex, reelIndex] ]);
				}
				reelsToSwitch[reelIndex].SwitchTo(sprNames);
			}
		}
		
		void PlayFX(Array2DfromString tilesSet)
		{
			// The layout is taken from fxPlacements[spinsLeft]; a value above 0 at [2,0] turns on
			// effect object 2 of fxReels[0].
			Array2DfromString placement = fxPlacements[spinsLeft];
			for(int reelIndex = 0; reelIndex < fxReels.Length; reelIndex++) {
				var tiles = new List<int>();
				for(int tileIndex = 0; tileIndex < placement.GetLength(0); tileIndex++) {
					if (placement[tileIndex, reelIndex] > 0) {
						tiles.Add( tileIndex );
					}
				}
				fxReels[reelIndex].PlayFX(tiles);
			}
		}


		void parseWinSets()
		{
			winPlacements = new List<Array2DfromString>();
			fxPlacements = new List<Array2DfromString>();
			for (int i = 0; i < spinConfigs.Length; i++) {
				winPlacements.Add(new Array2DfromString(spinConfigs[i].winIdxStrings));
				fxPlacements.Add(new Array2DfromString(spinConfigs[i].winFXStrings));
			}
		}

		
		public void Spin()
		{
			if (!alreadySpinned) {
				Analytics.RENNEZAPromoClick((int)_slotType);
				// Sound state is captured once, on the first spin, before the AudioManager is
				// muted; the slot sounds then follow the player's earlier settings even though
				// game audio is muted.
				_soundEnabled = SceneControl.Instance.audioManager.MusicEnabled || SceneControl.Instance.audioManager.SoundEnabled;
			}
			AudioManager.mute = true;
			alreadySpinned = true;
			closingProhibited = true;
			// A spin is ignored when none are left or while the button is locked; only
			// UnlockSpinBtn clears the lock.
			if (spinsLeft > 0 && !spinButtonLocked) {
				spinButtonLocked = true;
				spinsLeft--;
				lblSpinsLeft.text = "Spins: " + spinsLeft.ToString();
				slotAnimator.SetInteger(SPIN_PARAM, spinsLeft);

				// Spin sounds cycle by the remaining count; for example, spinsLeft 2 with two
				// clips plays clip 0.
				PlayRennezaSlotsSound(spinSounds[spinsLeft % spinSounds.Length]);
				PlayRennezaSlotsSound(spinBtnSound);
			}
		}
		
		public void GoToRennezaSlots()
		{
			Core.OpenURL(MARKET_URL);
			Analytics.RENNEZAPromoMarket((int)_slotType);
			// The promo action is stopped before the window closes.
			Actions.StopById(ActionType.ActionValdeTra);
			CloseSelf();
		}

		public override void Close ()
		{
			// Undoes the mute set by Spin.
			AudioManager.mute = false;
			Analytics.RENNEZAPromoClose((int)_slotType);
			base.Close();
		}
		
		
		public void ReplaceWinIcons()
		{
			SwitchTilesToWin(winReels);
		}
		public void ReplaceStartIcons()
		{
			SwitchTilesToWin(reels);
			PlayFX( fxPlacements[spinsLeft]);
		}

		public void PlayWinSound()
		{
			PlayRennezaSlotsSound(winSound);
		}

		public void PlayWinLineSound()
		{
			PlayRennezaSlotsSound(winLineSound);
		}

		public void UnlockSpinBtn()
		{
			spinButtonLocked = false;
			// Closing becomes possible again only after the last spin has been unlocked.
			if (spinsLeft <= 0) {
				closingProhibited = false;
			}
		}
		
		private void PlayRennezaSlotsSound(AudioClip sndClip)
		{
			if (_soundEnabled)
				audioSrc.PlayOneShot(sndClip);
		}
	}
}
