/*
 * Builds a scrolling list of friend slots in which in-game friends are interleaved with invitation
 * slots for social-network friends who do not use the app. Refresh chains nested callbacks: first
 * the user profile, then game friends, then social friends. For Facebook it also fetches invitable
 * friends and, if VK is logged in, VK friends; each success path ends in Fill and failures go to
 * OnInitFailed. Refreshes are deferred through Invoke of DelayedRefresh and gated by the active
 * flag, the pending flag and the static loading flag. Fill clones slotProto under the scroll and
 * forwards each slot's events through this component's events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class FriendsList : MonoBehaviour
{
    /// <summary>
    /// The cap is applied after interleaving and padding, so invitation slots count toward it.
    /// </summary>
    const int MAX_SHOW_FRIENDS = 100;

    public FriendsListSlot slotProto;
    public Scroll scroll;

    /// <summary>
    /// Slot clones created by Fill; Clear destroys them and empties the list before each reload.
    /// </summary>
    List<FriendsListSlot> slots = new List<FriendsListSlot>();

    /// <summary>
    /// Идёт ли сейчас загрузка друзей.
    /// </summary>
    public static bool isLoadingFriends { get; private set; }

    bool _isActive;
    /// <summary>
    /// Starts true so the first activation triggers a load.
    /// </summary>
    bool _needRefresh = true;

    /// <summary>
    /// Kept so that slots created later in Fill receive the same target as the existing ones.
    /// </summary>
    Vector2 flyHelpToPos;

    public event System.Action<int> HelpReceived;
    public event System.Action<string> InviteAnyOfProvider;

    [HideInInspector]
    public event System.Action OnFillFinish;

    /// <summary>
    /// Static and set from the profile in Refresh; profile success is the only way to reach Fill,
    /// so Fill's bonus lookup sees it set.
    /// </summary>
    static IList<UserProfile.InviteBonus> inviteBonuses;

    void Awake()
    {
        // The flag is static and shared, so it is reset when the component wakes.
        isLoadingFriends = false;
        // The prototype stays hidden and serves only as the template for Instantiate and for slot
        // size and position.
        slotProto.gameObject.SetActive(false);
    }

    public bool isActive
    {
        get
        {
            return _isActive;
        }

        set
        {
            _isActive = value;

            gameObject.SetActive(value);
            // Toggling the scroll together with the object keeps it from handling input while the
            // list is hidden.
            scroll.Active = value;

            // DelayedRefresh checks _needRefresh, so reactivating with nothing pending does not
            // reload.
            if (value)
                Invoke("DelayedRefresh", 0.01f);
        }
    }

    public void SetFlyHelpToPos(Vector2 pos)
    {
        flyHelpToPos = pos;
        foreach (FriendsListSlot slot in slots)
            slot.SetFlyHelpToPos(pos);
    }

    public void UpdateSlotStates()
    {
        foreach (FriendsListSlot slot in slots)
            slot.SetupState();
    }

    /// <summary>
    /// Static; Fill assigns the invite list here and removes each friend it places, so afterwards
    /// it holds only the invitable friends that were not shown.
    /// </summary>
    public static IList<IGameFriend> invite_friends = null;

    public void PendRefresh(bool forceNow = false)
    {
        // Forcing skips the active and loading checks in DelayedRefresh.
        if (forceNow)
            Refresh();
        else
        {
            _needRefresh = true;
            if (isActive)
                Invoke("DelayedRefresh", 0.01f);
        }
    }

    void DelayedRefresh()
    {
        if (isActive && _needRefresh && !isLoadingFriends)
            Refresh();
    }

    void Refresh()
    {
        // Cleared before loading starts, so a PendRefresh that arrives during the load sets it
        // again, and the end of Fill schedules another pass.
        _needRefresh = false;
        Clear();

        var provider = GameFriendsManager.PreferedLoginedProvider;

        isLoadingFriends = true;
        WindowsController.ShowLoading(true);

        UserProfile.Request(profile =>
        {
            inviteBonuses = profile.inviteBonuses;

            // получаем список друзей в игре - он будет первым в списке
            GameFriendsManager.GetGameFriends(gfriends =>
            {
                // Unity's overloaded bool test: the component may have been destroyed while the
                // request was in flight.
                if (!this)
                    return;

                // получаем список друзей в соц. сети - потом отберём тех, кто не в игре и подставим в начало списка приглашения
                GameFriendsManager.GetSocialFriends(provider, FriendType.NotUseApp, friends =>
                {
                    if (!this)
                        return;

                    // Default invite list made from social friends without the app; providers
                    // other than Facebook use it as is.
                    IList<IGameFriend> invite_gfriends = GameFriendsManager.WrapNotAppFriends(friends.Where(f => !f.hasApp).ToList());

                    System.Action FillFriendsList = () =>
                    {
                        Fill(gfriends.ToList(), invite_gfriends);
                        isLoadingFriends = false;
                        WindowsController.ShowLoading(false);
                    };

                    // For Facebook the invitable-friends list replaces the default, and VK non-app
                    // friends are appended when VK is also logged in.
                    if (provider is FacebookProvider)
                    {
                        // Получить допустимый для приглашения список друзей (возможно это и первые друзья из friends ^_^)
                        provider.graph.GetInvitableFriends((inviteList, invitedFriendsCount, friendsToInviteCount, timeToNewInvite) =>
                        {
                            if (this == null) return;

                            invite_gfriends = GameFriendsManager.WrapNotAppFriends(inviteList.Where(f => !f.hasApp).ToList());

                            var vk = Core.SocialManager.GetProvider<VkontakteProvider>();
                            if (vk.IsLogined)
                            {
                                GameFriendsManager.GetSocialFriends(vk, FriendType.NotUseApp,
                                    VKfriends =>
                                    {
                                        if (this == null) return;
                                        var vkInviteFriends = GameFriendsManager.WrapNotAppFriends(VKfriends.Where(f => !f.hasApp).ToList());
                                        for (int i = 0; i < vkInviteFriends.Count; i++)
                                        {
                                            invite_gfriends.Add(vkInviteFriends[i]);
                                        }
                                        // Fill runs only after the VK list is merged in; if the VK
                                        // request fails, the list is filled without invitations.
                                        FillFriendsList();
                                    },
                                    () => { OnInitFailed(gfriends); }
                                );
                            }
                            else
                            {
                                FillFriendsList();
                            }
                        },
                        answer =>
                        {
                            if (this == null) return;
                            ALNOMEX.Log.Error("Get inviteable friends failed with message:\n" + answer);

                            // inviteable friends request failed? Then we dont need any invites at all
                            invite_gfriends.Clear();

                            // Game friends are still shown, with an empty invite list.
                            OnInitFailed(gfriends);
                        });
                    }
                    else if (provider is VkontakteProvider)
                    {
                        invite_gfriends = GameFriendsManager.WrapNotAppFriends(friends.Where(f => !f.hasApp).ToList());
                        FillFriendsList();
                    }
                    else
                    {
                        FillFriendsList();
                    }
                }, () => { OnInitFailed(gfriends); });
            }, () => { OnInitFailed(); });
        }, () => { OnInitFailed(); });
    }

    /// <summary>
    /// A null gfriends means the profile or game-friend request failed, so windows close and an
    /// error popup appears. Otherwise the game friends are filled without invitations and loading
    /// ends.
    /// </summary>
    void OnInitFailed(IList<IGameFriend> gfriends = null)
    {
        if (!this)
            return;

        ALNOMEX.Log.Warning("FriendsList: get data for Open failed");

        if (gfriends == null)
        {
            WindowsController.Instance.CloseAllWindows(false);
            GUIErrorPopup.ShowLoadingError();
        }
        else
        {
            Fill(gfriends.ToList(), new List<IGameFriend>());
            isLoadingFriends = false;
            WindowsController.ShowLoading(false);
        }
    }

    void Fill(List<IGameFriend> gfriends, IList<IGameFriend> invite_gfriends)
    {
        // список друзей, упорядоченный по популярности
        Dictionary<IGameFriend, int> popularity = new Dictionary<IGameFriend, int>();
        // Ranks are 1-based and come from the order received, before the optional sort, so a slot
        // keeps its original rank: for [A,B,C], A=1, B=2, C=3 even if the sort moves C first.
        for (int i = 0; i < gfriends.Count; i++)
            popularity[gfriends[i]] = i + 1;

        // отсортируем друзей, чтобы первыми шли те, кто может дать хелп
        if (ABTester.GetValue("friends_sort") == "b")
            gfriends.Sort(GameFriendsManager.FriendsCompareByHelp);

        invite_friends = invite_gfriends;
        var provider = GameFriendsManager.PreferedLoginedProvider;

        var friendsData = new List<FriendsListSlot.FriendData>();
        for (int i = 0; i < gfriends.Count; i++)
        {
            // приглашения
            if (i % 4 == 0) // Каждые 4 текущих друзей - одно приглашение
            {
                // Runs before friends 0, 4, 8 and so on. With 6 friends the order is invite,
                // F0–F3, invite, F4, F5. The -1 marks the entry as having no rank.
                if (invite_friends.Count > 0) // Показать случайного друга_пользователя не в игре
                {
                    // Range with int arguments excludes the upper bound, so the index is always
                    // valid. Removing the pick prevents duplicates.
                    int inviteIndex = UnityEngine.Random.Range(0, invite_friends.Count);
                    friendsData.Add(new FriendsListSlot.FriendData(invite_friends[inviteIndex], -1));
                    invite_friends.RemoveAt(inviteIndex);
                }
                else if (provider.graph.isInviteToApplicationModal == true)
                {
                    // Used when no specific invitees remain but the provider supports a modal
                    // invite dialog.
                    IGameFriend friend = GameFriendsManager.CreateInviteAnyFriend();
                    friendsData.Add(new FriendsListSlot.FriendData(friend, -1));
                }
            }

            // Linear search; the first bonus whose uid matches the friend's id is attached.
            UserProfile.InviteBonus inviteBonus = null;
            foreach (var bonus in inviteBonuses)
            {
                if (gfriends[i].id == bonus.uid)
                {
                    inviteBonus = bonus;
                    break;
                }
            }

            // здорово - обычный друг
            friendsData.Add(new FriendsListSlot.FriendData(gfriends[i], popularity[gfriends[i]], inviteBonus));
        }

        // пригласим оставшихся
        if (GameFriendsManager.PreferedLoginedProvider is StubSocialProvider == false)
        {
            // Adds 5 − gfriends.Count entries when there are fewer than five game friends. With 2
            // friends that is 3 padding entries, plus the interleaved invite before F0. Once the
            // specific invitees run out, generic "invite any" entries are used.
            for (int i = gfriends.Count; i < 5; i++)
            {
                if (invite_friends.Count > 0)
                {
                    int inviteIndex = UnityEngine.Random.Range(0, invite_friends.Count);
                    friendsData.Add(new FriendsListSlot.FriendData(invite_friends[inviteIndex], -1));
                    invite_friends.RemoveAt(inviteIndex);
                }
                else
                {
                    friendsData.Add(new FriendsListSlot.FriendData(GameFriendsManager.CreateInviteAnyFriend(), -1));
                }
            }
        }

        // ограничим общее число друзей
        if (friendsData.Count > MAX_SHOW_FRIENDS)
            friendsData = friendsData.GetRange(0, MAX_SHOW_FRIENDS);

        // World-space sizes from the renderer bounds; dividing by texelSize converts them to the
        // scroll's units.
        float slotHeight = slotProto.GetComponent<Renderer>().bounds.size.y;

        // The visible window is 4 slots tall on phones and 5 otherwise.
        int onPage = Utilities.isDevicePhone() ? 4 : 5;

        scroll.width = slotProto.GetComponent<Renderer>().bounds.size.x / SceneControl.texelSize;
        scroll.height = onPage * slotHeight / SceneControl.texelSize;
        scroll.tapMarginHeight = scroll.height;

        for (int i = 0; i < friendsData.Count; i++)
        {
            FriendsListSlot newSlot = Instantiate(slotProto.gameObject).GetComponent<FriendsListSlot>();
            newSlot.gameObject.SetActive(true);

            // Slots are built in reverse: i=0 takes the last entry and sits lowest. Slot i is
            // placed at (i − onPage + 1)·slotHeight from the prototype. With 7 entries and onPage
            // 5, the last entry is at −4h and the first at +2h.
            newSlot.friend = friendsData[friendsData.Count - i - 1];
            // Every slot except the lowest draws a connector.
            newSlot.connectorOn = (i > 0);
            newSlot.transform.position = slotProto.transform.position + new Vector3(0, (i - onPage + 1) * slotHeight);
            newSlot.transform.parent = scroll.movedObject.transform;
            newSlot.HelpReceived += slot_HelpReceived;
            newSlot.InviteAnyOfProvider += slot_InviteAnyOfProvider;
            newSlot.SetFlyHelpToPos(flyHelpToPos);
            slots.Add(newSlot);
        }

        scroll.pageSize = slotHeight / SceneControl.texelSize;
        // One page per slot, each one slot high.
        scroll.pagesCount = friendsData.Count;
        scroll.Commit();

        // Subscribers are dropped after firing, so each handler runs for a single fill only.
        OnFillFinish.Fire();
        OnFillFinish = null;

        // The short delay lets the caller clear isLoadingFriends after Fill returns, so
        // DelayedRefresh is not blocked by its own load.
        if (_needRefresh)
            Invoke("DelayedRefresh", 0.01f);
    }

    void slot_InviteAnyOfProvider(string providerId)
    {
        if (InviteAnyOfProvider != null)
            InviteAnyOfProvider(providerId);
    }

    void Clear()
    {
        // The scroll is reset to page 0 before the slots under it are destroyed.
        if (scroll.pagesCount > 0)
            scroll.setToPage(0);

        foreach (FriendsListSlot slot in slots)
            Destroy(slot.gameObject);
        slots.Clear();
    }

    void slot_HelpReceived(FriendsListSlot sender, int progress)
    {
        // Only the progress value is passed on; the sending slot is dropped.
        if (HelpReceived != null)
            HelpReceived(progress);
    }

    void OnDestroy()
    {
        // Both flags are static, so they are reset here to keep them from staying set after this
        // list is gone.
        FriendsListSlot.ConfirmHelpBtnLock = false;
        isLoadingFriends = false;
    }
}
