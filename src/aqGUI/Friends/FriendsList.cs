/*
 * Shows a scrollable list of friend slots: game friends mixed with invitable friends who do not
 * use the app and "invite any" entries. Refresh chains asynchronous requests: the user profile for
 * invite bonuses, game friends, and non-app friends from the preferred logged-in provider; for
 * Facebook it uses the invitable list and adds VK non-app friends. Fill then builds the slot data,
 * sizes the scroll and clones slotProto for each entry. PendRefresh and isActive share
 * _needRefresh and a short Invoke delay, so repeated requests while active collapse into one
 * refresh. Static isLoadingFriends and inviteFriends expose state to other code, and slot events
 * are forwarded through the list's own events.
 */
namespace aqGUI.Friends {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NorleTia;
    using ALNOMEX;
    using UnityEngine;
    using Object = UnityEngine.Object;

    public class FriendsList : MonoBehaviour {
        /// <summary>
        /// This cap counts all entries, invite entries included, and is applied after the list is
        /// built.
        /// </summary>
        private const int MAX_SHOW_FRIENDS = 100;

        /// <summary>
        /// Template slot; it is hidden in Awake and cloned once per entry in Fill.
        /// </summary>
        public FriendsListSlot slotProto;
        public Scroll scroll;

        private List<FriendsListSlot> slots = new List<FriendsListSlot>();
        private bool _isActive;
        /// <summary>
        /// Starts true, so the first activation triggers a refresh.
        /// </summary>
        private bool _needRefresh = true;

        private Vector2 _flyHelpToPos;

        /// <summary>
        /// Set in Fill to the invite list, which Fill removes entries from as it uses them; only
        /// the unused invite friends remain afterwards.
        /// </summary>
        public static IList<IGameFriend> inviteFriends = null;

        /// <summary>
        /// Bonuses from the latest profile response, matched to game friends by uid in Fill.
        /// </summary>
        private static IList<UserProfile.InviteBonus> _inviteBonuses;

        /// <summary>
        /// True while a refresh is loading; cleared when Fill completes, in the fallback with game
        /// friends, and in OnDestroy.
        /// </summary>
        public static bool isLoadingFriends { get; private set; }

        public event Action<int> HelpReceived;
        public event Action<string> InviteAnyOfProvider;
        public event Action OnFillFinish;

        private void Awake() {
            isLoadingFriends = false;
            slotProto.gameObject.SetActive(false);
        }

        public bool isActive {
            get {
                return _isActive;
            }
            set {
                this._isActive = value;
                gameObject.SetActive(value);
                scroll.Active = value;
                // Activation schedules DelayedRefresh, which refreshes only if a refresh is
                // pending.
                if (value) {
                    Invoke("DelayedRefresh", 0.01f);
                }
            }
        }

        public void SetFlyHelpToPos(Vector2 pos) {
            _flyHelpToPos = pos;
            foreach (FriendsListSlot slot in slots) {
                slot.SetFlyHelpToPos(pos);
            }
        }

        public void UpdateSlotStates() {
            foreach (FriendsListSlot slot in slots) {
                slot.SetupState();
            }
        }

        /// <summary>
        /// If list need fresh because of new friends, call this method.
        /// By default refresh done after small timeout. Call with forceNow = true and it will refreshed at the same frame.
        /// You can call PendRefresh multiple times, but refresh will done only once.
        /// </summary>
        /// <param name="forceNow"></param>
        public void PendRefresh(bool forceNow = false) {
            // forceNow refreshes in this frame even when the list is inactive, and it ignores the
            // pending flag.
            if (forceNow) {
                Refresh();
            } else {
                _needRefresh = true;

                // If not active now, we'll do this on switching
                if (isActive) {
                    Invoke("DelayedRefresh", 0.01f);
                }
            }
        }

        /// <summary>
        /// Invoked after the delay; several queued calls lead to one Refresh because Refresh clears
        /// the flag.
        /// </summary>
        private void DelayedRefresh() {
            if (isActive && _needRefresh) {
                Refresh();
            }
        }

