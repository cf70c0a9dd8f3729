// Stand-in for the Facebook SDK for Unity: the desktop (editor) implementation that the game's
// OSXFacebook subclasses, with its wrapper (public here). Sign-in succeeds for the one local user
// (SdkSupport.LocalUser) with the permissions asked for; shares and app requests succeed (a request to no one goes
// to the friends the user picks, LocalUser.Invitees). Answers
// arrive on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using SdkSupport;

namespace Facebook.Unity.Editor
{
    public interface IEditorWrapper { }

    public class EditorWrapper : IEditorWrapper
    {
        readonly IFacebookCallbackHandler callbackHandler;

        public EditorWrapper(IFacebookCallbackHandler callbackHandler)
        {
            this.callbackHandler = callbackHandler;
        }
    }

    public class EditorFacebook
    {
        readonly IEditorWrapper wrapper;

        public CallbackManager CallbackManager { get; }

        public EditorFacebook(IEditorWrapper wrapper, CallbackManager callbackManager)
        {
            this.wrapper = wrapper;
            CallbackManager = callbackManager;
        }

        public virtual void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var token = new AccessToken(LocalUser.Token("facebook"), LocalUser.UserId, DateTime.UtcNow.AddDays(60),
                (permissions ?? Enumerable.Empty<string>()).Prepend("public_profile").Distinct(), DateTime.UtcNow);
            var answer = token.ToDictionary();
            answer["granted_permissions"] = token.Permissions;
            answer["declined_permissions"] = new List<string>();
            string callbackId = CallbackManager.AddFacebookDelegate(callback);
            if (callbackId != null) answer[Constants.CallbackIdKey] = callbackId;
            var container = FB.Reply(answer);
            SdkCallbacks.Later(() => OnLoginComplete(container));
        }

        public virtual void LogOut()
        {
            FB.currentToken = null;
        }

        public virtual void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture,
            string mediaSource, FacebookDelegate<IShareResult> callback)
        {
            Answer(callback, FB.currentToken == null ? null : new Dictionary<string, object> { ["id"] = LocalUser.UserId + "_" + FB.NewId() });
        }

        public virtual void AppRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to,
            IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title,
            FacebookDelegate<IAppRequestResult> callback)
        {
            Answer(callback, FB.currentToken == null ? null : new Dictionary<string, object>
            {
                // A request to no one opens the friend selector, where the user picks the local user's invitees.
                ["request"] = FB.NewId(), ["to"] = (to != null && to.Any() ? to : LocalUser.Invitees).ToList(),
            });
        }

        // A sign-in answer: with a token the local user is signed in; then the caller's delegate gets it.
        public void OnLoginComplete(ResultContainer resultContainer)
        {
            var token = AccessToken.FromDictionary(resultContainer.ResultDictionary);
            if (token != null) FB.currentToken = token;
            CallbackManager.OnFacebookResponse(resultContainer);
        }

        // The platform's answer to a share or an app request: the caller's delegate gets it.
        public void OnShareLinkComplete(ResultContainer resultContainer) => CallbackManager.OnFacebookResponse(resultContainer);
        public void OnAppRequestsComplete(ResultContainer resultContainer) => CallbackManager.OnFacebookResponse(resultContainer);

        static void Answer<T>(FacebookDelegate<T> callback, Dictionary<string, object> answer) where T : IResult
        {
            var container = answer == null ? FB.Error("The user is not signed in.") : FB.Reply(answer);
            SdkCallbacks.Later(() => callback?.Invoke((T)(IResult)new Result(container)));
        }
    }
}
