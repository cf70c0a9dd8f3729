// The `screen` command: the screen as text. The open windows with their visible labels and buttons
// (each button with the screen point, in pixels from the bottom left, that hits it), then the
// buildings of the map in view with their screen points, and the residents that carry a quest.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

static class ScreenText
{
    static string F(float v) => Math.Round(v).ToString(CultureInfo.InvariantCulture);

    // The camera that draws this layer: the topmost (highest depth) live camera whose mask has it; the game's own
    // camera (SceneControl's, which the touches go through) before others of its depth.
    static Camera CameraFor(int layer) =>
        Camera.allCameras.Where(c => c.enabled && c.gameObject.activeInHierarchy && (c.cullingMask & (1 << layer)) != 0)
                         .OrderByDescending(c => c.depth).ThenByDescending(c => c.GetComponent<SceneControl>() != null).FirstOrDefault();

    static bool OnScreen(Vector3 p) => p.x >= 0 && p.y >= 0 && p.x <= Screen.width && p.y <= Screen.height;

    static Bounds ButtonBounds(Component b)
    {
        Renderer own = b.GetComponent<Renderer>();
        if (own != null && own.bounds.size.x > 0 && own.bounds.size.y > 0) return own.bounds;
        Collider col = b.GetComponent<Collider>();
        if (col != null) return col.bounds;
        var bounds = new Bounds(b.transform.position, Vector3.zero);
        foreach (Renderer r in b.GetComponentsInChildren<Renderer>()) bounds.Encapsulate(r.bounds);
        return bounds;
    }

    public static string Describe()
    {
        var sb = new StringBuilder();
        sb.AppendLine("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ", screen " + Screen.width + "x" + Screen.height);
        var windows = UnityEngine.Object.FindObjectsOfType<GUIWindow>().Where(w => w.gameObject.activeInHierarchy)
                                   .OrderBy(w => w.transform.position.z).ToArray();
        if (windows.Length == 0) sb.AppendLine("no window open");
        foreach (var w in windows)
        {
            sb.AppendLine("window " + w.gameObject.name + " (" + w.GetType().Name + ")");
            Describe(sb, w.gameObject, "  ");
        }
        // The HUD and other scene controls that are not in a window.
        var hud = UnityEngine.Object.FindObjectOfType<UIController>();
        if (hud != null && hud.gameObject.activeInHierarchy)
        {
            sb.AppendLine("hud");
            Describe(sb, hud.gameObject, "  ");
        }
        // Buttons on the map and in popups (not in a window or the HUD): balloons, the place-building popup.
        var others = UnityEngine.Object.FindObjectsOfType<SpriteButton>().Where(b => b.gameObject.activeInHierarchy
            && b.GetComponentInParent<GUIWindow>() == null && b.GetComponentInParent<UIController>() == null && b.name != "shadowSurfacePlane").ToArray();
        if (others.Length > 0)
        {
            sb.AppendLine("other");
            foreach (var b in others) Describe(sb, b.gameObject, "  ");
        }
        // The buttons and labels that the scripts' OnGUI drew (the debug menu's), each button with the point that taps it.
        if (GUIEvents.Shown.Count > 0) sb.AppendLine("gui");
        foreach (var (button, text, rect) in GUIEvents.Shown)
            sb.AppendLine(button ? "  button " + text + ": tap " + F(rect.center.x) + " " + F(Screen.height - rect.center.y) : "  label \"" + text + "\"");
        var buildings = UnityEngine.Object.FindObjectsOfType<AqBuilding>().Where(b => b.gameObject.activeInHierarchy).ToArray();
        int shown = 0;
        foreach (var b in buildings)
        {
            Camera cam = CameraFor(b.gameObject.layer) ?? Camera.main;
            if (cam == null) break;
            Vector3 p = cam.WorldToScreenPoint(b.transform.position);
            if (!OnScreen(p)) continue;
            if (shown++ == 0) sb.AppendLine("map");
            sb.AppendLine("  building " + b.gameObject.name + " at " + F(p.x) + " " + F(p.y) + (b.LegacyBuildingRef != null ? " (" + b.LegacyBuildingRef.BuildState + ")" : ""));
        }
        if (buildings.Length > 0 && shown == 0) sb.AppendLine("map: no building in view (" + buildings.Length + " on the map)");
        // Residents that carry a quest, at their quest balloon (a child sprite of the resident) when it has one.
        foreach (var h in UnityEngine.Object.FindObjectsOfType<AqHuman>().Where(h => h.gameObject.activeInHierarchy && h.Quest != null))
        {
            Camera cam = CameraFor(h.gameObject.layer) ?? Camera.main;
            Renderer balloon = h.GetComponentsInChildren<Renderer>().FirstOrDefault(r => r.gameObject != h.gameObject);
            Vector3 p = cam.WorldToScreenPoint(balloon != null ? balloon.bounds.center : h.transform.position);
            sb.AppendLine("  resident " + h.gameObject.name + " quest " + h.Quest.name + (OnScreen(p) ? " at " + F(p.x) + " " + F(p.y) : " off screen"));
        }
        // The banners over unbought territories, at the point of the game's camera (the touches' camera) that taps the land
        // under one (the tap opens the buy window).
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TileHiddenTerritoryBannerTriState>().Where(t => t.gameObject.activeInHierarchy))
        {
            Camera cam = UnityEngine.Object.FindObjectOfType<SceneControl>()?.GetComponent<Camera>();
            Vector3 p = cam != null ? cam.WorldToScreenPoint(t.transform.position) : Vector3.zero;
            sb.AppendLine("  territory banner " + t.gameObject.name + (OnScreen(p) ? " at " + F(p.x) + " " + F(p.y) : " off screen (" + F(p.x) + " " + F(p.y) + ")"));
        }
        return sb.ToString();
    }

