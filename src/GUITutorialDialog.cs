/*
 * Tutorial speech bubble. It places a character image at the bottom left or right of the messages
 * camera, fits text beside it and sizes a background behind the text. Show destroys any earlier
 * dialogue held in currentDialogue, loads the phone or standard prefab and calls SetData.
 * Positions are in world units taken from the camera's orthographic size and aspect, and pixel
 * constants are converted through the size of one pixel.
 */
using UnityEngine;

public class GUITutorialDialog : MonoBehaviour
{
    private static readonly Vector2 PREFAB_CHARACTER_OFFSET = new Vector2(0.72f, 0.0f);

    public tk2dTextMesh lbl_text;
    public tk2dSlicedSprite textBack;

    public static GameObject currentDialogue;

	private const float TEXT_BORDER_X_SIZE = 10;
	private const float TEXT_BORDER_Y_SIZE = 40;
	private const float MARGIN_ABOUT_TEXT = 15;

    /// <summary>
    /// setup dialogue with character, alignment and text
    /// </summary>
    /// <param name="charImageName">image name of character, located in  Images/Characters folder</param>
    /// <param name="alignLeft">true - character will located left from dialogue bubble, false - right</param>
    /// <param name="text">text, which will be showen in dialogue bubble</param>
    public void SetData(string charImageName, bool alignLeft, string text)
    {
        Camera cam = GameObject.Find("MessagesCamera").GetComponent<Camera>();

        // This is the world size of one screen pixel. The visible width is
        // orthographicSize*2*aspect, so at size 5, aspect 1.5 and a screen 1500 pixels wide, one
        // pixel is 0.01 units.
        Vector2 pixel =
            new Vector2(cam.orthographicSize*2*cam.aspect/(float) Screen.width, cam.orthographicSize*2.0f/Screen.height);
        Vector2 offset = new Vector2(-cam.aspect*cam.orthographicSize, -cam.orthographicSize);
        Vector2 upperRightBorder = new Vector2(cam.aspect*cam.orthographicSize, cam.orthographicSize);

        float textShift = 0.0f;
        GameObject charAbout = new GameObject();
        charAbout.layer = LayerMask.NameToLayer("messages");
        charAbout.transform.parent = transform;
        CharacterData.BuildCharacterAbout(charAbout, charImageName, CharacterData.charPresentType.CHARACTER_DIALOG);

        Vector2 charSize;
        
        Renderer charRenderer = charAbout.GetComponentInChildren<Renderer>();
        // A character with no renderer, or whose first renderer's name lacks "sprite", is treated
        // as a prefab and gets a fixed size instead of measured bounds.
        bool isPrefabCharacter = charRenderer == null ||
                         !charRenderer.gameObject.name.ToLower().Contains("sprite");
        if (isPrefabCharacter)
        {
            charSize = PREFAB_CHARACTER_OFFSET;
            foreach (Renderer rend in charAbout.GetComponentsInChildren<Renderer>())
            {
                // hack for tutorial characters sizes with halo
                if (rend.gameObject.name.ToLower().Contains("illuminator"))
                    rend.enabled = false;
            }
        } else
        	charSize = charRenderer.bounds.size;
        

        float characterX = 0;
        float characterY = 0;

        if (alignLeft)
        {
            characterX = (offset.x + charSize.x/2);
            textShift = charSize.x/4;
        }
        else
        {
            characterX = upperRightBorder.x - charSize.x/2;
            Vector3 scale = charAbout.transform.localScale;
            // A right-aligned character is mirrored by negating its x scale.
            charAbout.transform.localScale = new Vector3(-1*scale.x, scale.y, scale.z);
            textShift = -charSize.x/4;
        }

        characterY = 
			(offset.y + charSize.y/2);
        charAbout.transform.localPosition = new Vector3(characterX, characterY, -0.3f);

        // The text width is the full view width minus the character width and a 10 pixel border on
        // each side.
        float textSize = 2*cam.orthographicSize*cam.aspect - charSize.x - TEXT_BORDER_X_SIZE*2*pixel.x;


        Utilities.FitTextInSizeByXReturnLines(lbl_text, text, textSize, 10);

        // Background dimensions are in texels and are doubled on devices that are not phones.
        int multiplier = Utilities.isDevicePhone() ? 1 : 2;

        textBack.dimensions =
            new Vector2(((upperRightBorder.x - offset.x - charSize.x/3)/SceneControl.texelSize - MARGIN_ABOUT_TEXT) * multiplier,
						((lbl_text.GetComponent<Renderer>().bounds.size.y/SceneControl.texelSize) + TEXT_BORDER_Y_SIZE)*multiplier);

        textBack.transform.localPosition = Vector3.zero;
        // The bubble's bottom is raised above the view bottom by MARGIN_ABOUT_TEXT pixels and
        // shifted a sixth of the character width away from the character.
        textBack.transform.Translate((alignLeft ? 1 : -1)*charSize.x/6, offset.y + textBack.GetComponent<Renderer>().bounds.size.y/2 + MARGIN_ABOUT_TEXT * multiplier * pixel.y, -.1f);

        lbl_text.transform.localPosition = textBack.transform.localPosition;
        // The text follows the bubble, shifted a quarter of the character width away from the
        // character and placed slightly in front.
        lbl_text.transform.Translate(textShift, 0, -.1f);
    }

    public void Close()
    {
        Destroy(gameObject);
    }

    public static void TryClearCurrentDialogue()
    {
        if (currentDialogue != null)
        {
            Destroy(currentDialogue);
        }
    }

    public static void Show(string charImageName, bool alignLeft, string text)
    {
        TryClearCurrentDialogue();
        currentDialogue = Instantiate(CGResourceLoader.Load("WndDialogTutorial" + (Utilities.isDevicePhone() ? "_phone" : string.Empty))) as GameObject;
        GUITutorialDialog comp = currentDialogue.GetComponent<GUITutorialDialog>();
        comp.SetData(charImageName, alignLeft, text);
    }
}
