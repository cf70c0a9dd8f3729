/*
 * Animates a window in by capturing it into a texture and growing that image from the last touch
 * point. When the window is about to be displayed, a temporary camera renders only the window into
 * a render texture. A quad sized to the main camera's view shows that texture. Two tweens then
 * scale the quad from StartScale to 1 and move it from the touch point to the origin. RenderWindow
 * must run before CreatePlaneMesh, because the mesh needs the texture, the saved layer and the
 * start position. When the scale tween ends, the window gets its layer back and the quad and
 * camera are hidden.
 */
using UnityEngine;
using ALNOMEX;

/// <summary>
/// This componenet adds size increase around point animation capabilities to a GUIWindow component
/// </summary>
[RequireComponent(typeof(GUIWindow))]
internal class GUIWindow_AnimateScaleFromPoint : MonoBehaviour
{
    /// <summary>
    /// Fraction of full size at which the quad starts. With 0.1, the first frame shows the window
    /// at 10% of the camera's width and height.
    /// </summary>
    public float StartScale = 0.1f;
    /// <summary>
    /// Length of the scale tween in seconds. The position tween runs 90% of this (0.225 s with the
    /// default), so the quad reaches the origin before it reaches full size.
    /// </summary>
    public float AnimateInTime = 0.25f;

    /// <summary>
    /// Unit square centered on the origin, listed top-left, top-right, bottom-right, bottom-left.
    /// It is scaled to camera size in CreatePlaneMesh.
    /// </summary>
    private static Vector3[] SquareXYCentered_Vertices = new Vector3[] 
    { 
        new Vector3( -0.5f, 0.5f,   0 ), 
        new Vector3( 0.5f,  0.5f,   0 ), 
        new Vector3( 0.5f,  -0.5f,  0 ), 
        new Vector3( -0.5f, -0.5f,  0 )
    };

    /// <summary>
    /// UVs in the same vertex order, so the captured texture maps upright with its corners on the
    /// quad's corners.
    /// </summary>
    private static Vector2[] SquareXYCentered_UVs = new Vector2[] 
    { 
        new Vector2( 0, 1 ),
        new Vector2( 1, 1 ),
        new Vector2( 1, 0 ),
        new Vector2( 0, 0 )
    };

    /// <summary>
    /// Two triangles covering the square, sharing vertices 0 and 2.
    /// </summary>
    private static int[] SquareXYCentered_Triangles = new int[] 
    { 
        0,1,2, 
        2,3,0 
    };

    private Vector2 StartPos;
    private Vector2 EndPos;
    private RenderTexture RTex;
    private Mesh AnimPlane;
    private Vector3[] StartPlaneVertices;
    private Vector3[] DestPlaneVertices;
    private GUIWindow GuiWndRef;
    private GameObject CameraGo;
    private GameObject PlaneGo;
    /// <summary>
    /// Layer the window had before capture. It is reapplied to the quad at once and to the window
    /// only when the scale tween completes.
    /// </summary>
    private int OriginalWindowlayer;

    private void Awake()
    {
        GuiWndRef = gameObject.GetComponent< GUIWindow >();
        // Both hooks come from the window's own lifecycle, so the capture starts just before
        // GUIWindow reports it is being displayed.
        GuiWndRef.OnBeforeWindowDisplayed += GuiWndRef_OnBeforeWindowDisplayed;
        GuiWndRef.OnBeforeWindowClosed += GuiWndRef_OnBeforeWindowClosed;
    }

    private void GuiWndRef_OnBeforeWindowClosed(GUIWindow Sender)
    {
        // unsubscrive, just in case...
        GuiWndRef.OnBeforeWindowDisplayed -= GuiWndRef_OnBeforeWindowDisplayed;
        GuiWndRef.OnBeforeWindowClosed -= GuiWndRef_OnBeforeWindowClosed;
    }

    private void GuiWndRef_OnBeforeWindowDisplayed(GUIWindow Sender)
    {
        RenderWindow();
        CreatePlaneMesh();

        AnimateIn();
    }

    private void RenderWindow()
    {
        // add custom camera
        CameraGo = new GameObject("CameraGo");
        CameraGo.transform.parent = gameObject.transform;

        Camera TmpCam = CameraGo.AddComponent< Camera >();
        // Copies the main camera's projection and position so the capture matches what the main
        // camera would frame. Clearing to fully transparent black leaves areas outside the window
        // with alpha 0 in the texture.
        TmpCam.CopyFrom(Camera.main);
        TmpCam.clearFlags = CameraClearFlags.SolidColor;
        TmpCam.backgroundColor = new Color(0, 0, 0, 0);
        TmpCam.transform.localPosition = new Vector3(0, 0, -1);

        // store current layer
        OriginalWindowlayer = gameObject.layer;
        // assign custom layer to render subjectW indow
        gameObject.SetLayerRecursively(LayerMask.NameToLayer("tempWindowAcquire"));
        // disable all layers but assigned custom
        TmpCam.cullingMask = 1 << gameObject.layer;

        // capture render texture
        int Width = (int)TmpCam.pixelWidth;
        int Height = (int)TmpCam.pixelHeight;
        // The texture matches the camera's pixel size and has no depth buffer.
        RTex = RenderTexture.GetTemporary(Width, Height, 0, RenderTextureFormat.ARGB32);

        TmpCam.targetTexture = RTex;
        
        // render!
        TmpCam.Render();

        // setup animation vars
        StartPos = SceneControl.Instance.LastTouchPosGUIUV;
        EndPos = new Vector2(0, 0);
    }

