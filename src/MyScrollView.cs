/*
 * Draws five friend cards, each a photo above a name, in a horizontally scrolling IMGUI view; both
 * arrays must hold at least five entries, filled elsewhere.
 */
using UnityEngine;

public class MyScrollView : MonoBehaviour {
	public Texture2D[] photo_200;
	public string[] friendsNames;
    public 	Vector2 scrollPosition = Vector2.zero;
    public Rect sv = new Rect(0,0,0,0);
    public Rect sarea = new Rect(0,0,0,790);

    /// <summary>
    /// Sizes are reset every frame so the viewport follows screen width; the 790x180 content fits
    /// five 150-px cards at 160-px steps (640+150) and a photo plus a name (160+20).
    /// </summary>
    void Update () {
	    sv.height=200;
	    sv.width=Screen.width;
	    sarea.height=180;
	    sarea.width=790;
  	}

    void OnGUI () {
        scrollPosition = GUI.BeginScrollView(
        	sv,
        	scrollPosition,
        	sarea);

        GUI.Box (new Rect (0,0, 150, 150), photo_200[0]);
		GUI.Box (new Rect (0,160, 150, 20), friendsNames[0]);
		GUI.Box (new Rect (160,0, 150, 150), photo_200[1]);
		GUI.Box (new Rect (160,160, 150, 20), friendsNames[1]);
		GUI.Box (new Rect (320,0, 150, 150), photo_200[2]);
		GUI.Box (new Rect (320,160, 150, 20), friendsNames[2]);
		GUI.Box (new Rect (480,0, 150, 150), photo_200[3]);
		GUI.Box (new Rect (480,160, 150, 20), friendsNames[3]);
		GUI.Box (new Rect (640,0, 150, 150), photo_200[4]);
		GUI.Box (new Rect (640,160, 150, 20), friendsNames[4]);

        GUI.EndScrollView ();

    }

}
