/*
 * Drives one card in a Unity friends list: from a friend's data it picks one visual state and runs
 * that card's button actions, such as inviting, collecting help or gifts, reminding, helping and
 * taking an invite bonus. Assigning `friend` runs SetupState, which picks a state in a fixed
 * priority order; the `state` setter then activates the matching entry of stateObjects. Most
 * actions take a per-slot busy flag, show a spinner over the pressed button and register callbacks
 * through the CancelableBunch taken in Start. Server results usually assign a fresh FriendData,
 * which redraws the card. Awake creates the spinners and Start places them, so actions rely on
 * Start having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;
using SelnoMex;
using UnityEngine;


public class FriendsListSlot : MonoBehaviour
{
	/// <summary>
	/// Per-card data; place is the list rank, and -1 marks invite cards, which light no crown; a
	/// non-null inviteBonus selects the Invited state.
	/// </summary>
	public struct FriendData
	{
		public IGameFriend friend;
		public int         place;
		public UserProfile.InviteBonus inviteBonus;
		public FriendData( IGameFriend friend, int place, UserProfile.InviteBonus inviteBonus = null )
		{
			this.friend      = friend;
			this.place       = place;
			this.inviteBonus = inviteBonus;
		}
	}
	
	/// <summary>
	/// The state setter activates stateObjects by this enum's integer value, so the array must
	/// follow this order; Count is also a state that hides every state object.
	/// </summary>
	public enum States
	{
		Invite = 0,
		ConfirmHelp,
		WakeUp,
		Help,
		Helped,
		Idle,
		WakeUpSent,
		Invited,
		HelpedTimer,
		Connect,
		ConfirmGift,
		HolidayGive,
		Count
	};
	public tk2dTextMesh txtSocialName;
	/// <summary>
	/// Found in Awake among the name label's siblings and passed to setText together with
	/// txtSocialName.
	/// </summary>
	TextMesh txtSocialNameArial;
	
	public new Renderer photo;
	public tk2dTextMesh txtLevel;
	public tk2dTextMesh lblBonus;
	public tk2dTextMesh txtPlaceIndex;
	public GameObject[] crowns;
	public tk2dTextMesh txtGiftCount;
	
	public BuildingIcon buildingIcon;
	public tk2dSprite giftIcon;
	
	public SpriteButton btnConnect;
	public tk2dSprite	btnConnectLogo;
	public SpriteButton btnInvite;
	public tk2dSprite   btnInviteLogo;
	public SpriteButton btnConfirmHelp;
	public SpriteButton btnWakeUpFriend;
	public SpriteButton btnHelpFriend;
	public SpriteButton btnConfirmInvited;
	public SpriteButton btnConfirmGift;
	public SpriteButton btnHolidayGive;

	[Tooltip("Objects in order: Invite, ConfirmHelp, WakeUp, Help, Helped, WakeUpSent, Invited, HelpedTimer, Connect, ConfirmGift, HolidayGive")]
	public GameObject[] stateObjects;
	public tk2dTextMesh lblHelpedTimer;

	public GameObject connector;
	
	public GameObject flyHelp;
	public event System.Action<FriendsListSlot, int> HelpReceived;
	public event System.Action<FriendsListSlot, int> GiftReceived;
	public event System.Action<string> InviteAnyOfProvider;
	
	public GameObject subscriptionMarker;

	public tk2dTextMesh lblBtnHelpFriend;
	public tk2dTextMesh lblConfirmHelp;
	public tk2dTextMesh lblWakeup;
	public tk2dTextMesh lblWakeupSent;
	public tk2dTextMesh lblHelped;
	
	void Awake()
	{
		var txtBonus = StringConverter.ToString( DataCore.Instance.GetRewardForSocialPost( SocialRewardType.FriendInvite ).GetAmount() );
		Utilities.setText( lblBonus, txtBonus );
		
		var giftCountStr = StringConverter.ToString(HolidayEvent.canGiveCount);
		Utilities.setText ( txtGiftCount, giftCountStr );
		
		if (flyHelp != null)
		{
			flyHelp.SetActive(false);
		}
		// Both spinners belong to this slot; Start parents and hides them, and OnDestroy destroys
		// them.
		avatarWaitAnimation = MiniLoadingAnimation.GetMiniloadingObject();
			avatarWaitAnimation.SetLayerRecursively( gameObject.layer );
			
		buttonWaitAnimation = MiniLoadingAnimation.GetMiniloadingObject();
			buttonWaitAnimation.SetLayerRecursively( gameObject.layer );
		
		var parent = (txtSocialName as MonoBehaviour).transform.parent;
		// Passing true lets GetComponentInChildren find the TextMesh even while it is inactive.
		txtSocialNameArial = parent.GetComponentInChildren<TextMesh>(true);
	}
	
	void Start()
	{
		// Needs a CancelableBehaviour on this object or an ancestor; otherwise cancelableBehaviour
		// is null and the next line throws.
		var cancelableBehaviour = gameObject.GetComponentInParent<CancelableBehaviour>();
		cbunch                  = cancelableBehaviour.bunch;
		avatarWaitAnimation.transform.parent   = transform;
		// Sits 0.1 lower on z than the photo; ShowButtonWait uses the same offset for buttons.
		avatarWaitAnimation.transform.position = new Vector3( photo.transform.position.x, photo.transform.position.y, photo.transform.position.z - 0.1f );
		avatarWaitAnimation.SetActive(false);
		buttonWaitAnimation.transform.parent   = transform;
		buttonWaitAnimation.transform.position = new Vector3( transform.position.x, transform.position.y, transform.position.z - 0.1f);
		buttonWaitAnimation.transform.localScale = new Vector3(.8f, .8f, 1f);
		buttonWaitAnimation.SetActive(false);
	}
	
	/// <summary>
	/// Refreshes the countdown every frame, but only in HelpedTimer; PlayDayService.timeout is
	/// truncated to whole seconds and uses the same breakdown-or-gift wording test as SetupState.
	/// </summary>
	void Update()
	{
		if (state == States.HelpedTimer)
		{
			Utilities.setText(lblHelpedTimer, 
				(UserProfile.BreakdownEnabled && !friend.friend.buildingId.IsNullOrEmpty() ? Localize.Text("button_help_after") : Localize.Text("button_help_after_gift") ) + " " +
				Utilities.timeFromInt((int)PlayDayService.timeout.TotalSeconds, Utilities.TimeFormat.HH_MM_SS));
		}
	}
	
	/// <summary>
	/// Every assignment reruns SetupState, even with equal data, so callbacks assign a new
	/// FriendData to redraw the card.
	/// </summary>
	public FriendData friend
	{
		set
		{
			_friend = value;
			SetupState();
		}
		
		get { return _friend; }
	}
	
	public void SetFlyHelpToPos(Vector2 pos) { flyHelpToPos = pos; }
	
	States state
	{
		get { return _state; }
		set
		{
			_state = value;
			// The bound is the smaller of Count and the array length, so a short array can't
			// overflow; in state Count no index matches and every object is hidden.
			for (States i = 0; i < (States)Mathf.Min((int)States.Count, stateObjects.Length); i++)
				stateObjects[(int)i].SetActive(value == i);
			
			if (value == States.Connect)
			{
				// The connect button is hidden when no provider is left to connect.
				var provider = Core.SocialManager.GetProviderToConnect();
				btnConnect.gameObject.SetActive(provider != null);
				GUIWndShareable.SetupSocialButtonIcon( btnConnectLogo, provider != null ? provider.providerId : null);
			}
		}
	}
	
	public bool connectorOn
	{
		set
		{
			connector.SetActive(_connectorOn = value);
		}
		get { return _connectorOn; }
	}
	
	public void SetupState()
	{
		// A card whose provider id is "stub" is treated as the player's own card and is labelled
		// "you".
		bool myCard  = friend.friend.socialProviderId == "stub";

		// No building in the current ask means the ask is for a gift, which picks the gift wording
		// below.
		var isGiftAction = GameFriendsManager.CurrentAskFriendData.building == null;
		// Priority order: own card, invite or not in game, pending invite bonus, help to collect,
		// gift to collect, holiday wish, then the help status.
		if (friend.friend.isMe())
		{
			state = myCard
				? States.Connect
				: States.Count;
		}
		else if (friend.friend.isInvite() || friend.friend.isNotInGame())
			state = States.Invite;
		else if (friend.inviteBonus != null)
			state = States.Invited;
		else if (friend.friend.helpedYou > 0)
		{
			state = States.ConfirmHelp;
			Utilities.setText(lblConfirmHelp, isGiftAction ? Localize.Text("friends_help_ready_gift") : Localize.Text("friends_help_ready"));
			var buttonText = btnConfirmHelp.gameObject.GetComponentInChildren<tk2dTextMesh>();
			if (buttonText != null)
			{
				// The label changes only for more than one help, so helpedYou 3 shows the collect
				// text followed by "x3".
				if (friend.friend.helpedYou > 1)
					buttonText.text = Localize.Text("friends_button_collect") + " x" + friend.friend.helpedYou;
			}
			//Added arrows
			if (friend.friend.isBot())
			{
				// The arrow appears on a bot's card only while quest "l5q7" is in the quest list.
				if (DataCore.questCore.quests.Exists( q => q.name == "l5q7") )
				{
					btnConfirmHelp.gameObject.MakeArrowForSprite(Render.ArrowType.right);
				}
			}
		}
		else if (HolidayEvent.isGiftsEnabled && friend.friend.gaveYou > 0)
		{
			state = States.ConfirmGift;
		}
		else if (HolidayEvent.isGiftsEnabled && friend.friend.wantHolidayGift && friend.friend.helpStatus != GameFriendHelpStatuses.Help)
		{
			state = States.HolidayGive;
		}
		else
		{
			bool isBreakdown = UserProfile.BreakdownEnabled && !friend.friend.buildingId.IsNullOrEmpty();
			//Idle card
			switch (friend.friend.helpStatus)
			{
				case GameFriendHelpStatuses.None:
				{
					state = States.Idle;
				}
				break;

				case GameFriendHelpStatuses.Help:
				{
					state = States.Help;
					Utilities.setText(lblBtnHelpFriend, isBreakdown ? Localize.Text("btnOkSell_Click_b") : Localize.Text("btnOkSell_Click_b_gift") );
					buildingIcon.gameObject.SetActive(isBreakdown);
					giftIcon.gameObject.SetActive(!isBreakdown);
				}
				break;

				case GameFriendHelpStatuses.Remind:
				{
					state = States.WakeUp;
					Utilities.setText(lblWakeup, isBreakdown ? Localize.Text("friends_help_notready") : Localize.Text("friends_help_notready_gift"));
				}
				break;

				case GameFriendHelpStatuses.HelpedReminded:
				{
					// Reads the previous state: a card that was WakeUp has just sent a reminder
					// and goes to WakeUpSent; otherwise justHelped, set by HelpFriend's callback,
					// gives Helped, and anything else gives HelpedTimer.
					state = state == States.WakeUp ? States.WakeUpSent : (justHelped ? States.Helped : States.HelpedTimer);
					Utilities.setText(lblWakeupSent, Localize.Text("friends_help_notready_sent_reminder"));
					Utilities.setText(lblHelped, isBreakdown ? Localize.Text("Friend_already_get_help") : Localize.Text("Friend_already_get_help_gift"));
					// Helped and WakeUpSent are brief; after SECONDS_TO_UPDATE_CARD,
					// WaitAndSetupState clears justHelped and redraws, which with the same status
					// lands on HelpedTimer.
					if (state == States.Helped || state == States.WakeUpSent)
					{
						StartCoroutine(WaitAndSetupState());
					}
					// Called directly so the timer label is filled now instead of on the next
					// frame.
					Update();
				}
				break;

				default:
					break;
			}
		}
		
		// Place 1 lights crowns[0]; place -1 or a place beyond the array lights none.
		for (int i = 0; i < crowns.Length; ++i)
		{
			if (crowns[i] != null)
				crowns[i].SetActive(i == friend.place - 1);
		}
		
		Utilities.setText(txtSocialName,   myCard ? Localize.Text("friends_list_slot_you") : friend.friend.firstName + " " + friend.friend.lastName, txtSocialNameArial );

		if (state != States.Invite)
		{
			Utilities.setText(txtPlaceIndex, friend.place.ToString() );
			Utilities.setText(txtLevel,      friend.friend.GetLevel().ToString());
		}
		else
		{
			txtPlaceIndex.gameObject.transform.parent.gameObject.SetActive(false);
			txtLevel.gameObject.transform.parent.gameObject.SetActive(false);
		}
		
		// The downloader is rebuilt only when the avatar URL changes, so repeated SetupState calls
		// don't download again.
		if (avatar == null || friend.friend.avatarUrl != avatar.url)
			avatar = new FriendAvatarDownloader(this, photo, friend.friend.avatarUrl, avatarWaitAnimation, friend.friend.gender);
		
		if (UserProfile.BreakdownEnabled && buildingIcon.gameObject.activeInHierarchy) 
		{
			buildingIcon.buildingName = friend.friend.buildingId;
		}
		
		// The invite button stays visible only when SetupSocialButtonIcon returns true for this
		// provider.
		btnInvite.gameObject.SetActive( GUIWndShareable.SetupSocialButtonIcon(btnInviteLogo, friend.friend.socialProviderId) );
		
		bool canSpeedHelp = false;
		if (friend.friend.badges != null)
		{
			if (friend.friend.badges.Contains("subscription"))
				canSpeedHelp = true;
		}
		
		if (canSpeedHelp)
			subscriptionMarker.SetActive(true);
		else 
			subscriptionMarker.SetActive(false);
		
		// The player's own card also shows the marker when friends' help count is above one;
		// ShowDolphinInfo shows that count in a hint.
		if (friend.friend.isMe() && Actions.GetFriendsHelpCount() > 1)
			subscriptionMarker.SetActive(true);
	}
	
	IEnumerator WaitAndSetupState()
	{
		yield return new WaitForSeconds(SECONDS_TO_UPDATE_CARD);
		justHelped = false;
		SetupState();
	}
	
	/// <summary>
	/// An empty socialId marks a generic invite card, which raises InviteAnyOfProvider instead of
	/// inviting one person.
	/// </summary>
	void Invite()
	{
		if (friend.friend.socialId.IsNullOrEmpty() == true) // any of friend
		{
			InviteAnyOfProvider.Fire(friend.friend.socialProviderId);
			return;
		}
		
		if (TrySetBusy() == false)
			return;

		var provider = Core.SocialManager.GetProvider(friend.friend.socialProviderId);
		provider.graph.InviteToApplication(Localize.Text("fb_invite_message"),
			invited_ids => {
				// The server call runs only if someone was invited; in both branches the card is
				// then swapped for another candidate.
				if (invited_ids.Count > 0) {
					GameFriendsManager.invite(provider.providerId, new List<string>(invited_ids).ToArray(),
					                 new[] { friend.friend.socialId }, ResetBusy, () => OnInviteError());
				}
				else
					ResetBusy();

				resetRandomFriend();
			},
			msg => { ALNOMEX.Log.Error("FriendsInviteSlot failed: " + msg); OnInviteError(); },
			null,
			new [] { friend.friend.socialId }
		);
	}
	
	void OnInviteError(string message = null)
	{
		ResetBusy();
		GUIErrorPopup.Show(message ?? Localize.Text("invite_error"), GUIWndSupport.SupportType.NONE);
	}
	
	void ConfirmHelp()
	{
		if (ConfirmHelpBtnLock)
			return;
			
		if (TrySetBusy() == false)
			return;
	
		ShowButtonWait(btnConfirmHelp);
		var helps = friend.friend.helpedYou;
		var curAskData = GameFriendsManager.CurrentAskFriendData;
		// Clamps the count to what the ask still needs: need 10, progress 8 and helpedYou 5 give
		// helps 2.
		if (curAskData.building != null &&       //for breakdown action count need fix
			curAskData.progress + helps > curAskData.need)
		{
			helps = GameFriendsManager.CurrentAskFriendData.need - GameFriendsManager.CurrentAskFriendData.progress;
		}
		var receiveCallback = cbunch.Add<GameFriendsManager.HelpFixCallbackParam>(callback => 
		{
			HideButtonWait();
			var progress = callback.progress;
			var f = callback.gfriend;
			var bonuses = callback.bonuses;
			// A returned friend redraws the card; with no friend and progress -1, the result is
			// dropped after releasing the busy flag.
			if (f != null)
				friend = new FriendData(f, friend.place);
			else if (progress == -1)
			{
				ResetBusy();
				return;
			}
			
			if (!bonuses.IsNullOrEmpty())
				StartCoroutine( OpenPresents(bonuses) );
			
			if (curAskData.building != null)
			{
				// Reaching the need clears the help queue and sets the static lock, which then
				// blocks ConfirmHelp on every slot.
				if (progress >= GameFriendsManager.CurrentAskFriendData.need)
				{
					GameFriendsManager.helpFix_ClearQueue();
					ConfirmHelpBtnLock = true;
				}
				if (flyHelp != null)
					FriendsHelpListSlot.AnimateFlyHelpCount(flyHelp, btnConfirmHelp.transform.position, flyHelpToPos, helps, () =>
					{
						// Each time the callback runs, helps drops by one and the reported value
						// is progress minus the remaining helps; with helps 2 and progress 10 it
						// reports 9, then 10.
						helps--;
						HelpReceived.Fire(this, progress - helps);
						ResetBusy();
					});
				else
				{
					HelpReceived.Fire(this, progress);
					ResetBusy();
				}
			}
			else
			{
				ResetBusy();
			}
			
		}, OnFailed);
		GameFriendsManager.helpFix_Receive(friend.friend.id,
			receiveCallback.Succeed, receiveCallback.Fail
		);
	}
	
	/// <summary>
	/// Plays one present effect per bonus, two seconds apart, reusing one WaitForSeconds.
	/// </summary>
	IEnumerator OpenPresents(List<BaseConsumable> bonuses)
	{
		var ws = new WaitForSeconds(2f);
		for (int i=0; i < bonuses.Count; ++i)
		{
			SocialPresent.StartPresentEffect(btnConfirmHelp.transform.position,
				bonuses[i].resType, bonuses[i].resName, bonuses[i].count);
			yield return ws;
		}
	}
	
	void ConfirmGift()
	{
		if (TrySetBusy() == false)
			return;
			
		ShowButtonWait(btnConfirmGift);
		var callback = cbunch.Add<int, IGameFriend>((progress, gfriend) => 
		{
			if (gfriend != null)
				friend = new FriendData(gfriend, friend.place);
			
			HideButtonWait();
			GiftReceived.Fire(this, progress);
			ResetBusy();
		}, OnFailed);
		
		GameFriendsManager.holiday_Receive(friend.friend.id,
			callback.Succeed, callback.Fail );
	}

	void HolidayGive()
	{
		if (TrySetBusy() == false)
			return;

		ShowButtonWait(btnHolidayGive);
		// The ok flag is ignored; only a returned friend changes the card.
		var callback = cbunch.Add<bool, IGameFriend>((ok, gfriend) =>
		{
			if (gfriend != null)
				friend = new FriendData(gfriend, friend.place);

			HideButtonWait();
			ResetBusy();
		}, OnFailed);
		
		GameFriendsManager.holiday_Give(friend.friend.id,
			callback.Succeed, callback.Fail );
	}
	
	void WakeUpFriend()
	{
		if (TrySetBusy() == false)
			return;
		
		ShowButtonWait(btnWakeUpFriend);
		// Sends the social reminder along with the server remind request; its result is not
		// checked.
		FacebookProvider.RemindReceiveHelp(new[] {friend.friend.socialId}, null);
		var callback = cbunch.Add<IGameFriend>(gfriend => 
		{
			ResetBusy();
			if (gfriend != null)
				friend = new FriendData(gfriend, friend.place);
		}, OnFailed);
		
		GameFriendsManager.helpFix_Remind(friend.friend.id,
			callback.Succeed, callback.Fail
		);
	}

	void HelpFriend()
	{
		if (TrySetBusy() == false)
			return;
		
		AudioManager.PlaySound(AudioManager.SoundID.FRIEND_HELP);
		ShowButtonWait(btnHelpFriend);
		var callback = cbunch.Add<IGameFriend>(gfriend => 
		{
			ResetBusy();
			// Set before the friend assignment so the SetupState that follows picks Helped rather
			// than HelpedTimer.
			justHelped = true;
			if (gfriend != null)
				friend = new FriendData(gfriend, friend.place);
		}, OnFailed);
		
		GameFriendsManager.helpFix_Help(friend.friend.id,
			callback.Succeed, callback.Fail
		);
	}
	
	/// <summary>
	/// Per-slot guard against a second action while one is pending; each path that takes it
	/// releases it through ResetBusy.
	/// </summary>
	bool TrySetBusy()
	{
		if (_busy)
			return false;
		_busy = true;
		return true;
	}
	
	void ResetBusy()
	{
		HideButtonWait();
		_busy = false;
	}
	
	void OnFailed()
	{
		ResetBusy();
		GUIErrorPopup.ShowLoadingError();
	}

	/// <summary>
	/// One spinner is shared by all buttons and moved in front of the pressed one.
	/// </summary>
	void ShowButtonWait(SpriteButton button)
	{
		var pos = button.transform.position;
		buttonWaitAnimation.transform.position = new Vector3(pos.x, pos.y, pos.z - 0.1f);
		buttonWaitAnimation.SetActive(true);
	}

	void HideButtonWait()
	{
		if (buttonWaitAnimation!=null)
			buttonWaitAnimation.SetActive(false);
	}

	void resetRandomFriend()
	{
		// Taking a friend out of invite_friends keeps other slots from showing the same one; with
		// none left, a generic invite card is used, and place -1 shows no crown.
		if (FriendsList.invite_friends.TryGetRandomElement(out var friend))
		{
			this.friend = new FriendData( friend, -1 );
			FriendsList.invite_friends.Remove(friend);
		}
		else
		{
			this.friend = new FriendData( GameFriendsManager.CreateInviteAnyFriend(), -1 );
		}
	}
	
	void ConfirmInviteBonus()
	{
		if (TrySetBusy() == false)
			return;
			
		ShowButtonWait(btnConfirmInvited);
		// Rubies are read before the call; on success the card is rebuilt without the bonus, so it
		// leaves Invited.
		var rubies = friend.inviteBonus.rubies;
		GameFriendsManager.acceptInviteBonus(friend.inviteBonus.id,
			() => {
				ResetBusy();
				DataCore.AddRubies(rubies);
				friend = new FriendData(_friend.friend, _friend.place);
			}, OnFailed);
	}
	
	void ShowDolphinInfo()
	{
		// The player's own card shows a help-count hint only when the count is above one; other
		// cards open the info window.
		if (friend.friend.isMe())
		{
			var count = Actions.GetFriendsHelpCount();
			if (count > 1)
				GUIHint.ShowHintLocal(subscriptionMarker, 
					new Vector2(-.03f, -.03f), Localize.Text("action_help_hint", count),
					GUIHint.Corners.UpLeft);
		}
		else
			WindowsController.EnqueueWindow(Prefabs.WndDolphinInfo, null);
	}
	
	void OnDestroy()
	{
		// The spinners are separate objects made in Awake, so they are destroyed here along with
		// the slot.
		if (avatarWaitAnimation != null)
			Destroy(avatarWaitAnimation);
		if (buttonWaitAnimation != null)
			Destroy(buttonWaitAnimation);
	}
	
	/// <summary>
	/// Static, so every slot shares it; it is set when help progress reaches the need.
	/// </summary>
	public static bool ConfirmHelpBtnLock = false;

	FriendAvatarDownloader avatar;
	GameObject avatarWaitAnimation;
	GameObject buttonWaitAnimation;
	
	FriendData _friend;
	States     _state;
	bool       _connectorOn;
	bool       _busy;
	bool       justHelped;
	Vector2    flyHelpToPos;
	CancelableBunch cbunch;
	
	/// <summary>
	/// How long the Helped and WakeUpSent states show before the card redraws.
	/// </summary>
	private const int SECONDS_TO_UPDATE_CARD = 5;
}
