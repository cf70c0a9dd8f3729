/*
 * Wraps a Java-side social SDK behind one persistent Unity object on Android. Init runs only on
 * Android. It creates the VkontakteGO object with this component, keeps it across scene loads,
 * obtains the Java class and calls its initialize method with the app id. Instance methods forward
 * login, logout, posting and user-info requests to static Java methods. Results come back through
 * private methods that log and raise the matching static callback, which callers assign
 * beforehand.
 */
using System;

using UnityEngine;

namespace SocialObsolete
{
    /// <summary>
    /// Android native bridge for VKontakte SDK.
    /// </summary>
    public class Vkontakte : MonoBehaviour
    {
        /// <summary>
        /// Gets the Vkontakte singleton instance.
        /// </summary>
        public static Vkontakte Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Invoked when the user token is recieved or restored.
        /// The parameter is the user ID from vk.com.
        /// </summary>
        public static Action<string> LoginSucceeded
        {
            get;
            set;
        }
        
        /// <summary>
        /// Invoked when we recieve an auth error.
        /// </summary>
        public static Action LoginFailed
        {
            get;
            set;
        }

        /// <summary>
        /// Fires after the SDK restores the session by token.
        /// </summary>
        public static Action<string> UserRestored
        {
            get;
            set;
        }
        
        /// <summary>
        /// Fires when the SDK posts the status.
        /// </summary>
        public static Action PostSucceeded
        {
            get;
            set;
        }
        
        /// <summary>
        /// Fires when the SDK posts the status has failed.
        /// </summary>
        public static Action PostFailed
        {
            get;
            set;
        }
        
        /// <summary>
        /// Fires when the user information has been received from the user.
        /// </summary>
        public static Action<string> UserInfoSucceeded
        {
            get;
            set;
        }

        /// <summary>
        /// Fires when the user information could not be fetched.
        /// </summary>
        public static Action<string> UserInfoFailed
        {
            get;
            set;
        }
        
        /// <summary>
        /// Returns <c>true</c> if this API is available on the current platform.
        /// </summary>
        public static bool IsAvailableOnCurrentPlatform
        {
            get
            {
                // On every other platform Init returns at once, leaving Instance null.
                return Application.platform == RuntimePlatform.Android;
            }
        }

        private static void trace(string format, params object[] p)
        {
            ALNOMEX.Log.InlineFormat("Vkontakte", format, p);
        }

        private static void trace(string format)
        {
            ALNOMEX.Log.Inline("Vkontakte", format);
        }

        /// <summary>
        /// Initializes the Vkontakte SDK.
        /// </summary>
        /// <param name="appId">The application id from the vk.com application page</param>
        public static void Init(string appId)
        {

            if (!IsAvailableOnCurrentPlatform)
            {
                return;
            }
            
            trace("Begin Initialization.");
            
            // If an object named VkontakteGO already exists while Instance is null, nothing is
            // added and Instance stays null; a second Init after a successful one does nothing.
            if (Instance == null)
            {
                GameObject vkontakteGO = GameObject.Find("VkontakteGO");

                if (vkontakteGO == null)
                {
                    trace("Create VkontakteGO");
                    
                    // Create the VkontakteGO singleton object.
                    vkontakteGO = new GameObject("VkontakteGO");
                    Instance = vkontakteGO.AddComponent<Vkontakte>();
                    // Kept across scene loads so this component, and the static Instance pointing
                    // at it, stay valid after a scene change.
                    DontDestroyOnLoad(vkontakteGO);
                    trace("Call native initialization.");
                    // The Java class handle lives only on the instance created here, so the
                    // request methods below need Init to have run on Android first.
                    Instance.vkontakteJavaClass = new AndroidJavaClass("com.ixvevik.aquapolisgame.Vkontakte");
                    Instance.vkontakteJavaClass.CallStatic("initialize", appId);
                }
            }
            
            trace("Done Initialization.");
        }

        /// <summary>
        /// Requests the user info.
        /// </summary>
        /// <remarks>
        /// UserInfoSucceed or UserInfoFailed will be called as a result.
        /// </remarks>
        public void RequestUserInfo()
        {
            trace("RequestUserInfo");
            vkontakteJavaClass.CallStatic("requestUserInfo");
        }

        /// <summary>
        /// Post the specified message to the user wall.
        /// </summary>
        /// <param name='message'>
        /// Message. The text for post.
        /// </param>
        /// <param name='attachments'>
        /// Attachments. See https://vk.com/dev/objects/attachments_w for more details.
        /// </param>
        public void Post(string message, string attachments)
        {
            trace("Post('{0}', '{1}')", message, attachments);
            // The message and attachments strings go to Java unchanged; this method returns
            // nothing, so the outcome reaches callers only through the static callbacks.
            vkontakteJavaClass.CallStatic("post", message, attachments);
        }

		/// <summary>
		/// Login the user.
		/// </summary>
		public void Login()
		{
			vkontakteJavaClass.CallStatic("authorize");
		}

        /// <summary>
        /// Logout the user.
        /// </summary>
        public void Logout()
        {
            trace("Logout");
            vkontakteJavaClass.CallStatic("logout");
        }
        
        /// <summary>
        /// Determines whether the user is logged in.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is logged in; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLoggedIn()
        {
            trace("IsLoggedIn");
            // Unlike the other requests, this one is synchronous: the Java method's boolean is
            // returned directly.
            return vkontakteJavaClass.CallStatic<System.Boolean>("isAuthorized");
        }

        /// <summary>
        /// None of these private methods is called from C# here; Unity can invoke a MonoBehaviour
        /// method by name through a message, so renaming them would cut off any caller that uses
        /// the name.
        /// </summary>
        private void NewTokenRecieved(string userId)
        {
            trace("NewTokenRecieved('{0}')", userId);
            
            // Each handler checks for null first because the callbacks are optional static
            // delegates that may never be assigned.
            if (LoginSucceeded != null)
            {
                LoginSucceeded(userId);
            }
        }
        
        private void AccessDenied()
        {
            trace("AccessDenied()");
            
            if (LoginFailed != null)
            {
                LoginFailed();
            }
        }
        
        /// <summary>
        /// A restored session raises UserRestored, not LoginSucceeded, so a listener that needs
        /// both cases must subscribe to both.
        /// </summary>
        private void TokenRestored(string userId)
        {
            trace("TokenRestored('{0}')", userId);
            
            if (UserRestored != null)
            {
                UserRestored(userId);
            }
        }

        
        private void PostCompleted()
        {
            trace("PostCompleted()");
            
            if (PostSucceeded != null)
            {
                PostSucceeded();
            }
        }
        
        private void PostError()
        {
            trace("PostError()");
            
            if (PostFailed != null)
            {
                PostFailed();
            }
        }
        
        private void UserInfoCompleted(string userInfo)
        {
            trace("UserInfoCompleted('{0}')", userInfo);

            if (UserInfoSucceeded != null)
            {
                UserInfoSucceeded(userInfo);
            }
        }
        
        /// <summary>
        /// The error text received here is passed through unchanged to UserInfoFailed.
        /// </summary>
        private void UserInfoError(string error)
        {
            trace("UserInfoError('{0}')", error);
            
            if (UserInfoFailed != null)
            {
                UserInfoFailed(error);
            }
        }

        /// <summary>
        /// Assigned only inside Init on the newly created instance; any other instance keeps it
        /// null.
        /// </summary>
        private AndroidJavaClass vkontakteJavaClass;
   }
}
