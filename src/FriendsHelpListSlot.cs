/*
 * Drives one friend row in the help list: it shows the friend's name and avatar, picks at most one
 * action button from the friend's state, and turns a button press into a server call. Assigning
 * friend runs SetupState, so each server reply that brings back an updated friend redraws the row.
 * Each action first claims the slot through TrySetBusy. That shows a spinner over the pressed
 * button and rejects further presses until ResetBusy runs, either from the success callback or
 * from OnFailed. Awake must create the two spinner objects before Start positions them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendsHelpListSlot : MonoBehaviour
{
	public tk2dTextMesh txtUserName;
	
	public Renderer photo;
	public SpriteButton btnConfirm;
	public SpriteButton btnConfirmGift;
	public SpriteButton btnReply;
	public SpriteButton btnHolidayGive;
	public SpriteButton btnGetReward;

	public GameObject flyHelp;
	public tk2dTextMesh lblConfirmCount;

	/// <summary>
	/// Set from outside to block every action. TrySetBusy refuses while it is true, on top of the
	/// slot's own busy flag.
	/// </summary>
	[HideInInspector] public bool buttonLocked;
	public BuildingIcon buildingIcon;
	
	public event Action<FriendsHelpListSlot, int> Confirmed;
	public event Action<FriendsHelpListSlot, int> ConfirmedGift;
	public event Action<FriendsHelpListSlot> Replied;
	public event Action<FriendsHelpListSlot> HolidayGave;
	public event Action<FriendsHelpListSlot> RewardGet;
	
	IGameFriend _friend;
	FriendAvatarDownloader avatar;
	GameObject avatarWaitAnimation;
	GameObject buttonWaitAnimation;

	/// <summary>
	/// True from a successful TrySetBusy until ResetBusy, so each slot has at most one request in
	/// flight.
	/// </summary>
	bool _busy = false;
	
	/// <summary>
	/// Target of the fly-help animation in Confirm. It stays at zero until SetFlyHelpToPos is
	/// called.
	/// </summary>
	Vector2 flyHelpToPos;

	UserProfile.InviteBonus inviteBonus;
	
	void Awake()
	{
		if (flyHelp != null)
		{
			flyHelp.SetActive(false);
		}

		avatarWaitAnimation = MiniLoadingAnimation.GetMiniloadingObject();
		buttonWaitAnimation = MiniLoadingAnimation.GetMiniloadingObject();
	}

	void Start()
	{
		avatarWaitAnimation.SetLayerRecursively(gameObject.layer);
		avatarWaitAnimation.transform.parent = transform;
		// The avatar spinner sits at the centre of the photo's bounds and 0.1 nearer on z, so it
		// draws over the photo.
		Vector3 pos = photo.GetComponent<Renderer>().bounds.center;
		avatarWaitAnimation.transform.position = new Vector3(pos.x, pos.y, pos.z - 0.1f);
		avatarWaitAnimation.SetActive(false);
		
		buttonWaitAnimation.SetLayerRecursively(gameObject.layer);
		buttonWaitAnimation.transform.parent = transform;
		// The button spinner starts at the slot origin; ShowButtonWait later moves it onto
		// whichever button was pressed.
		buttonWaitAnimation.transform.position = new Vector3(transform.position.x, transform.position.y,
			transform.position.z - 0.1f);
		buttonWaitAnimation.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
		buttonWaitAnimation.SetActive(false);
	}

	public IGameFriend friend
	{
		get
		{
			return _friend;
		}
		
		set
		{
			_friend = value;
			SetupState();
		}
	}

	public void SetFlyHelpToPos(Vector2 pos)
	{
		this.flyHelpToPos = pos;
	}

	public void SetupState()
	{
		Utilities.setText(txtUserName, friend.firstName + " " + friend.lastName);

		if (!string.IsNullOrEmpty(friend.avatarUrl))
		{
			// A new downloader is made only when the URL changed, so redrawing the same friend
			// does not fetch the avatar again.
			if (avatar == null || friend.avatarUrl != avatar.url)
			{
				avatar = new FriendAvatarDownloader(this, photo, friend.avatarUrl, avatarWaitAnimation, friend.gender);
			}
		}
		else
		{
			photo.gameObject.SetActive(false);
		}

		bool state;

		// state records whether a button is already shown, and each later button is considered
		// only while it is false. This gives the order confirm help, confirm gift, reply, holiday
		// give. Example: with helpedYou 0, gifts enabled and gaveYou 2, only the gift button
		// shows, and reply and holiday give stay hidden even if they would apply.
		btnConfirm.gameObject.SetActive(state = friend.helpedYou > 0);
		tk2dTextMesh counter = btnConfirm.GetComponentInChildren<tk2dTextMesh>();
		if (counter != null)
		{
			counter.text = counter.text + "x" + friend.helpedYou;
		}

		if (!state)
		{
			btnConfirmGift.gameObject.SetActive(state = HolidayEvent.isGiftsEnabled && friend.gaveYou > 0);
		}
		else
		{
			btnConfirmGift.gameObject.SetActive(false);
			if (lblConfirmCount != null)
			{
				lblConfirmCount.text = friend.helpedYou.ToString();
			}
		}

		// Reply also shows the icon of the friend's building that asked for help.
		if (!state && friend.helpStatus == GameFriendHelpStatuses.Help)
		{
			btnReply.gameObject.SetActive(state = true);
			if (buildingIcon != null)
			{
				buildingIcon.gameObject.SetActive(true);
				buildingIcon.buildingName = friend.buildingId;
			}
		}
		else
		{
			btnReply.gameObject.SetActive(false);
			if (buildingIcon != null)
			{
				buildingIcon.gameObject.SetActive(false);
			}
		}

		if (!state)
		{
			btnHolidayGive.gameObject.SetActive(state = HolidayEvent.isGiftsEnabled && friend.wantHolidayGift);
		}
		else
		{
			btnHolidayGive.gameObject.SetActive(false);
		}
	}

	public void SetInvited(UserProfile.InviteBonus bonus)
	{
		// Switches the row to reward mode; the bonus stored here is what GetReward later claims.
		btnConfirm.gameObject.SetActive(false);
		btnReply.gameObject.SetActive(false);
		btnGetReward.gameObject.SetActive(true);
		inviteBonus = bonus;
	}

	void Confirm()
	{
		if (!TrySetBusy(btnConfirm))
		{
			return;
		}

		if (flyHelp != null)
		{
			tk2dTextMesh[] labels = flyHelp.GetComponentsInChildren<tk2dTextMesh>(true);
			if (labels != null && labels.Length > 0)
			{
				labels[0].text = "+" + friend.helpedYou;
			}
		}

		// The callback reads progress and the new friend data. When flyHelp exists, it raises
		// Confirmed and frees the slot only after the fly animation ends.
		GameFriendsManager.helpFix_Receive(friend.id, (callback) =>
		{
			int progress = callback.progress;
			IGameFriend gfriend = callback.gfriend;
			
			// Unity's destroyed-object check: if the slot was destroyed while the request was out,
			// the callback returns without touching it.
			if (!this)
			{
				return;
			}
			
			if (gfriend != null)
			{
				friend = gfriend;
			}
			
			HideButtonWait();

			if (flyHelp != null)
			{
				StartCoroutine(FriendsHelpListSlot.AnimateFlyHelp(flyHelp, btnConfirm.transform.position, flyHelpToPos, delegate()
				{
					Confirmed.Fire(this, progress);
					ResetBusy();
				}, 0f));
			}
			else
			{
				Confirmed.Fire(this, progress);
				ResetBusy();
			}
		}, OnFailed);
	}
	
	void ConfirmGift()
	{
		if (!TrySetBusy(btnConfirmGift))
		{
			return;
		}
		
		GameFriendsManager.holiday_Receive(friend.id, delegate(int progress, IGameFriend gfriend) {
			if (gfriend != null)
			{
				friend = gfriend;
			}
			
			ConfirmedGift(this, progress);
			ResetBusy();
		}, OnFailed);
	}

	/// <summary>
	/// Starts count fly animations staggered by 0.25 seconds: count minus one clones under the same
	/// parent, with the original object last. Example: count 3 starts two clones at 0 and 0.25
	/// seconds and the original at 0.5 seconds. onComplete is passed to each animation, so it runs
	/// count times; with count 0 nothing runs.
	/// </summary>
	public static void AnimateFlyHelpCount(GameObject flyHelp, Vector2 fromPos, Vector2 toPos, int count, Action onComplete)
	{
		for (int i = 0; i < count; i++)
		{
			if (i < count - 1)
			{
				GameObject f = GameObject.Instantiate(flyHelp);
				f.transform.parent = flyHelp.transform.parent;
				f.transform.localPosition = flyHelp.transform.localPosition;
				CoroutineHelper.StartCoroutineWrapper(AnimateFlyHelp(f, fromPos, toPos, onComplete, i * 0.25f));
			}
			else
			{
				CoroutineHelper.StartCoroutineWrapper(AnimateFlyHelp(flyHelp, fromPos, toPos, onComplete, i * 0.25f));
			}
		}
	}

	/// <summary>
	/// Waits timeShift seconds, then moves the object from fromPos to toPos over 0.6 seconds.
	/// Afterwards it restores the object's position, hides it and calls onComplete. t is elapsed
	/// time divided by 0.6 and clamped to 0..1, so it stays 0 during the delay. The scale s =
	/// 2·sqrt(1 − (1 − 2t)²) rises from 0 to 2 at t 0.5 and falls back to 0 at t 1.
	/// </summary>
	public static IEnumerator AnimateFlyHelp(GameObject flyHelp, Vector2 fromPos, Vector2 toPos, Action onComplete, float timeShift)
	{
		AudioManager.PlaySound(AudioManager.SoundID.GET_HELP);

		Vector3 savedPos = flyHelp.transform.position;

		flyHelp.SetActive(true);
		DateTime stamp = DateTime.UtcNow.AddSeconds(timeShift);
		float flyHelpZ = flyHelp.transform.position.z;
		float t;
		do
		{
			t = Mathf.Min(1f, Mathf.Max(0f, (float)(DateTime.UtcNow - stamp).TotalSeconds) / 0.6f);

			float s = Mathf.Sqrt(1f - (1f - t * 2f) * (1f - t * 2f)) * 2f;
			flyHelp.transform.localScale = new Vector3(s, s, flyHelp.transform.localScale.z);

			// Drawn 0.1 nearer on z than its starting depth so it stays in front of the row.
			flyHelp.transform.position = new Vector3(Mathf.Lerp(fromPos.x, toPos.x, t), Mathf.Lerp(fromPos.y, toPos.y, t), flyHelpZ - 0.1f);
			yield return new WaitForEndOfFrame();
		}
		while (t < 1f);

		// Restoring the position lets the same object be animated again from its original place.
		flyHelp.transform.position = savedPos;
		flyHelp.SetActive(false);

		onComplete.Fire();
	}
	
	void Reply()
	{
		if (!TrySetBusy(btnReply))
		{
			return;
		}

		AudioManager.PlaySound(AudioManager.SoundID.FRIEND_HELP);

		GameFriendsManager.helpFix_Help(friend.id, delegate(IGameFriend gfriend) {
			if (gfriend != null)
			{
				friend = gfriend;
			}
			
			Replied.Fire(this);

			ResetBusy();
		}, OnFailed);
	}

	void HolidayGive()
	{
		if (!TrySetBusy(btnHolidayGive))
		{
			return;
		}
		
		AudioManager.PlaySound(AudioManager.SoundID.FRIEND_HELP);

		GameFriendsManager.holiday_Give(friend.id, (ok, gfriend) =>
		{
			if (ok)
			{
				if (gfriend != null)
				{
					friend = gfriend;
				}
				
				HolidayGave.Fire(this);
			}

			ResetBusy();
		}, OnFailed);
	}

	/// <summary>
	/// Returns false with no side effects when a request is pending or buttonLocked is set.
	/// Otherwise it marks the slot busy and shows the spinner over the given button.
	/// </summary>
	bool TrySetBusy(SpriteButton button)
	{
		if (_busy || buttonLocked)
		{
			return false;
		}
		else
		{
			_busy = true;
			ShowButtonWait(button);
			return true;
		}
	}

	void ResetBusy()
	{
		HideButtonWait();
		_busy = false;
	}

	/// <summary>
	/// Shared failure path for every request: it frees the slot for another try and shows the
	/// loading error popup.
	/// </summary>
	void OnFailed()
	{
		ResetBusy();
		GUIErrorPopup.ShowLoadingError();
	}

	void ShowButtonWait(SpriteButton button)
	{
		Vector3 pos = button.transform.position;
		buttonWaitAnimation.transform.position = new Vector3(pos.x, pos.y, pos.z - 0.1f);
		buttonWaitAnimation.SetActive(true);
	}

	void HideButtonWait()
	{
		// The null check covers a callback arriving after the spinner object has been destroyed.
		if (buttonWaitAnimation != null)
		{
			buttonWaitAnimation.SetActive(false);
		}
	}

	void GetReward()
	{
		if (!TrySetBusy(btnGetReward))
		{
			return;
		}

		// The amount is read before the request, so the rubies granted match the bonus as it was
		// when the button was pressed.
		int rubies = this.inviteBonus.rubies;
		GameFriendsManager.acceptInviteBonus(this.inviteBonus.id, () =>
		{
			ResetBusy();

			DataCore.AddRubies(rubies);

			RewardGet.Fire(this);
			
		}, OnFailed);
	}
}
