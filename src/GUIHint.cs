/*
 * Shows one pop-up hint at a time. A static entry point hides any current hint, loads a prefab
 * chosen by corner and device, parents and places it, then the new instance fits its background to
 * the message and may show a button. A static reference tracks the visible hint, which removes
 * itself after five seconds, on a touch when it has no button, or after its button callback runs.
 */
using UnityEngine;
using System;

public class GUIHint : MonoBehaviour
{
    public enum Corners
    {
        UpLeft = 0,
        UpRight,
        BottomLeft,
        BottomRight,
    }

    public Corners corner;
    public tk2dTextMesh lblMessage;
    public tk2dSlicedSprite bg;

    public SpriteButton button;
    public tk2dTextMesh lblButton;

    private const float TIME_TO_HIDE = 5f;
    
    private System.Action onBtnPressed;
    private static GUIHint currentHint = null;
    
    public static void ShowHint(GameObject goParent, Vector2 pos, string message, System.Action onBtnPressed = null, string btnLabel = null)
    {
        if (currentHint != null)
            currentHint.HideHintInternal();
        
        Corners corner;
        // The corner comes from the sign of pos, with zero counting as bottom or right: (-1, 2)
        // loads "GUIHint" and (3, -1) loads "GUIHintBottomRight", both with "_phone" appended on
        // phones.
        if (pos.y > 0f)
            corner = pos.x < 0f ? Corners.UpLeft : Corners.UpRight;
        else
            corner = pos.x < 0f ? Corners.BottomLeft : Corners.BottomRight;

        string path = "GUIHint" + (corner == Corners.UpLeft ? string.Empty : corner.ToString());

        if (Utilities.isDevicePhone())
            path += "_phone";

        var go = Instantiate(CGResourceLoader.Load(path)) as GameObject;
        
        // The computed corner only picks the prefab; layout in SetData reads the corner field
        // stored on that prefab.
        go.gameObject.GetComponent<Transform>().parent = goParent.gameObject.GetComponent<Transform>();
        go.gameObject.GetComponent<Transform>().position = new Vector3(pos.x, pos.y, 0f);
        currentHint = go.GetComponent<GUIHint>();

        currentHint.SetData(message, onBtnPressed, btnLabel);
    }

    public static void ShowHintLocal(GameObject goParent, Vector2 pos, string message, Corners corner)
    {
        if (currentHint != null)
            currentHint.HideHintInternal();

        string path = "GUIHint" + (corner == Corners.UpLeft ? string.Empty : corner.ToString());

        if (Utilities.isDevicePhone())
            path += "_phone";

        var go = Instantiate(CGResourceLoader.Load(path)) as GameObject;

        go.gameObject.GetComponent<Transform>().parent = goParent.gameObject.GetComponent<Transform>();
        // Unlike ShowHint, the position is local to the parent, set slightly forward in z, and no
        // button is ever shown.
        go.gameObject.GetComponent<Transform>().localPosition = new Vector3(pos.x, pos.y, -0.1f);
        currentHint = go.GetComponent<GUIHint>();

        currentHint.SetData(message, null, null);
    }

    public static void HideHint()
    {
        if (currentHint != null)
        {
            Destroy(currentHint.gameObject);
            currentHint = null;
        }
    }

    void HideHintInternal()
    {
        // The shared reference is cleared only when it still points here, so a replaced hint
        // cannot drop the newer one.
        if (this == currentHint)
            currentHint = null;

        Destroy(gameObject);
    }

    void Start()
    {
        // Hides the hint five seconds after it starts.
        Invoke("HideHintInternal", TIME_TO_HIDE);
    }
    
    void SetData(string message, System.Action onBtnPressed = null, string btnLabel = null)
    {
        button.gameObject.SetActive(false);

        Utilities.setText(lblMessage, message);

        Bounds lblMessageBounds = lblMessage.GetComponent<Renderer>().bounds;
        // Converts world size to sliced-sprite units, where world height per unit is bounds.y /
        // dimensions.y: a 2-unit-tall background at 100 units with a 1-unit label gives (2 + 1) /
        // 0.02 = 150.
        float newBgHeight = (bg.GetComponent<Renderer>().bounds.size.y + lblMessageBounds.size.y)
            / (bg.GetComponent<Renderer>().bounds.size.y / bg.dimensions.y);

        float offset = bg.GetComponent<Renderer>().bounds.size.y;
        bg.dimensions = new Vector2(bg.dimensions.x, newBgHeight);
        // offset is old height minus new height, so it is negative when the background grows (-1
        // in the example); bottom-corner hints then move their label by that growth.
        offset -= bg.GetComponent<Renderer>().bounds.size.y;

        if (corner == Corners.BottomLeft || corner == Corners.BottomRight)
        {
            lblMessage.gameObject.GetComponent<Transform>().Translate(0f, -offset, 0f);
        }

        // The button appears only with both a callback and a non-empty label, and sits half the
        // background width across and one background height down.
        if (onBtnPressed != null && !btnLabel.IsNullOrEmpty())
        {
            button.gameObject.SetActive(true);

            button.gameObject.GetComponent<Transform>().localPosition = new Vector3(
                bg.GetComponent<Renderer>().bounds.size.x / 2f,
                - bg.GetComponent<Renderer>().bounds.size.y,
                -0.1f);

            this.onBtnPressed = onBtnPressed;
            Utilities.setText(lblButton, btnLabel);
        }
    }

    void Update()
    {
        // Any touch dismisses a hint without a button; a hint with a button stays until it is
        // pressed or times out.
        if (iPhoneToMouse.touchCount > 0 && !button.gameObject.activeSelf)
        {
            HideHintInternal();
        }
    }

    void OnButtonPressed()
    {
        onBtnPressed.Fire();
        HideHintInternal();
    }
}
