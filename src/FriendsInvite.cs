/*
 * Shows a scrollable two-column list of a social provider's friends who can still be invited, and
 * sends invitations for the ones the user picks. Open asks the provider's graph for invitable
 * friends, and each search edit rebuilds the list through GetFilteredFriends and Fill. Fill
 * restarts UpdateCardsRoutine, which recycles slot objects through slotsPool as the scroll page
 * changes. Slots report checkbox changes back to res_CheckChanged, which keeps selectedToInvite in
 * step. After a successful invite, OnInvited records the returned ids, updates the counters and
 * either refills the list or closes the window when nobody is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ALNOMEX;

public class FriendsInvite : MonoBehaviour
{
    #region fields

    /// <summary>
    /// Fixed at 50, but no code in this class reads it; the visible rows are bounded by
    /// UpdateCardsRoutine instead.
    /// </summary>
    private const int MAX_SHOW_FRIENDS = 50;

    public SpriteButton btnInvite;
    public CheckBoxSpriteButton btnSelectAll;
    public SpriteButton btnSearchFriends;
    public SpriteButton btnFBLogin;
    public tk2dTextMesh txtSearchFriends;
    public tk2dTextMesh lblInvitedCount;
    public tk2dTextMesh lblTimeToNewInvite;
    /// <summary>
    /// Countdown until new invites are allowed; Update decrements it only while its label is
    /// visible in the hierarchy.
    /// </summary>
    private TimeSpan timeToNewInvite;

    public GameObject goNoFriendsToInvite;

    public Scroll scroll;
    public FriendsInviteSlot slotProto;

    public GameObject[] logos;

    private SocialProvider provider;
    private Action onClose;
    private InputHelper searchInput;

    /// <summary>
    /// Ids reported back as invited during this session; GetFilteredFriends removes them from every
    /// later list.
    /// </summary>
    HashSet<string> invitedIds = new HashSet<string>();
    List<ISocialFriend> allFriends = new List<ISocialFriend>();
    List<ISocialFriend> filteredFriends = new List<ISocialFriend>();
    /// <summary>
    /// The friends whose checkboxes are ticked, independent of which slots currently exist; newly
    /// placed slots read their checked state from it.
    /// </summary>
    List<ISocialFriend> selectedToInvite = new List<ISocialFriend>();
    /// <summary>
    /// Slots currently placed in the scroll; slotsPool holds deactivated ones for reuse, so slot
    /// objects are only instantiated when the pool is empty.
    /// </summary>
    List<FriendsInviteSlot> slots = new List<FriendsInviteSlot>();
    List<FriendsInviteSlot> slotsPool = new List<FriendsInviteSlot>();
    Dictionary<string, FriendsInviteSlot> pool = new Dictionary<string, FriendsInviteSlot>();
    /// <summary>
    /// The list currently laid out; UpdateCardsRoutine derives each slot's row and column from an
    /// item's index in it.
    /// </summary>
    List<ISocialFriend> datas = new List<ISocialFriend>();

    private int mInvitedFriendsCount = 0;
    private int mNotInvitedFriendsCount = 0;

    private bool mIsActive = false;

    #endregion

    #region properties
    public bool isActive
    {
        get { return mIsActive; }
        // Setting this toggles the GameObject and notifies ActivityChanged listeners with the new
        // value.
        private set
        {
            mIsActive = value;
            gameObject.SetActive(value);
            if (ActivityChanged != null)
                ActivityChanged(mIsActive);
        }
    }
    #endregion

    #region events
    public delegate void ActivityChangedHandler(bool isActive);
    public event ActivityChangedHandler ActivityChanged;
    #endregion


    #region unity methods

    void Awake()
    {
        gameObject.SetActive(isActive);
        btnSelectAll.state = true;
        btnSelectAll.StateSwitched += new CheckBoxSpriteButton.StateChangedHandler(btnSelectAll_StateSwitched);

        searchInput = new InputHelper(txtSearchFriends, btnSearchFriends.GetComponent<tk2dBaseSprite>(), true);
        searchInput.text = string.Empty;
        searchInput.TextChanged += new InputHelper.ChangedHandler(searchInput_TextChanged);

        btnFBLogin.gameObject.AddComponent<WebGLOpenUrl>().url = "https://www.facebook.com/ExampleGamePage";
    }

    void OnSearchInput()
    {
        searchInput.Start();
    }

    void Update()
    {
        searchInput.Update();

        if (lblTimeToNewInvite.gameObject.activeInHierarchy)
        {
            // Counts down by real frame time; once it passes one second below zero, the window
            // reopens with the same provider to fetch a fresh list.
            timeToNewInvite -= TimeSpan.FromSeconds(Time.deltaTime);
            if (timeToNewInvite <= TimeSpan.Zero)
            {
                Utilities.setText(lblTimeToNewInvite, Utilities.timeFromInt(0));
                if (timeToNewInvite < TimeSpan.FromSeconds(-1))
                {
                    // Nulling provider first lets Open get past its same-provider guard.
                    SocialProvider prov = provider;
                    provider = null;
                    Open(prov);
                }
            }
            Utilities.setText(lblTimeToNewInvite, Utilities.timeFromInt((int)timeToNewInvite.TotalSeconds));
        }
    }

    void searchInput_TextChanged()
    {
        FillBySearch();
    }

    void btnSelectAll_StateSwitched(CheckBoxSpriteButton sender)
    {
        if (btnSelectAll.state)
        {
            // Copies the filtered list, so later reassignments of filteredFriends do not change
            // the selection.
            selectedToInvite = new List<ISocialFriend>(filteredFriends);
        }
        else
        {
            selectedToInvite.Clear();
        }
        foreach (FriendsInviteSlot slot in slots)
        {
            slot.isChecked = btnSelectAll.state;
        }
    }

    List<ISocialFriend> GetFilteredFriends()
    {
        // Starts from a copy of allFriends, then keeps only friends whose first or last name
        // contains the lower-cased search text, and drops ids already in invitedIds.
        filteredFriends = allFriends.ToList();

        string pattern = searchInput.text.ToLower();
        if (!string.IsNullOrEmpty(pattern))
        {
            filteredFriends = new List<ISocialFriend>(
                    filteredFriends.Where(f =>
                        f.firstName.ToLower().IndexOf(pattern) >= 0 ||
                        f.lastName.ToLower().IndexOf(pattern) >= 0));
        }
        filteredFriends = filteredFriends.Where(f => !invitedIds.Contains(f.id)).ToList();
        // Sort uses an unstable algorithm, so shuffling first makes friends with equal first names
        // come out in random relative order; the negated comparison sorts first names in
        // descending order.
        filteredFriends.SwapShuffle();
        filteredFriends.Sort(new Comparison<ISocialFriend>(delegate(ISocialFriend a, ISocialFriend b)
        {
            return -a.firstName.ToLower().CompareTo(b.firstName.ToLower());
        }));
        return filteredFriends;
    }
    #endregion

    #region methods
    public void ShowLogo(string name)
    {
        foreach (var go in logos)
            go.SetActive(go.name == name);
    }

    /// <summary>
    /// Reopens with the current provider and close callback by clearing provider first, so Open's
    /// early return does not fire.
    /// </summary>
    public void Reopen()
    {
        SocialProvider prov = provider;
        provider = null;
        Open(prov, onClose);
    }

    public void Open(SocialProvider provider, Action onClose = null)
    {
        // Opening again with the provider that is already shown does nothing; Reopen and Update
        // null the field to force a reload.
        if (this.provider == provider)
            return;
        // Hides every result-dependent element before the asynchronous request, so leftovers from
        // a previous open are not shown.
        lblInvitedCount.gameObject.SetActive(false);
        lblTimeToNewInvite.transform.parent.gameObject.SetActive(false);
        timeToNewInvite = TimeSpan.Zero;
        goNoFriendsToInvite.SetActive(false);
        btnFBLogin.gameObject.SetActive(false);
        this.provider = provider;
        this.onClose = onClose;
        Clear();
        isActive = true;
        if (searchInput == null)
        {
            searchInput = new InputHelper(txtSearchFriends, btnSearchFriends.GetComponent<tk2dBaseSprite>(), true);
        }
        searchInput.text = string.Empty;
        // In modal invite mode the window stays active but no friend list is requested.
        if(provider.graph.isInviteToApplicationModal)
            return;
        btnInvite.transform.parent.gameObject.SetActive(provider.graph.multipleInvitationAvailable);
        WindowsController.ShowLoading(true);

        provider.graph.GetInvitableFriends(
        /*onSuccess:*/ delegate(IList<ISocialFriend> friends, int invitedFriendsCount, int friendsToInviteCount, TimeSpan _timeToNewInvite)
        {
            // Unity reports destroyed objects as null, so responses that arrive after the window
            // was destroyed are ignored.
            if (this == null)
                return;
            lblInvitedCount.gameObject.SetActive(true);
            UpdateInviteCounters(invitedFriendsCount, friendsToInviteCount);
            // With nobody left to invite, the list is hidden; if nobody has been invited either,
            // the empty message appears, otherwise the countdown to new invites is shown.
            if (friendsToInviteCount == 0)
            {
                WindowsController.ShowLoading(false);
                btnInvite.transform.parent.gameObject.SetActive(false);
                btnFBLogin.gameObject.SetActive(provider is FacebookProvider);
                scroll.transform.parent.gameObject.SetActive(false);
                if (invitedFriendsCount == 0)
                    goNoFriendsToInvite.SetActive(true);
                else
                {
                    lblTimeToNewInvite.transform.parent.gameObject.SetActive(true);
                    timeToNewInvite = _timeToNewInvite;
                    Utilities.setText(lblTimeToNewInvite, Utilities.timeFromInt((int)timeToNewInvite.TotalSeconds));
                }
                return;
            }
            allFriends = friends.ToList();
            filteredFriends = friends.ToList();
            FillBySearch();
            scroll.transform.parent.gameObject.SetActive(true);
            WindowsController.ShowLoading(false);
        },
        /*onFail:*/ delegate(string answer)
        {
            if (this == null)
                return;
            Log.Error("Get inviteable friends failed with message:\n" + answer);
            allFriends.Clear();
            filteredFriends.Clear();
            scroll.transform.parent.gameObject.SetActive(true);
            WindowsController.ShowLoading(false);
        });
    }

    private void UpdateInviteCounters(int invitedCount, int notInvitedCount)
    {
        mInvitedFriendsCount = invitedCount;
        mNotInvitedFriendsCount = notInvitedCount;
        // For example, 3 invited and 7 not invited shows "3/10".
        lblInvitedCount.text = invitedCount + "/" + (invitedCount + notInvitedCount);
    }

    void OnGetDataFailed()
    {
        ALNOMEX.Log.Warning("FriendInvite: get data for Open failed");
        Close();
        WindowsController.ShowLoading(false);
        GUIErrorPopup.ShowLoadingError();
    }

    /// <summary>
    /// Ignores close requests for a provider other than the open one, then resets state and runs
    /// the close callback once before dropping it.
    /// </summary>
    public void Close(SocialProvider provider)
    {
        if (provider != this.provider)
            return;
        if (searchInput != null)
            searchInput.Stop();
        allFriends.Clear();
        Clear();
        isActive = false;
        this.provider = null;
        if (onClose != null)
            onClose();
        onClose = null;
    }

    void Close()
    {
        Close(provider);
    }
    #endregion

    #region work with list

    void FillBySearch()
    {
        Fill(GetFilteredFriends());
    }

    List<ISocialFriend> GetSelectedFriends()
    {
        return selectedToInvite;
    }

    void Fill(List<ISocialFriend> friends)
    {
        // Stops the previous layout coroutine so only one UpdateCardsRoutine runs per list.
        StopAllCoroutines();
        Clear();
        datas = friends ?? new List<ISocialFriend>();
        // Each row is a third of the mask's height and each column half its width, giving a
        // visible grid of two columns by about three rows.
        scroll.height = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.y / SceneControl.texelSize / 3;
        slotDeltaX = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.x / 2;
        slotDeltaY = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.y / 3.01f;
        // Two friends per row, rounded up: 5 friends give 3 rows.
        rows = (friends.Count + 1) / 2;

        this.slotProto.gameObject.transform.parent = scroll.movedObject.transform;
        StartCoroutine(UpdateCardsRoutine());

        scroll.pageSize = slotDeltaY / SceneControl.texelSize;
        // For example, 10 rows give 8 pages; any list of 3 rows or fewer gives a single page.
        scroll.pagesCount = Mathf.Max(1, rows - 2);

        scroll.Commit();
        // Opens on the last page, whose rows hold the start of the list, because row offsets grow
        // from the first item upward.
        scroll.setToPage(scroll.pagesCount - 1);
        UpdateSelectAll();
        // The prototype stays hidden but is kept as the position origin for every placed slot.
        slotProto.gameObject.SetActive(false);
    }

    void Clear()
    {
        while (slots.Count > 0)
        {
            slots[0].gameObject.SetActive(false);
            slotsPool.Add(slots[0]);
            slots.RemoveAt(0);
        }
        // Emptying the selection means a refilled list starts with every slot unchecked.
        selectedToInvite.Clear();
    }

    float slotDeltaX, slotDeltaY;
    int rows;
    /// <summary>
    /// Loops forever at the end of each frame, but only does work when the scroll page changes:
    /// first it recycles slots whose row has left the window, then it places slots for rows that
    /// have entered it.
    /// </summary>
    private IEnumerator UpdateCardsRoutine()
    {
        UnityEngine.WaitForEndOfFrame eof = new WaitForEndOfFrame();
        int lastpage = -1;

        while (true)
        {
            yield return eof;

            int page = scroll.getCurrentPage();
            if (lastpage != page)
            {
                lastpage = page;

                for (int i = slots.Count - 1; i >= 0; i--)
                {
                    // Recomputes a slot's row from its friend's index, using the same formula as
                    // the placement loop below.
                    int row = (datas.IndexOf(slots[i].friend) + (datas.Count & 1)) / 2 - Mathf.Min(rows - 1, 2);
                    if (row < page - 3 || row > page + scroll.PagesOnWindow)
                    {
                        slots[i].gameObject.SetActive(false);
                        slotsPool.Add(slots[i]);
                        slots.RemoveAt(i);
                    }
                }

                int alignedIndex, y;
                for (int i = 0; i < datas.Count; i++)
                {
                    // With an odd count every index shifts by one, so the first friend sits alone
                    // in its row; with 5 friends, indexes 0 to 4 land on rows -2, -1, -1, 0, 0.
                    alignedIndex = i + (datas.Count & 1);
                    y = alignedIndex / 2 - Mathf.Min(rows - 1, 2);
                    // Only rows from three below the current page up to the pages visible in the
                    // window get slots.
                    if (y < page - 3 || y > page + scroll.PagesOnWindow)
                        continue;

                    ISocialFriend friend = datas[i];
                    if (!slots.Exists(s => s.friend == friend))
                    {
                        FriendsInviteSlot res;
                        if (slotsPool.Count > 0)
                        {
                            res = slotsPool[0];
                            slotsPool.RemoveAt(0);
                        }
                        else
                        {
                            // New instances get the check-change handler once; pooled slots keep
                            // the subscription they already have.
                            res = GameObject.Instantiate(slotProto.gameObject).GetComponent<FriendsInviteSlot>();
                            res.inviteWindow = this;
                            res.CheckChanged += new FriendsInviteSlot.CheckChangeHandler(res_CheckChanged);
                        }
                        res.gameObject.SetActive(true);
                        res.friend = friend;
                        res.isChecked = selectedToInvite.Contains(friend);
                        res.UpdateIsInvited();
                        res.gameObject.transform.parent = scroll.movedObject.transform;
                        // Odd aligned indexes use the prototype's x and even ones are offset by
                        // one column width; rows step by slotDeltaY.
                        res.gameObject.transform.position = slotProto.gameObject.transform.position + new Vector3((1 - (alignedIndex & 1)) * slotDeltaX, y * slotDeltaY);
                        slots.Add(res);
                    }
                }

            }
        }
    }

    void res_CheckChanged(FriendsInviteSlot sender)
    {
        if (sender.isChecked != selectedToInvite.Contains(sender.friend))
        {
            if (sender.isChecked)
                selectedToInvite.Add(sender.friend);
            else
                selectedToInvite.Remove(sender.friend);
        }

        // Debounces the select-all update, so the many check changes fired by Select All collapse
        // into one update a tenth of a second later.
        CancelInvoke("UpdateSelectAll");
        Invoke("UpdateSelectAll", 0.1f);
    }

    void UpdateSelectAll()
    {
        // Select All shows as on only when something is listed and every listed friend is
        // selected.
        bool value = filteredFriends.Count > 0 && filteredFriends.Count == selectedToInvite.Count;
        btnSelectAll.state = value;
    }

    void Free(FriendsInviteSlot slot)
    {
        pool.Add(slot.friend.id, slot);
        slot.gameObject.SetActive(false);
        slot.transform.parent = slotProto.transform.parent;
    }
    #endregion

    #region buttons
    void Invite()
    {
        // With Select All on, every filtered friend is invited, not just the ones that currently
        // have slots.
        List<ISocialFriend> list = btnSelectAll.state ? filteredFriends : GetSelectedFriends();
        if (list.Count == 0)
            return;
        List<string> ids = new List<string>(list.Select(f => f.id));

        provider.graph.InviteToApplication(Localize.Text("fb_invite_message"),
               delegate(IList<string> invited_ids)
               {
                   ALNOMEX.Log.Write("FriendsInvite", "FriendsInvite succeeded");
                   if (invited_ids.Count > 0)
                   {
                       Action callback = delegate()
                       {
                           OnInvited(invited_ids);
                       };
                       // The same callback is passed for success and failure, so OnInvited runs
                       // with the provider-reported ids either way.
                       GameFriendsManager.invite(provider.providerId, new List<string>(invited_ids).ToArray(), ids.ToArray(), callback, callback);
                   }
               },
               delegate(string msg)
               {
                   ALNOMEX.Log.Error("FriendsInvite failed: " + msg);
               },
               null,
               ids.ToArray());
    }

    void OnInvited(IList<string> invited_ids)
    {
        foreach (string id in invited_ids)
        {
            invitedIds.Add(id);
        }
        // Moves the reported count from not invited to invited; for example 3/10 with 2 new ids
        // becomes 5/10.
        UpdateInviteCounters(mInvitedFriendsCount + invited_ids.Count, mNotInvitedFriendsCount - invited_ids.Count);
        List<ISocialFriend> newFilteredFriends = GetFilteredFriends();
        if (newFilteredFriends.Count > 0)
            Fill(newFilteredFriends);
        else
            Close();
    }

    void OpenFBGroup()
    {
        if (GUIWndSettings.CheckInternet())
        {
            if (FacebookProvider.IsNativeApplicationInstalled)
            {
                // Uses the native app link when that app is installed and the web page otherwise,
                // and only after an internet check passes.
                Core.OpenURL("fb://page/000000000000000", 0.3f);
            }
            else
            {
                Core.OpenURL("facebook.com/ExampleGamePage", 0.3f);
            }
        }
    }
    #endregion

}