        private void Refresh() {
            // Cleared before the asynchronous work, so a PendRefresh during loading schedules
            // another refresh.
            _needRefresh = false;
            Clear();
            // The provider is read once here and used by all of the callbacks below.
            SocialProvider loginedProvider = GameFriendsManager.PreferedLoginedProvider;
            isLoadingFriends = true;
            WindowsController.ShowLoading(true);
            

            UserProfile.Request((profile) => {
                _inviteBonuses = profile.inviteBonuses;

                GameFriendsManager.GetGameFriends(gfriends => {

                    // Unity's destroyed-object check: callbacks can arrive after the list has been
                    // destroyed.
                    if (this == null) {
                        return;
                    }

                    GameFriendsManager.GetSocialFriends(loginedProvider, FriendType.NotUseApp, (friends) => {
                        if (this == null) {
                            return;
                        }

                        // The default invite list is the preferred provider's friends who do not
                        // have the app.
                        IList<IGameFriend> inviteGameFriends = GameFriendsManager.WrapNotAppFriends(new List<ISocialFriend>(friends.Where(f => !f.hasApp)));

                        Action fillFriendsList = () => {
                            if (this == null) {
                                return;
                            }
                            Fill(new List<IGameFriend>(gfriends), inviteGameFriends);
                            isLoadingFriends = false;
                            WindowsController.ShowLoading(false);
                        };

                        // For Facebook the invite list is replaced by the graph's invitable
                        // friends, and if VK is also logged in its non-app friends are appended
                        // before filling.
                        var fbProvider = loginedProvider as FacebookProvider;
                        if (fbProvider != null) {
                            loginedProvider.graph.GetInvitableFriends((inviteList, invitedFriendsCount, friendsToInviteCount, timeToNewInvite) => {
                                                                          inviteGameFriends = GameFriendsManager.WrapNotAppFriends(new List<ISocialFriend>(inviteList.Where(f => !f.hasApp)));

                                                                          VkontakteProvider vkProvider = Core.SocialManager.GetProvider<VkontakteProvider>();
                                                                          if (vkProvider.IsLogined) {
                                                                              GameFriendsManager.GetSocialFriends(vkProvider, FriendType.NotUseApp, (vkfriends) => {
                                                                                  IList<IGameFriend> vkNotAppFriends = GameFriendsManager.WrapNotAppFriends(new List<ISocialFriend>(vkfriends.Where(f => !f.hasApp)));
                                                                                  for (int i = 0; i < vkNotAppFriends.Count; i++) {
                                                                                      inviteGameFriends.Add(vkNotAppFriends[i]);
                                                                                  }
                                                                                  fillFriendsList();
                                                                              }, () => {
                                                                                     // If the VK request fails, only game friends are
                                                                                     // shown, with no invite entries.
                                                                                     OnInitFailed(gfriends);
                                                                                 });
                                                                          } else {
                                                                              fillFriendsList();
                                                                          }
                                                                      },
                                                                      answer => {
                                                                          Log.Error("Get inviteable friends failed with message:\n" + answer);
                                                                          // Here we create empty inviteable friends list and continue flow
                                                                          // If we fallback to failed state, than players will never get even game friends list and unable to invite any players
                                                                          inviteGameFriends.Clear();
                                                                          
                                                                          OnInitFailed(gfriends);
                                                                      });
                        } else {
                            // For VK the same filter is applied again; other providers keep the
                            // default list.
                            if (loginedProvider is VkontakteProvider) {
                                inviteGameFriends = GameFriendsManager.WrapNotAppFriends(new List<ISocialFriend>(friends.Where(f => !f.hasApp)));
                            }
                            fillFriendsList();
                        }
                    }, () => {
                           // If the social friends request fails, only game friends are shown.
                           OnInitFailed(gfriends);
                       } );

                }, () => {
                    // Without game friends or a profile there is nothing to show, so the windows
                    // close and an error appears.
                    OnInitFailed();
                } );
            }, () => {
                OnInitFailed();
            });
        }

        /// <summary>
        /// A null gfriends means nothing can be shown; otherwise the game friends are shown with an
        /// empty invite list.
        /// </summary>
        private void OnInitFailed(IList<IGameFriend> gfriends = null) {
            if (this == null) {
                return;
            }

            if (gfriends == null) {
                WindowsController.Instance.CloseAllWindows(false);
                GUIErrorPopup.ShowLoadingError();
            } else {
                Fill(new List<IGameFriend>(gfriends), new List<IGameFriend>());
                isLoadingFriends = false;
                WindowsController.ShowLoading(false);
            }
        }

