/*
 * Provides social providers for tests that need no network. TestProvider and Test2Provider differ
 * only in the provider id they pass to StubProvider. StubProvider derives the user id, token and
 * names from that id plus userIndex, so setting userIndex gives a distinct user under the same
 * provider. Login and Logout toggle a flag and raise the login-state event only on a real change.
 * The nested graph reports no friends and rejects invites.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SocialRelationTest
{
    public class TestProvider : StubProvider
    {
        public TestProvider()
            : base("test")
        {}
    }

    public class Test2Provider : StubProvider
    {
        public Test2Provider()
            : base ("test2")
        {}
    }

    public class StubProvider : SocialProvider
    {
        private String mProviderId;
        private SocialGraph mSocialGraph;
        private bool isLogined;

        /// <summary>
        /// Suffix appended to every derived id, token and name, empty by default. Example: with
        /// providerId "test" and userIndex "2", UserId is "test_UserId2".
        /// </summary>
        public String userIndex = String.Empty;

        protected StubProvider(String providerId)
        {
            mProviderId = providerId;
            // The graph and its user keep a reference back to this provider, so later changes to
            // userIndex show up in their values.
            mSocialGraph = new SocialGraph(this);
        }

        public override String UserId
        {
            get
            {
                return providerId + "_UserId" + userIndex;
            }
        }

        public override void UserToken(Action<string> callback)
        {
            // Invokes the callback synchronously with a string built like UserId, e.g.
            // "test2_UserToken" for Test2Provider with an empty userIndex.
            callback(providerId + "_UserToken" + userIndex);
        }

        public override String UserName
        {
            get
            {
                // Joins the graph user's two name parts with a space, e.g. "test_firstName
                // test_lastName" for TestProvider with an empty userIndex.
                return graph.user.firstName + " " + graph.user.lastName;
            }
        }

        public override String providerId
        {
            get
            {
                return mProviderId;
            }
        }

        public override ISocialGraph graph
        {
            get
            {
                return mSocialGraph;
            }
        }

        public override SocialCaps caps
        {
            get
            {
                return SocialCaps.None;
            }
        }

        /// <summary>
        /// The callback gets true in both branches; the state-changed event fires only on the
        /// switch from logged out to logged in, and after the callback.
        /// </summary>
        public override void Login(Action<bool> onLogin)
        {
            if(!isLogined)
            {
                isLogined = true;
                onLogin.Fire(true);
                IssueLoginStateChanged();
            }
            else
            {
                onLogin.Fire(true);    
            }

        }

        /// <summary>
        /// Logging out while already logged out does nothing, and no event is raised.
        /// </summary>
        public override void Logout()
        {
            if(isLogined)
            {
                isLogined = false;
                IssueLoginStateChanged();
            }
        }

        public override bool IsLogined
        {
            get
            {
                return isLogined;
            }
        }

        protected override bool IsAvailableInternal
        {
            get 
            {
                return true;
            }
        }

        protected override void SendFirstLoginAnalytics()
        {}

        /// <summary>
        /// Builds the name parts on each access from the owner's current providerId and userIndex.
        /// </summary>
        private class SocialUser : ISocialUser
        {
            private StubProvider owner;
            public SocialUser(StubProvider owner)
            {
                this.owner = owner;
            }
            public String id
            {
                get
                {
                    return owner.UserId;
                }
            }
            public String firstName
            {
                get
                {
                    return owner.providerId + "_firstName" + owner.userIndex;
                }
            }
            public String lastName
            {
                get
                {
                    return owner.providerId + "_lastName" + owner.userIndex;
                }
            }
            public String avatarUrl
            {
                get
                {
                    return String.Empty;
                }
            }
            public UserGender gender
            {
                get
                {
                    return UserGender.Undefined;
                }
            }
            public bool hasApp
            {
                get
                {
                    return true;
                }
            }
        }
        private class SocialGraph : ISocialGraph
        {
            private StubProvider owner;
            private SocialUser mUser;
            public SocialGraph(StubProvider owner)
            {
                this.owner = owner;
                mUser = new SocialUser(owner);
            }

            #region ISocialGraph implementation
            public ISocialUser user
            {
                get
                {
                    return mUser;
                }
            }

            public String providerId
            {
                get
                {
                    return owner.providerId;
                }
            }
            public bool isInviteToApplicationModal {get {return false;}}
            public bool multipleInvitationAvailable {get {return false;}}
            public void GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed)
            {
                onComplete.Fire(new string[0]);
            }

            public void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed)
            {
                onComplete.Fire(new ISocialFriend[0]);
            }

            public void InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed, string title = null, string[] ids = null)
            {
                onFailed.Fire("unsupported");
            }

            #endregion

            /// <summary>
            /// Invitable friends are an empty list, zero counts and a zero time span, passed by a
            /// direct call.
            /// </summary>
            public void GetInvitableFriends(Action<IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed)
            {
                onComplete(new List<ISocialFriend>(), 0, 0, TimeSpan.Zero);
            }
        }
    }
}
