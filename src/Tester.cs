/*
 * Demo component that shows a VK user's name and city in a GUIText and puts their 50-px photo on a
 * mesh. Start subscribes to VkApi's auth and response events; vkapi is assigned in the inspector,
 * not looked up. OnGUI opens login and, once a token exists, sends users.get. The response handler
 * parses the first user, then downloads the photo under request code 01 for a DownloadFinished
 * handler to apply.
 */
using Prime31;
using UnityEngine;
using JsonFx.Json;
using com.calroRix.VkUnityPlugin;

public class Tester:MonoBehaviour {

  public VkApi vkapi;
  public GUIText gt;
  public UsersGetResponseContainer urc;
  public MeshRenderer mr;
	public Downloader downl;

  void Start () {
    vkapi.VkAuthStateChanged += OnAuthStateChanged;
    vkapi.VkResponseRecieved += OnResponseReceived;
  }

  /// <summary>
  /// Copies the token-received state into the GUIText.
  /// </summary>
  private void OnAuthStateChanged(object sender, VKAuthStateArgs data) {
    gt.text = data.astate.tokenRecieved.ToString();
  }

  void OnGUI() {

    if (GUI.Button (new Rect (10,70,200,30), "Open Auth Dialog"))
    {
      vkapi.openDialogForlogin();
    }

    //VkApi.currentToken.user_id need to be assigned before this request 
    if (GUI.Button (new Rect (10,120,200,30), "Call UserGet"))
    {
      
      // fields must list city and photo_50 because OnResponseReceived reads city.title and
      // photo_50 from the first result.
      string url = "https://api.vk.com/method/users.get?" +
                   "user_id="+VkApi.currentToken.user_id+
                   "&v="+"5.23" +
                   "&fields="+
                   "photo_50,"+
                   "city" +
                   "&access_token="+VkApi.currentToken.access_token;

      StartCoroutine(vkapi.Call(url, VkApiMethods.users_get));

    }
  }


  private void OnResponseReceived(object sender, VkResponseArgs data) {

    Debug.Log("123 foo2 has been called");
    if(!doesResponseContainError(data.response) && data.method == VkApiMethods.users_get) {
      var reader = new JsonReader();
      urc = reader.Read<UsersGetResponseContainer>(data.response);
      // Only the first user is shown; a missing city gives an empty City line instead of a null
      // dereference.
      gt.text = "<b>First Name:</b> "+urc.response[0].first_name +
                "\n<b>LastName:</b> "+urc.response[0].last_name +
                "\n<b>City:</b> "+(urc.response[0].city != null ? urc.response[0].city.title : "");
      // The handler below uses request code 01 to pick this download out from any others.
      downl.download(urc.response[0].photo_50, "01");
      downl.DownloadFinished += (s, e) => {
        if (string.IsNullOrEmpty(e.www.error) && e.reqcode == "01")
          mr.renderer.material.mainTexture = e.www.texture; 
      };
    }
  }

  private bool doesResponseContainError(string resp) {
    var reader = new JsonReader();
    var data = reader.Read<ErrorContainer>(resp);
    if(data.error != null)
      if (!string.IsNullOrEmpty(data.error.error_code))
        return true;
    return false;
  }
}