        private void Fill(List<IGameFriend> gfriends, IList<IGameFriend> inviteGameFriends) {
            // Ranks are taken from server order (1-based) before the optional sort, so a friend
            // delivered third keeps rank 3 even if the sort moves it to the top.
            Dictionary<IGameFriend, int> top = new Dictionary<IGameFriend, int>();

            for (int j = 0; j < gfriends.Count; j++) {
                top[gfriends[j]] = j + 1;
            }

            // The A/B test variant "b" sorts game friends by help.
            if (ABTester.GetValue("friends_sort") == "b") {
                gfriends.Sort(GameFriendsManager.FriendsCompareByHelp);
            }

            inviteFriends = inviteGameFriends;

            SocialProvider loginedProvider = GameFriendsManager.PreferedLoginedProvider;

            List<FriendsListSlot.FriendData> friendsList = new List<FriendsListSlot.FriendData>();

            for (int i = 0; i < gfriends.Count; i++) {
                // Before every fourth game friend (indices 0, 4, 8, …) one invite entry is added:
                // a random invite friend, removed from the list, or, once none remain and the
                // provider's graph invites through a modal, an invite-any entry. With 6 game
                // friends and enough invites the order is invite, f0–f3, invite, f4, f5.
                if (i % 4 == 0) {
                    if (inviteFriends.Count > 0) {
                        int randomInviteFrienIndex = UnityEngine.Random.Range(0, inviteFriends.Count);
                        IGameFriend randomInviteFrien = inviteFriends[randomInviteFrienIndex];
                        friendsList.Add(new FriendsListSlot.FriendData(randomInviteFrien, -1, null));
                        inviteFriends.RemoveAt(randomInviteFrienIndex);
                    } else if (loginedProvider.graph.isInviteToApplicationModal) {
                        IGameFriend inviteAnyFriend = GameFriendsManager.CreateInviteAnyFriend();
                        friendsList.Add(new FriendsListSlot.FriendData(inviteAnyFriend, -1, null));
                    }
                }

                UserProfile.InviteBonus inviteBonus = null;
                // Linear search for this friend's bonus; it stays null when no uid matches.
                foreach (UserProfile.InviteBonus b in _inviteBonuses) {
                    if (gfriends[i].id == b.uid) {
                        inviteBonus = b;
                        break;
                    }
                }

                friendsList.Add(new FriendsListSlot.FriendData(gfriends[i], top[gfriends[i]], inviteBonus ));
            }

            if (!(GameFriendsManager.PreferedLoginedProvider is StubSocialProvider)) {
                // Fill free slots or will not have more than 5 friends
                for (int i = gfriends.Count; i < 5; i++) {
                    if (inviteFriends.Count > 0) {
                        int randomInviteFrienIndex = UnityEngine.Random.Range(0, inviteFriends.Count);
                        IGameFriend randomInviteFrien = inviteFriends[randomInviteFrienIndex];
                        friendsList.Add(new FriendsListSlot.FriendData(randomInviteFrien, -1, null));
                        inviteFriends.RemoveAt(randomInviteFrienIndex);
                    } else {
                        IGameFriend inviteAnyFriend = GameFriendsManager.CreateInviteAnyFriend();
                        friendsList.Add(new FriendsListSlot.FriendData(inviteAnyFriend, -1, null));
                    }
                }
            }

            if (friendsList.Count > MAX_SHOW_FRIENDS) {
                // Keeps the first entries in build order and drops the rest.
                friendsList = friendsList.GetRange(0, MAX_SHOW_FRIENDS);
            }

            var slotHeight = slotProto.GetComponent<Renderer>().bounds.size.y;
            // 4 rows are visible on phones and 5 elsewhere; scroll sizes are in texels, so world
            // sizes are divided by texelSize.
            var showCount = Utilities.isDevicePhone() ? 4 : 5;
            scroll.width = slotProto.GetComponent<Renderer>().bounds.size.x / SceneControl.texelSize;
            scroll.height = showCount*slotHeight/SceneControl.texelSize;
            scroll.tapMarginHeight = scroll.height;

            for (int i = 0; i < friendsList.Count; i++) {
                var slot = Instantiate(slotProto.gameObject).GetComponent<FriendsListSlot>();
                slot.gameObject.SetActive(true);

                // Sort friends
                slot.friend = friendsList[friendsList.Count - i - 1];

                // Every slot except the bottom one shows a connector.
                slot.connectorOn = i > 0;
                slot.transform.position = slotProto.transform.position + new Vector3(0, (i-showCount+1)*slotHeight);
                slot.transform.parent = scroll.movedObject.transform;
                slot.HelpReceived += slot_HelpReceived;
                slot.InviteAnyOfProvider += slot_InviteAnyOfProvider;
                slot.SetFlyHelpToPos(_flyHelpToPos);
                slot.name = "slot" + i;
                slots.Add(slot);
            }

            // One page per slot, so pagesCount equals the number of entries.
            scroll.pageSize = slotHeight / SceneControl.texelSize;
            scroll.pagesCount = friendsList.Count;
            scroll.Commit();
            OnFillFinish.Fire();
            // Subscribers are removed after firing, so each one runs for one fill only.
            OnFillFinish = null;
        }

        void slot_InviteAnyOfProvider(string providerId) {
            InviteAnyOfProvider.Fire(providerId);
        }

        private void Clear() {
            // The scroll returns to the first page before the old slots are destroyed.
            if (scroll.pagesCount > 0) {
                scroll.setToPage(0);
            }

            foreach (FriendsListSlot slot in slots) {
                Destroy(slot.gameObject);
            }
            slots.Clear();
        }

        private void slot_HelpReceived(FriendsListSlot sender, int progress) {
            HelpReceived.Fire(progress);
        }

        private void OnDestroy() {
            // Releases the help-button lock and the loading flag when the list is destroyed.
            FriendsListSlot.ConfirmHelpBtnLock = false;
            isLoadingFriends = false;
        }
    }
}