    private void CreatePlaneMesh()
    {
        // An orthographic camera sees a height of twice orthographicSize and a width of aspect
        // times that. Size 5 at aspect 1.5 gives a view 10 high and 15 wide, which the quad fills
        // at scale 1.
        float CamHeight = Camera.main.orthographicSize * 2;
        float CamWidth = Camera.main.aspect * CamHeight;

        PlaneGo = new GameObject("PlaneGo");
        MeshRenderer TmpPlaneRend = PlaneGo.AddComponent< MeshRenderer >();
        PlaneGo.transform.parent = transform;

        // compose square mesh with specific aspect;
        Vector3[] PlaneVertices = (Vector3[])SquareXYCentered_Vertices.Clone();
        for (int i = 0; i < PlaneVertices.Length; i++ )
        {
            PlaneVertices[i].x *= CamWidth;
            PlaneVertices[i].y *= CamHeight;
        }
        
        // store original
        DestPlaneVertices = (Vector3[])PlaneVertices.Clone();

        // prepare start plane
        StartPlaneVertices = (Vector3[])PlaneVertices.Clone();
        // compose start plane by scale ration
        for (int i = 0; i < StartPlaneVertices.Length; i++ )
        {
            StartPlaneVertices[i].x *= StartScale;
            StartPlaneVertices[i].y *= StartScale;
        }

        // compose prepared mesh
        AnimPlane = new Mesh();
        AnimPlane.vertices = StartPlaneVertices;
        AnimPlane.uv = SquareXYCentered_UVs;
        AnimPlane.triangles = SquareXYCentered_Triangles;
        AnimPlane.RecalculateNormals();
        
        // assign plane componenets and material
        PlaneGo.AddComponent< MeshFilter >().mesh = AnimPlane;  

        // The unlit transparent shader lets the transparent clear color show through, so only the
        // window's pixels appear on the quad.
        TmpPlaneRend.material = new Material(Shader.Find("Unlit/Transparent"));
        TmpPlaneRend.material.SetTexture("_MainTex", RTex);

        // z of -0.01 puts the quad slightly in front of the window's plane, relative to the
        // window.
        PlaneGo.transform.localPosition = new Vector3(StartPos.x, StartPos.y, -0.01f);

        // lift up all plane childs
        PlaneGo.SetLayerRecursively(OriginalWindowlayer);
    }

    private void AnimateIn()
    {
        // iTween sends the update and complete messages by name to this GameObject. Only the scale
        // tween has onComplete, so cleanup waits for the longer of the two tweens.
        iTween.ValueTo(gameObject, iTween.Hash("from", StartScale
                                            , "to", 1.0f
                                            , "time", AnimateInTime
                                            , "onupdate", "TweenUpdate_Scale"
                                            , "onComplete", "TweenCompleteScale"
                                            , "easetype", iTween.EaseType.easeInQuad
                                            , "looptype", iTween.LoopType.none));

        iTween.ValueTo(gameObject, iTween.Hash("from", StartPos
                                            , "to", EndPos
                                            , "time", AnimateInTime - AnimateInTime/10.0f
                                            , "onupdate", "TweenUpdate_Pos"
                                            , "easetype", iTween.EaseType.easeOutQuad
                                            , "looptype", iTween.LoopType.none));

        AnimPlane.vertices = StartPlaneVertices;
    }

    private void TweenUpdate_Scale(float CurrentValue)
    {
        // Each update starts from a fresh copy of the full-size vertices, so scaling does not
        // compound. At 0.5, the corner (-W/2, H/2) becomes (-W/4, H/4).
        Vector3[] NewVerticies = (Vector3[])DestPlaneVertices.Clone();
        for (int i = 0; i < NewVerticies.Length; i++ )
        {
            NewVerticies[i] *= CurrentValue;
        }

        AnimPlane.vertices = NewVerticies;
        AnimPlane.uv = AnimPlane.uv;
        AnimPlane.triangles = AnimPlane.triangles;
        AnimPlane.RecalculateNormals();
    }

    private void TweenUpdate_Pos(Vector2 CurrentPos)
    {
        PlaneGo.transform.localPosition = new Vector3(CurrentPos.x,
                                                      CurrentPos.y,
                                                      PlaneGo.transform.localPosition.z);
    }

    private void TweenCompleteScale()
    {
        // The window returns to its own layer and the quad and camera are hidden. The objects stay
        // in the hierarchy under the window.
        RTex.Release();

        gameObject.SetLayerRecursively(OriginalWindowlayer);
        PlaneGo.SetActive(false);

        CameraGo.SetActive(false);
    }
}