    // Whether the front window, done opening, is one of that name (as Describe lists it, with or without "(Clone)") or
    // shows a button of that name.
    public static bool InFront(string name)
    {
        GUIWindow front = UnityEngine.Object.FindObjectsOfType<GUIWindow>().Where(w => w.gameObject.activeInHierarchy).OrderBy(w => w.transform.position.z).FirstOrDefault();
        if (front == null || front.isEffectRunning) return false;
        if (front.gameObject.name == name || front.gameObject.name == name + "(Clone)") return true;
        return front.GetComponentsInChildren<SpriteButton>().Any(b => b.gameObject.activeInHierarchy && b.name == name
            && CameraFor(b.gameObject.layer) is Camera cam && OnScreen(cam.WorldToScreenPoint(ButtonBounds(b).center)));
    }

    // The point that taps the nth (from 1) button of that name in the windows and the HUD, then the GUI's, in the order that Describe lists them.
    public static Vector3? PointOf(string name, int n)
    {
        var roots = UnityEngine.Object.FindObjectsOfType<GUIWindow>().Where(w => w.gameObject.activeInHierarchy).OrderBy(w => w.transform.position.z)
            .Select(w => w.gameObject).Concat(UnityEngine.Object.FindObjectsOfType<UIController>().Select(h => h.gameObject));
        foreach (var button in roots.SelectMany(r => r.GetComponentsInChildren<SpriteButton>()).Where(b => b.gameObject.activeInHierarchy && b.name == name))
        {
            Camera cam = CameraFor(button.gameObject.layer);
            Vector3 p = cam != null ? cam.WorldToScreenPoint(ButtonBounds(button).center) : new Vector3(-1, -1, 0);
            if (OnScreen(p) && --n == 0) return p;
        }
        foreach (var (button, text, rect) in GUIEvents.Shown)
            if (button && text == name && --n == 0) return new Vector3(rect.center.x, Screen.height - rect.center.y, 0);
        return null;
    }

    static void Describe(StringBuilder sb, GameObject root, string indent)
    {
        foreach (var label in root.GetComponentsInChildren<tk2dTextMesh>())
        {
            if (!label.gameObject.activeInHierarchy || string.IsNullOrEmpty(label.text)) continue;
            sb.AppendLine(indent + "label " + label.gameObject.name + ": \"" + label.text.Replace("\n", "\\n") + "\"");
        }
        foreach (var button in root.GetComponentsInChildren<SpriteButton>())
        {
            if (!button.gameObject.activeInHierarchy) continue;
            Camera cam = CameraFor(button.gameObject.layer);
            string where = "not drawn";
            if (cam != null)
            {
                Vector3 p = cam.WorldToScreenPoint(ButtonBounds(button).center);
                where = OnScreen(p) ? "tap " + F(p.x) + " " + F(p.y) : "off screen (" + F(p.x) + " " + F(p.y) + ")";
            }
            sb.AppendLine(indent + "button " + button.gameObject.name + (string.IsNullOrEmpty(button.selector) ? "" : " [" + button.selector + "]") + ": " + where);
        }
    }
}
