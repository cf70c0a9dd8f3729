/*
 * Runs the Facebook SDK's editor implementation but replaces login, logout, feed sharing and app
 * requests. Login goes through FBWebLogin's browser flow and ends in the base OnLoginComplete;
 * sharing and requests are posted straight to the Graph API, logged, and wrapped by Answer so
 * CallbackManager finds the caller's delegate by its callback ID.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook.Unity.Editor;

internal class OSXFacebook : EditorFacebook
{
	public OSXFacebook(IEditorWrapper wrapper, CallbackManager callbackManager) : base(wrapper, callbackManager)
	{ }


	public OSXFacebook()
		: base(new EditorWrapper(OSXFacebook._OSXGameObject), new CallbackManager())
	{}

	private static IFacebookCallbackHandler _OSXGameObject
	{
		get
		{
			return ComponentFactory.GetComponent<OSXFacebookGameObject>();
		}
	}

	public override void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
	{


		// The delegate is registered with CallbackManager; its ID travels through FBWebLogin and
		// returns in the result dictionary.
		FBWebLogin.Login(OnLoginComplete, CallbackManager.AddFacebookDelegate(callback), permissions);

	}


	public override void LogOut()
	{
		base.LogOut();
		// Base logout first, then the browser login's saved flag and token are cleared.
		FBWebLogin.LogOut();
	}


	/// <summary>
	/// Both delegates only log the raw Graph reply before it is passed on.
	/// </summary>
	static FacebookDelegate<IGraphResult> feedShareResult = x => { UnityEngine.Debug.Log("FBWEB: feed=" + x.RawResult); };
	static FacebookDelegate<IGraphResult> appRequestResult = x => { UnityEngine.Debug.Log("FBWEB: appRequest=" + x.RawResult); };

	public override void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture,
			string mediaSource, FacebookDelegate<IShareResult> callback)
	{
		// The shared link is the link given; the post's result goes to the log delegate, then to
		// the caller's callback.
		var parameters = new Dictionary<string, string>{
				{ "link",  link != null ? link.ToString() : string.Empty },
				{ "message", linkDescription }
			};

		string callbackId = CallbackManager.AddFacebookDelegate(callback);
		FB.API("me/feed", HttpMethod.POST, x => { feedShareResult(x); OnShareLinkComplete(Answer(x, callbackId)); }, parameters);
	}


	public override void AppRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to,
			IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title,
			FacebookDelegate<IAppRequestResult> callback)
	{
		// The title, data, filters and other request options are not sent.
		var parameters = new Dictionary<string, string>{{"message", message}};
		// A request to no one sends no recipients.
		if (to != null) parameters["to"] = string.Join(",", to);
		string callbackId = CallbackManager.AddFacebookDelegate(callback);
		FB.API("me/apprequests", HttpMethod.POST, x => { appRequestResult(x); OnAppRequestsComplete(Answer(x, callbackId)); }, parameters);
	}

	// A Graph answer as the answer to the caller's call, for CallbackManager to hand to its delegate.
	static ResultContainer Answer(IGraphResult result, string callbackId)
	{
		// Copies the Graph reply and sets the callback ID key to the caller's ID, replacing any
		// existing value.
		var answer = new Dictionary<string, object>(result.ResultDictionary);
		answer[Constants.CallbackIdKey] = callbackId;
		return new ResultContainer(answer);
	}
}
