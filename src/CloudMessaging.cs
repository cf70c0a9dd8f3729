using ALNOMEX;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class CloudMessaging : MonoBehaviour, ILogHelper
{
	// Use this for initialization
	void Start()
	{
	}

	private static string GetGCMRegId()
	{
		AndroidJavaClass aj_Class = new AndroidJavaClass("com.ixvevik.util.GCMUtils");

		return aj_Class.GetStatic<string>("regid");
	}

	private static string GetIOSToken()
	{
		return null;
	}

	private static string GetAmazonToken()
	{
		return null;
	}

	public static void ClientEcho(string message)
	{
		Log.Write("CloudMessaging", "Test: " + message);

		AndroidJavaClass aj_Class = new AndroidJavaClass("com.ixvevik.util.GCMUtils");
		aj_Class.CallStatic("echo", message);
	}



	[DebugMenu("Mechanics/CloudMessaging")]
	public static void TestMessageViaServer()
	{
		Log.Write("CloudMessaging", "TestMessageViaServer " + registrationId);

		var os = "editor";

#if UNITY_ANDROID
		os = "android";
#elif UNITY_IOS
		os = "android";
#endif


		BackEndRequest.Call("test.notify", new { registration_id = registrationId, device = os });
	}


	static string mRegistrationId;
	public static string registrationId
	{
		get
		{
			return mRegistrationId ??
#if UNITY_EDITOR
				   null;
#else
				(GameInfo.isAmazonBuild ? GetAmazonToken() : GetGCMRegId()) ??
				GetIOSToken();
#endif
		}
	}

	void RegisterDevice(string refId)
	{
		mRegistrationId = refId;
		OnUpdateId();
	}


	void OnUpdateId()
	{
		this.trace("OnUpdateId " + registrationId);
		BackEndRequest.CallWithSession("user.setDevicePush",
			new { device = GameInfo.DeviceId, reg_id = registrationId });
	}



}
