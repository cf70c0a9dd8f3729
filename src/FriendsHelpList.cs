/*
 * Builds a scrolling list of friend slots: friends who helped or gave a gift, followed by rows for
 * invite bonuses. Fill clones a hidden prototype for each row, subscribes to its events and sizes
 * the scroll so that three rows are visible. Every slot event goes through slot_StateChanged,
 * which decides whether that row leaves the list. A removal slides the earlier rows up, fades the
 * slot out and destroys it. The isAnimating flag lets only one removal run at a time, and
 * BecomeEmpty fires when the last slot is gone.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using ALNOMEX;

public partial class FriendsHelpList : MonoBehaviour
{
    public FriendsHelpListSlot slotProto;
    public Scroll scroll;
    public int slotsCount;

    public event Action<int> HelpReceived;
    public event Action BecomeEmpty;

    List<FriendsHelpListSlot> slots = new List<FriendsHelpListSlot>();
    Vector2 flyHelpToPos;
    static IList<UserProfile.InviteBonus> inviteBonuses;

	CancelableBunch cbunch;
    bool isAnimating;

    const float SLOT_DISAPEAR_DURATION = 0.2f;

    void Awake()
    {
		cbunch = gameObject.AddComponent<ALNOMEX.CancelableBehaviour>().bunch;
		// The prototype stays hidden, so each clone must be activated explicitly.
		slotProto.gameObject.SetActive(false);
    }

    void Start()
    {
        Refresh();
    }

    public void SetFlyHelpToPos(Vector2 pos)
    {
        // The position is stored so that slots created later in Fill receive it too.
        flyHelpToPos = pos;
        foreach (FriendsHelpListSlot slot in slots)
            slot.SetFlyHelpToPos(pos);
    }

    public void LockButtons()
    {
        foreach (FriendsHelpListSlot slot in slots)
            slot.buttonLocked = true;
    }

    public void UnlockButtons()
    {
        foreach (FriendsHelpListSlot slot in slots)
            slot.buttonLocked = false;
    }

    public void Show()
    {
        Refresh();
        scroll.gameObject.SetActive(true);
    }

    public void Hide()
    {
        scroll.gameObject.SetActive(false);
    }

	void Fill(List<IGameFriend> gfriends)
    {
        // filter records
        var invitedFriends = new Dictionary<IGameFriend, UserProfile.InviteBonus>();
        // The bonus matching runs before the filter below, so an invited friend gets a bonus row
        // even if they never helped.
        foreach (var f in gfriends)
        {
            foreach (var i in inviteBonuses)
            {
                if (f.id == i.uid)
                {
                    invitedFriends.Add(f, i);
                    break;
                }
            }
        }

		// This removes, from the caller's list, friends who never helped and who either gave
		// nothing or cannot give because holiday gifts are off.
		gfriends.RemoveAll(f => f.helpedYou == 0 && (f.gaveYou <= 0 || !HolidayEvent.isGiftsEnabled));

        // Fill
		float slotHeight = slotProto.GetComponent<Renderer>().bounds.size.y;

        float slotWidth = slotProto.GetComponent<Renderer>().bounds.size.x;
        // Scroll sizes are in texel units: one slot wide and three slots tall.
        scroll.width = slotWidth / SceneControl.texelSize;
        scroll.height = slotHeight * 3f / SceneControl.texelSize;
        scroll.tapMarginHeight = scroll.height;

        int counter = 0;
        for (int i = 0; i < gfriends.Count; i++)
        {
            FriendsHelpListSlot slot = Instantiate(slotProto.gameObject).GetComponent<FriendsHelpListSlot>();
            slot.gameObject.SetActive(true);
            // fill slot in reverse order
            slot.friend = gfriends[gfriends.Count - i - 1];

            // Row i sits (i - 2) slot heights from the prototype: i = 0 at -2h, i = 2 on the
            // prototype and i = 3 at +h.
            slot.transform.position = slotProto.transform.position + new Vector3(0, (i - 3 + 1) * slotHeight);
            slot.transform.parent = scroll.movedObject.transform;

            slot.Confirmed += slot_Confirmed;
			slot.ConfirmedGift += slot_ConfirmedGift;
			slot.HolidayGave += slot_HolidayGave;
            slot.Replied += slot_Replied;
            slot.SetFlyHelpToPos(flyHelpToPos);

            slots.Add(slot);
            ++counter;
        }

        foreach (KeyValuePair<IGameFriend, UserProfile.InviteBonus> pair in invitedFriends)
        {
            FriendsHelpListSlot slot = Instantiate(slotProto.gameObject).GetComponent<FriendsHelpListSlot>();
            slot.gameObject.SetActive(true);
            // Invite rows continue the position counter after the friend rows.
            slot.transform.position = slotProto.transform.position + new Vector3(0, (counter - 3 + 1) * slotHeight);
            slot.transform.parent = scroll.movedObject.transform;
            slot.friend = pair.Key;
            slot.RewardGet += slot_RewardGet;
            slot.SetInvited(pair.Value);
            slots.Add(slot);
            ++counter;
        }

        scroll.pageSize = slotHeight / SceneControl.texelSize;
        // Each row is one scroll page.
        scroll.pagesCount = gfriends.Count + invitedFriends.Count;
        scroll.Commit();

        slotsCount = slots.Count;
    }

	void slot_StateChanged(FriendsHelpListSlot slot)
	{
		// A slot stays while its friend still has Help status, or while gifts are enabled and the
		// friend wants a gift or has given one.
		if (slot.friend.helpStatus != GameFriendHelpStatuses.Help)
		{
			if ((!HolidayEvent.isGiftsEnabled) || (!slot.friend.wantHolidayGift && slot.friend.gaveYou <= 0))
			{
				StartCoroutine(AnimateAndRemoveSlot(slot));
			}
		}
	}
	
    void slot_Confirmed(FriendsHelpListSlot slot, int progress)
    {
        if (HelpReceived != null)
            HelpReceived(progress);

		slot_StateChanged(slot);
    }

    void slot_ConfirmedGift(FriendsHelpListSlot slot, int progress)
    {
		slot_StateChanged(slot);
    }

	void slot_HolidayGave(FriendsHelpListSlot slot)
	{
		slot_StateChanged(slot);
	}

    void slot_RewardGet(FriendsHelpListSlot slot)
    {
        slot_StateChanged(slot);
    }

	void slot_Replied(FriendsHelpListSlot slot)
	{
        slot_StateChanged(slot);
	}

    IEnumerator AnimateAndRemoveSlot(FriendsHelpListSlot slot)
    {
        // Removals queue here until the running fade clears isAnimating.
        while (isAnimating)
            yield return new WaitForEndOfFrame();

        // Only the slots before the removed one in the list slide up by their own height; later
        // slots do not move.
        for (int i = 0; i < slots.Count; i++)
        {
            var s = slots[i];
			if (s != slot)
			{
				iTween.MoveAdd(s.gameObject, iTween.Hash(
					"y", s.GetComponent<Renderer>().bounds.size.y,
					"time", 0.4f,
				    "easetype", iTween.EaseType.easeOutCubic));
			}
			else
			{
				slots.RemoveAt(i);
				break;
			}
		}

		StartCoroutine(FadeoutSlot(SLOT_DISAPEAR_DURATION, slot));
    }

	IEnumerator FadeoutSlot(float duration, FriendsHelpListSlot slot)
	{
		isAnimating = true;

		SpriteFadeInOut.AlphaSetter setter = new SpriteFadeInOut.AlphaSetter(slot.gameObject);

		System.DateTime stamp = System.DateTime.UtcNow;
		float elapsed;
		do
		{
			// Wall-clock time is used, and elapsed is clamped to duration, so alpha falls
			// linearly: with 0.2 s it is 0.5 at 0.1 s and 0 at the end.
			elapsed = Mathf.Min(duration, (float)(System.DateTime.UtcNow - stamp).TotalSeconds);
			setter.SetAlpha(1f - elapsed / duration);
			yield return new WaitForEndOfFrame();
		}
		while (elapsed < duration);

		setter.SetAlpha(0f);
		slot.gameObject.SetActive(false);
		Destroy(slot.gameObject);

		// BecomeEmpty is raised only when the removed slot was the last one.
		if (slots.Count == 0)
		{
			if (BecomeEmpty != null)
				BecomeEmpty();
		}

		// The flag is held for one more duration, so the next removal starts at least that long
		// after this slot is destroyed.
		yield return new WaitForSeconds(duration);

		isAnimating = false;
	}

    void Clear()
    {
        // The scroll is reset to the first page before the slots are destroyed.
        if (scroll.pagesCount > 0)
            scroll.setToPage(0);
        foreach (FriendsHelpListSlot slot in slots)
            Destroy(slot.gameObject);
        slots.Clear();
    }
}
