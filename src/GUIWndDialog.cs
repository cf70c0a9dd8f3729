/*
 * Shows a dialogue one page per window, each page with a character at a screen edge and a text
 * panel sized to the visible area of the GUI camera. Show queues every page at once. ShowOver
 * queues one page, and each Close queues the next page until none remain, then runs the finish
 * callback. SetData stores the page item, lays it out and subscribes to screen-size changes;
 * OnDestroy removes that subscription. Close reports analytics only for the last page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class GUIWndDialog : GUIWindow
{
    /// <summary>
    /// The per-window payload passed through WindowsController to SetData. page indexes data.image,
    /// data.pos and localizedText.
    /// </summary>
    private class DialogueDataItem
    {
        public DialogData data;
        public int page;
        public string questId;
        public bool isPostQuest;
        public SceneControl.ISceneTimer timer;
        public bool showOver;
        public Action onComplete;
        public bool isNeedAnalytics;
    }

    public tk2dTextMesh lbl_text;
    public tk2dTextMesh lbl_tap_to_continue;
    public tk2dSlicedSprite textBack;
    
    private DialogueDataItem dialogItem;

    private DialogData dialogData
    {
        get { return dialogItem.data;}
    }
    
    private int currentPage
    {
        get { return dialogItem.page;}
    }

    private const float TEXT_BORDER_X_SIZE = 10.0f;
    private const float TEXT_BORDER_Y_SIZE = 40.0f;
    private const float MARGIN_ABOUT_TEXT = 15f;
    private const float TEXT_TAP_TO_CONTINUE_MARGIN_X = 5.0f;
    private const float TEXT_TAP_TO_CONTINUE_MARGIN_Y = 2.0f;

    public GUIWndDialog()
    {
    }

    public override string layer
    {
        get { return "messages"; }
    }

    /// <summary>
    /// All pages share one timer, so the elapsed time reported on the last page counts from this
    /// call. With 3 images, pages 0, 1 and 2 are queued, and only page 2 has isNeedAnalytics set.
    /// </summary>
    public static void Show(DialogData data, string questId, bool isPostQuest = false)
    {
        SceneControl.ISceneTimer timer = SceneControl.Instance.CreateTimer();

        for (int i = 0 ; i < data.image.Count; i++)
        {
            WindowsController.EnqueueWindow(Prefabs.WndDialog, new DialogueDataItem
            {
                data = data,
                page = i,
                questId = questId,
                isPostQuest = isPostQuest,
                timer = timer,
                isNeedAnalytics = i + 1 == data.image.Count
            },false);
        }
    }

    /// <summary>
    /// Ends a chain when the name is unknown or the page is past the end. For a 2-page dialog: page
    /// 0 closes, page 1 is queued and closes, then page 2 fails the check and onFinish runs. The
    /// timer is created only on the first call and is passed along after that.
    /// </summary>
    public static void ShowOver(string dName, string questId, int page = 0, SceneControl.ISceneTimer timer = null, Action onFinish = null)
    {
        DialogData dlg;

        if(DataCore.Instance.dialogData.TryGetValue(dName, out dlg) && page < dlg.image.Count)
        {
            if(null == timer)
            {
                timer = SceneControl.Instance.CreateTimer();
            }

            // Open special window for dialog over dialog testor.
            WindowsController.EnqueueWindow(Prefabs.WndDialog, new DialogueDataItem
            {
                data = dlg, 
                questId = questId,
                page = page,
                showOver = true,
                timer = timer, 
                onComplete = onFinish, 
                isNeedAnalytics = page + 1 == dlg.image.Count
            }, true);
        }
        else
        {
            if(null != onFinish)
                onFinish();
        }
    }

    /// <summary>
    /// Used as the character size when the character has no sprite renderer whose bounds can be
    /// measured.
    /// </summary>
    private static readonly Vector2 PREFAB_CHARACTER_OFFSET = new Vector2(0.72f, 0f);

    private GameObject mCharacter;

    /// <summary>
    /// Built lazily on first access: a new object on the messages layer, parented to the window,
    /// showing the image of the current page.
    /// </summary>
    private GameObject character
    {
        get
        {
            if (mCharacter == null)
            {
                mCharacter = new GameObject();
                mCharacter.layer = LayerMask.NameToLayer("messages");
                mCharacter.transform.parent = transform;

                CharacterData.BuildCharacterAbout(mCharacter, dialogItem.data.image[dialogItem.page], CharacterData.charPresentType.CHARACTER_DIALOG);
            }
            return mCharacter;
        }
    }

    private void SetData(DialogueDataItem item)
    {
        dialogItem = item;
        AdjustByScreen();

        // Для ускорения прохождения квестов.
        if (PlayerPrefs.GetInt("DbgSkipDialogs", 0) == 1 && DataCore.tutorialFinished)
        {
            // Layout has already run by this point; the window closes at the end of the frame.
            StartCoroutine(CloseSelfRoutine());
        }

        if (SceneControl.Instance != null)
        {
            // This subscription is removed again in OnDestroy.
            SceneControl.Instance.ScreenSizeChanged += Instance_ScreenSizeChanged;
        }
    }

    private void OnDestroy()
    {
        if (SceneControl.Instance != null)
        {
            SceneControl.Instance.ScreenSizeChanged -= Instance_ScreenSizeChanged;
        }
    }

    void Instance_ScreenSizeChanged()
    {
        Timer.Delay(0.1f, AdjustByScreen);
    }

    /// <summary>
    /// Derives the visible rectangle from the orthographic camera: half height is orthographicSize
    /// and half width is aspect times that. For example, size 5 and aspect 1.5 give x from -7.5 to
    /// 7.5 and y from -5 to 5.
    /// </summary>
    private void AdjustByScreen()
    {
        DialogData data = dialogItem.data;

        Camera guiCamera = SceneControl.Instance.guiCamera;
        Vector2 leftBottom = new Vector2(-guiCamera.aspect * guiCamera.orthographicSize, -guiCamera.orthographicSize);
        Vector2 rightTop = new Vector2(guiCamera.aspect * guiCamera.orthographicSize, guiCamera.orthographicSize);

        float textOffset = 0.0f;
        bool charIsLeft = false;

        Vector2 charSize = new Vector2();

        Renderer renderer = character.GetComponentInChildren<Renderer>();

        // A character counts as a prefab when it has no renderer or its first renderer's name
        // lacks "sprite". A prefab uses the fixed size and has its illuminator renderers turned
        // off.
        bool isPrefabCharacter = renderer == null || !renderer.gameObject.name.ToLower().Contains("sprite");

        if (isPrefabCharacter)
        {
            charSize = PREFAB_CHARACTER_OFFSET;
            foreach (Renderer r in character.GetComponentsInChildren<Renderer>())
            {
                if (r.gameObject.name.ToLower().Contains("illuminator"))
                {
                    r.enabled = false;
                }
            }
        }
        else
        {
            charSize = renderer.bounds.size;
        }

        float characterX = 0.0f;
        float characterY = 0.0f;

        // Characters on the left sit half a width from the left edge, and the text shifts right by
        // a quarter width. Characters on the right are mirrored by a negative x scale. BottommC
        // and TopC stay centred with no text shift.
        if (data.pos[currentPage] == DialogData.Pos.BottommL ||
            data.pos[currentPage] == DialogData.Pos.CenterL ||
            data.pos[currentPage] == DialogData.Pos.None)
        {
            characterX = leftBottom.x + charSize.x / 2.0f;
            textOffset = charSize.x / 4.0f;
            charIsLeft = true;
        }
        else if (data.pos[currentPage] == DialogData.Pos.BottommR ||
            data.pos[currentPage] == DialogData.Pos.CenterR ||
            data.pos[currentPage] == DialogData.Pos.TopR)
        {
            characterX = rightTop.x - charSize.x / 2.0f;
            
            Vector3 tempLocalScale = character.transform.localScale;
            character.transform.localScale = new Vector3(-1 * tempLocalScale.x, tempLocalScale.y, tempLocalScale.z);
            
            textOffset = -charSize.x / 4.0f;
        }

        // Bottom positions rest on the bottom edge, and TopC, None and TopR touch the top edge;
        // CenterL and CenterR keep y at 0.
        if (data.pos[currentPage] == DialogData.Pos.BottommC ||
            data.pos[currentPage] == DialogData.Pos.BottommR ||
            data.pos[currentPage] == DialogData.Pos.BottommL)
        {
            characterY = leftBottom.y + charSize.y/2.0f;
        }
        else if (data.pos[currentPage] == DialogData.Pos.TopC ||
            data.pos[currentPage] == DialogData.Pos.None ||
            data.pos[currentPage] == DialogData.Pos.TopR)
        {
            characterY = rightTop.y - charSize.y/2.0f;
        }

        // The z values put the character behind the text: the panel sits at -0.1 and the label
        // another -0.1 in front of the panel.
        character.transform.localPosition = new Vector3(characterX, characterY, -0.3f);

        //Подгоняем размер и положение плашки с текстом
        float maxTextSize = 2.0f * SceneControl.Instance.guiCamera.orthographicSize * SceneControl.Instance.guiCamera.aspect
            - charSize.x - 2.0f * TEXT_BORDER_X_SIZE * SceneControl.guiCameraPixelSize.x - 0.1f;
        Utilities.FitTextInSizeByXReturnLines(lbl_text, dialogData.localizedText(currentPage), maxTextSize, (int)TEXT_BORDER_X_SIZE);

        // Panel dimensions are in texels and are doubled off phones. Width is the visible width
        // less a third of the character, less the margin. Height is the label height plus 40
        // texels.
        float koef = Utilities.isDevicePhone() ? 1.0f : 2.0f;
        textBack.dimensions = new Vector2(((rightTop.x - leftBottom.x - charSize.x / 3.0f)/SceneControl.texelSize - MARGIN_ABOUT_TEXT) * koef, (lbl_text.GetComponent<Renderer>().bounds.size.y / SceneControl.texelSize + TEXT_BORDER_Y_SIZE) * koef);
        textBack.transform.localPosition = Vector3.zero;
        // Shifts the panel a sixth of the character width away from the character and rests its
        // bottom a margin above the screen bottom. The label then copies that position and adds
        // textOffset.
        textBack.transform.Translate((charIsLeft ? 1 : -1) * charSize.x / 6.0f, leftBottom.y + textBack.GetComponent<Renderer>().bounds.size.y / 2.0f + MARGIN_ABOUT_TEXT * koef * SceneControl.guiCameraPixelSize.y, -0.1f);
        lbl_text.transform.localPosition = textBack.transform.localPosition;
        lbl_text.transform.Translate(textOffset, 0.0f, -0.1f);

        // The tap-to-continue hint is shown only while the tutorial is unfinished.
        if (DataCore.tutorialFinished)
        {
            lbl_tap_to_continue.gameObject.SetActive(false);
        }
        else
        {
            AlignTapToContinue(charIsLeft);
        }
    }

    /// <summary>
    /// Moves the hint by the difference between its bounds and the panel's bounds. Its bottom ends
    /// yOffset above the panel top, inset xOffset from the panel's right edge when the character is
    /// on the left, and from the left edge otherwise.
    /// </summary>
    private void AlignTapToContinue(bool charIsLeft)
    {
        float xOffset = TEXT_TAP_TO_CONTINUE_MARGIN_X * SceneControl.texelSize;
        float yOffset = TEXT_TAP_TO_CONTINUE_MARGIN_Y * SceneControl.texelSize;

        Bounds textBackBounds = textBack.GetComponent<Renderer>().bounds;
        Bounds labelBounds = lbl_tap_to_continue.GetComponent<Renderer>().bounds;

        float x = charIsLeft ? textBackBounds.max.x - labelBounds.max.x - xOffset : textBackBounds.min.x - labelBounds.min.x + xOffset;
        float y = textBackBounds.max.y - labelBounds.min.y + yOffset;

        lbl_tap_to_continue.transform.Translate(x, y, 0);
    }

    private IEnumerator CloseSelfRoutine()
    {
        yield return new WaitForEndOfFrame();
        CloseSelf();
    }

    /// <summary>
    /// Analytics report page + 1, the number of pages seen, and run before base.Close. In the
    /// ShowOver chain the next page is queued after this window closes.
    /// </summary>
    public override void Close()
    {
        if (dialogItem.isNeedAnalytics)
        {
            Analytics.QuestDialog(dialogItem.questId, dialogItem.isPostQuest, dialogItem.page + 1, dialogItem.timer.elapsed);
        }

        base.Close();
        if (dialogItem.showOver)
        {
            ShowOver(dialogItem.data.name, dialogItem.questId, dialogItem.page + 1, dialogItem.timer, dialogItem.onComplete);
        }
    }
}
