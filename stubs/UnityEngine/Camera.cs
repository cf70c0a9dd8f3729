// Stand-in for the Unity engine: Camera — orthographic world/viewport/screen maths; draws nothing.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float? aspectSet;
        Rect viewport = new Rect(0, 0, 1, 1);

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public RenderTexture targetTexture { get; set; }

        public Rect rect
        {
            get => viewport;
            set
            {
                float x0 = Mathf.Clamp01(value.xMin), y0 = Mathf.Clamp01(value.yMin);
                viewport = new Rect(x0, y0, Mathf.Clamp01(value.xMax) - x0, Mathf.Clamp01(value.yMax) - y0);
            }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(viewport.x * w, viewport.y * h, viewport.width * w, viewport.height * h);
            }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        public float aspect
        {
            get { if (aspectSet.HasValue) return aspectSet.Value; Rect r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; }
            set => aspectSet = value;
        }

        // The camera's view ignores the transform's scale, as in Unity.
        Matrix4x4 CameraToWorld => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        /// <summary>
        /// This is always the orthographic mapping, even when orthographic is false, where Unity
        /// would project in perspective.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = CameraToWorld.inverse.MultiplyPoint(position);
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            return new Vector3((p.x / halfW + 1f) * 0.5f, (p.y / halfH + 1f) * 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            var local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            return CameraToWorld.MultiplyPoint(local);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0 ? (position.x - r.x) / r.width : 0f, r.height != 0 ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture; viewport = other.viewport; aspectSet = other.aspectSet;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>
        /// Unity renders the view into its target here, while this stub does nothing.
        /// </summary>
        public void Render() { }

        static bool IsLive(Camera c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // Found by a scan of the scene, remembered for the rest of the frame while it stays enabled, active and tagged.
        static Camera mainCache;
        static int mainFrame = -1;
        public static Camera main
        {
            get
            {
                if (mainFrame == Time.frameCount && IsLive(mainCache) && mainCache.gameObject.tag == "MainCamera") return mainCache;
                mainCache = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => IsLive(c) && c.gameObject.tag == "MainCamera");
                mainFrame = Time.frameCount;
                return mainCache;
            }
        }

        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(IsLive).OrderBy(c => c.depth).ToArray();
    }
}
