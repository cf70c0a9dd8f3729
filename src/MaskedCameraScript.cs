/*
 * Fits this camera's viewport to the screen area that the objectFit renderer covers when seen from
 * the main or GUI camera, so its output appears only inside that area. Awake caches the reference
 * camera and the camera's starting local position, disables the camera, and computes the viewport
 * once. Update enables the camera and recomputes the viewport whenever animatedTarget moves or
 * rescales. Without animatedTarget the component disables itself.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MaskedCameraScript : MonoBehaviour
{
    public GameObject animatedTarget;
    
    public GameObject objectFit;
    public enum eCamera
    { MAIN = 0, GUI = 1}
    public eCamera objectFitCameraType;
    
    private Camera objectFitCamera;
    
    private Transform animTargetTransform;
    private Vector3 animTargetPrevScale;
    private Vector3 animTargetPrevPosition;
    
    private Vector3 initialCameraPos;
    
    private void Awake()
    {
        // Disabling the component stops Update, so the camera switched off below is not turned
        // back on by this script.
        if (animatedTarget)
            animTargetTransform = animatedTarget.transform;
        else
            enabled = false;
        
        if (objectFit)
        {
            if (objectFitCameraType == eCamera.GUI)
            {
                objectFitCamera = SceneControl.Instance.guiCamera;
            }
            else
            {
                objectFitCamera = Camera.main;
            }
        }
        
        initialCameraPos = GetComponent<Camera>().transform.localPosition;
        
        // The camera starts off and is switched on at the first Update, after the viewport has
        // already been set.
        GetComponent<Camera>().enabled = false;
        
        SetClippingPane();
    }
    
    private void Update()
    {
        GetComponent<Camera>().enabled = true;
        
        // The previous scale and position start as zero vectors, so the first Update normally sees
        // a change and recomputes. animatedTarget's transform is dereferenced only when objectFit
        // is set.
        bool needResetPane = objectFit && (animTargetTransform.localScale != animTargetPrevScale || animTargetTransform.position != animTargetPrevPosition);
        
        if (needResetPane)
        {
            animTargetPrevScale = animTargetTransform.localScale;
            animTargetPrevPosition = animTargetTransform.position;
            
            SetClippingPane();
        }
    }
    
    private void OnDrawGizmosSelected()
    {
        if (objectFit)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(objectFit.transform.position, objectFit.GetComponent<Renderer>().bounds.size);
        }
    }
    
    public Vector2 GetCameraSizeInPixels()
    {
        if (objectFit != null)
        {
            return new Vector2(objectFit.GetComponent<Renderer>().bounds.size.x / SceneControl.texelSize, objectFit.GetComponent<Renderer>().bounds.size.y / SceneControl.texelSize);
        }
        else
            return Vector2.zero;
    }
    
    public void SetClippingPane()
    {
        if (objectFit != null)
        {
            Bounds objectFitBounds = objectFit.GetComponent<Renderer>().bounds;
            
            Vector3 viewportMax = objectFitCamera.WorldToViewportPoint(objectFitBounds.max);
            Vector3 viewportMin = objectFitCamera.WorldToViewportPoint(objectFitBounds.min);
            
            // Viewport coordinates are clamped to 0..1, so the rect covers only the on-screen part
            // of the bounds; for example min.x -0.2 and max.x 0.5 give x 0 and width 0.5.
            float rectWidth = Mathf.Clamp01(viewportMax.x) - Mathf.Clamp01(viewportMin.x);
            float rectHeight = Mathf.Clamp01(viewportMax.y) - Mathf.Clamp01(viewportMin.y);
            
            Rect rect = new Rect(Mathf.Clamp01(viewportMin.x), Mathf.Clamp01(viewportMin.y), rectWidth, rectHeight);
            
            GetComponent<Camera>().rect = rect;
            // Scaling by the height fraction keeps the reference camera's world units per pixel;
            // for example reference size 5 and rect height 0.4 give size 2.
            GetComponent<Camera>().orthographicSize = objectFitCamera.orthographicSize * rect.height;
            
            // Skips the aspect when the bounds are entirely off-screen vertically, which would
            // divide by zero.
            if (rectHeight > 0)
            {
                GetComponent<Camera>().aspect = Camera.main.aspect*rect.width/rect.height;
            }
            
            // When the bounds are clipped, the view is smaller than the bounds. Padding is half
            // the difference, and its sign follows whether the far edge lies inside the screen, so
            // the camera shifts toward the visible part.
            float yPadding = Mathf.Sign(1f - viewportMax.y) * (objectFitBounds.size.y - GetComponent<Camera>().orthographicSize * 2) / 2f;
            float xPadding = Mathf.Sign(1f - viewportMax.x) * (objectFitBounds.size.x - GetComponent<Camera>().orthographicSize * 2 * GetComponent<Camera>().aspect) / 2f;
            
            // z is always set to -5, whatever the initial local z was.
            GetComponent<Camera>().transform.localPosition = new Vector3(initialCameraPos.x + xPadding, initialCameraPos.y + yPadding, -5.0f);
            
            // Because z was just set to -5, the far plane becomes 10.
            GetComponent<Camera>().farClipPlane = Mathf.Abs(this.transform.localPosition.z) * 2;
        }
        else
        {
            ALNOMEX.Log.Trace("MaskedCameraScript : setClippingPane() Need objectFit!");
        }
    }
}
