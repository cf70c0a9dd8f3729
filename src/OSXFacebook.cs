using System;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook.Unity.Editor;

/// <summary>
/// Desktop Facebook implementation that sends login through the browser flow instead of the native
/// one.
/// </summary>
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


		// Only the publish-permissions login is overridden here; the callback id links the browser
		// result back to the caller's delegate.
		FBWebLogin.Login(OnLoginComplete, CallbackManager.AddFacebookDelegate(callback), permissions);

	}


	public override void LogOut()
	{
		base.LogOut();
		FBWebLogin.LogOut();
	}


	static FacebookDelegate<IGraphResult> feedShareResult = x => { UnityEngine.Debug.Log("FBWEB: feed=" + x.RawResult); };
	static FacebookDelegate<IGraphResult> appRequestResult = x => { UnityEngine.Debug.Log("FBWEB: appRequest=" + x.RawResult); };

	public override void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture,
			string mediaSource, FacebookDelegate<IShareResult> callback)
	{
		// The shared link is the picture URL; the passed callback is not called, only the log
		// delegate.
		var parameters = new Dictionary<string, string>{
				{ "link",  picture.ToString() },
				{ "message", linkDescription }
			};

		FB.API("me/feed", HttpMethod.POST, feedShareResult, parameters);
	}


	public override void AppRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to,
			IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title,
			FacebookDelegate<IAppRequestResult> callback)
	{
		var parameters = new Dictionary<string, string>{{"message", message}};
		FB.API("me/apprequests", HttpMethod.POST, appRequestResult, parameters);
	}
}
