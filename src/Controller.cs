/*
 * Fetches up to five VK friends on a button press and feeds their first names and photos into the
 * sibling MyScrollView. Start wires VkApi events: a friends_get reply with no error fills the
 * names and starts one Downloader request per photo. A DownloadFinished handler then places each
 * texture by the slot index carried in its request code. OnGUI sends the request and offers
 * logout, and both need VkApi.currentToken to be set.
 */
using UnityEngine;
using Prime31;
using JsonFx.Json;
using com.calroRix.VkUnityPlugin;

public class Controller : MonoBehaviour {

  public VkApi vkapi;
  public MyScrollView msv;
  public Downloader downl;

  void Start () {
	// VkApi and Downloader must both sit on a scene object named VkApi; if it is missing, Find
	// returns null and these calls throw.
	vkapi = GameObject.Find("VkApi").GetComponent<VkApi>();
    downl = GameObject.Find("VkApi").GetComponent<Downloader>();
    msv = GetComponent<MyScrollView>();
	  vkapi.VkResponseRecieved += (sender, e) => {
      if(e.method == VkApiMethods.friends_get && !doesResponseContainError(e.response)) {
        var reader = new JsonReader();
        var data = reader.Read<FriendResponseContainer>(e.response);
        if(data.response != null) {
          Debug.Log("got response from server" + e.response);
          Debug.Log(data.response.items.Length);
          // Stops at five because MyScrollView draws exactly slots 0 to 4; the request also asks
          // for count 5.
          for(int i=0;i<5 && i<data.response.items.Length;i++) {
        	msv.friendsNames[i] = data.response.items[i].first_name;
        	// The request code ends in the slot index as one digit, e.g. photo_2003 for slot 3.
        	string reqcode = "photo_200" + i.ToString();
        	if (!string.IsNullOrEmpty(data.response.items[i].photo_200)) {
          	  downl.download (data.response.items[i].photo_200, reqcode);
        	}
      	  }
        }

      	downl.DownloadFinished += (s1, e1) => {
    	      
          if (string.IsNullOrEmpty(e1.www.error) && e1.reqcode.StartsWith("photo_200")) {
            int leng = e1.reqcode.Length;
            // Reads the last character back as the slot index, so photo_2003 gives 3; this holds
            // only while indices stay single-digit.
            int numberOfConnectedFriend = int.Parse(e1.reqcode.Substring(leng-1,1));
            msv.photo_200[numberOfConnectedFriend] = e1.www.texture;
          }
        };
      }
	  };

	vkapi.UserLogedOut += (s, e) => {
	  Debug.Log("userLoggedOut var isloggedin: "+vkapi.isUserLoggedIn);
	};

	vkapi.VkAuthStateChanged += (s, e) => {
	  Debug.Log("AuthStateChenged var isloggedin: "+vkapi.isUserLoggedIn);
	  Debug.Log(VkApi.currentToken.user_id);
	};

	vkapi.TwoFactorAuthFaild += (s, e) => {
	  Debug.Log("TwoFactorAuthFailed");
	};
  }

  void OnGUI() {

  	// A 150-px button, centred, 90 px above the bottom; the logout button fills the 20 px directly
  	// above it.
  	if (GUI.Button(new Rect(Screen.width/2-75,Screen.height-90,150,70), "Get Friends Info")) {
  	  
  		string url = "https://api.vk.com/method/friends.get?" +
                       "user_id="+VkApi.currentToken.user_id+
                       "&count="+"5"+
                       "&fields=" + "photo_200"+
                       "&v="+"5.23" +
                       "&access_token="+VkApi.currentToken.access_token;
  	  
  	  	StartCoroutine(vkapi.Call(url,VkApiMethods.friends_get));
        
  	}
  	if (GUI.Button(new Rect(Screen.width/2-75,Screen.height-110,150,20), "LogOut")) {
  	  vkapi.doLogOutUser();
  	} 

  }

  /// <summary>
  /// Parses the reply as an error envelope and returns true only when error_code is present and
  /// non-empty, after logging the code and message.
  /// </summary>
  private bool doesResponseContainError(string resp) {
    var reader = new JsonReader();
    var data = reader.Read<ErrorContainer>(resp);
    if(data.error != null)
      if (!string.IsNullOrEmpty(data.error.error_code)) {
        Debug.Log(data.error.error_code + " " + data.error.error_msg);
        return true;
      }
    return false;
  }

	


}
