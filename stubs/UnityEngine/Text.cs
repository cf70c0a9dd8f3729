// Stand-in for the Unity engine: TextMesh, GUIText, Font and the text enums — text is kept, not drawn.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; private set; }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
    }
}
