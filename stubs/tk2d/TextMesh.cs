// Stand-in for 2D Toolkit's text mesh and bitmap fonts (with the members the game added): text, colours and
// scale are kept, bounds come from the font's advances, and a quad of those bounds keeps the renderer's bounds.
using System.Collections.Generic;
using UnityEngine;

public class tk2dFontChar
{
    public float advance;
}

public class tk2dFontData : Object
{
    static tk2dFontData placeholder;

    public bool useDictionary;
    public Dictionary<int, tk2dFontChar> charDict = new Dictionary<int, tk2dFontChar>();
    public tk2dFontChar[] chars = new tk2dFontChar[0];
    public float largestWidth;
    public float lineHeight;

    internal tk2dFontChar Glyph(char c)
    {
        tk2dFontChar g;
        if (useDictionary) return charDict.TryGetValue(c, out g) || charDict.TryGetValue(0, out g) ? g : null;
        return c < chars.Length ? chars[c] : chars.Length > 0 ? chars[0] : null;
    }

    // The font of text meshes that have none: one blank glyph, of a fixed advance, for every character.
    internal static tk2dFontData Placeholder
    {
        get
        {
            if (placeholder == null)
            {
                const float texel = tk2dSpriteDefinition.DefaultTexelSize;
                var glyph = new tk2dFontChar { advance = 11 * texel };
                var font = new tk2dFontData { name = "tk2d placeholder font", useDictionary = true, largestWidth = glyph.advance, lineHeight = 18 * texel };
                for (int c = 0; c <= 0xFFFF; c++) if (c < 0xD800 || c > 0xDFFF) font.charDict[c] = glyph;
                font.chars = new tk2dFontChar[128];
                for (int c = 0; c < font.chars.Length; c++) font.chars[c] = glyph;
                placeholder = font;
            }
            return placeholder;
        }
    }
}

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dTextMesh : MonoBehaviour
{
    tk2dFontData _font;
    [SerializeField] string _text = "";
    [SerializeField] Color _color = Color.white, _color2 = Color.white;
    [SerializeField] bool _useGradient;
    [SerializeField] Vector3 _scale = Vector3.one;
    [SerializeField] TextAnchor _anchor = TextAnchor.MiddleCenter;
    [SerializeField] float _spacing, _lineSpacing;
    [SerializeField] int _maxChars = 256;
    bool grey;
    Mesh mesh;
    int meshOwner;

    public int wordWrapWidth;
    public bool numbersFormatting;

    void Awake() => Commit();

    // A text mesh without a font uses the placeholder font.
    public tk2dFontData font { get => _font != null ? _font : tk2dFontData.Placeholder; set { _font = value; Commit(); } }
    public string text { get => _text; set { _text = value ?? ""; Commit(); } }
    public void setText(string value) => text = value;
    public Color color { get => _color; set { _color = value; Commit(); } }
    public Color color2 { get => _color2; set { _color2 = value; Commit(); } }
    public bool useGradient { get => _useGradient; set { _useGradient = value; Commit(); } }
    public Vector3 scale { get => _scale; set { _scale = value; Commit(); } }
    public TextAnchor anchor { get => _anchor; set { _anchor = value; Commit(); } }
    public float Spacing { get => _spacing; set { _spacing = value; Commit(); } }
    public float LineSpacing { get => _lineSpacing; set { _lineSpacing = value; Commit(); } }
    public int maxChars { get => _maxChars; set { _maxChars = value; Commit(); } }
    public bool blackAndWhite { get => grey; set { grey = value; Commit(); } }

    // The shown text: at most maxChars characters.
    string Shown => _maxChars >= 0 && _text.Length > _maxChars ? _text.Substring(0, _maxChars) : _text;

    // Local bounds of a string in this mesh's font, spacing, scale and anchor: lines split at '\n', each as wide
    // as the sum of (advance + Spacing) of its characters.
    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        tk2dFontData f = font;
        string[] lines = (str ?? "").Replace("\r", "").Split('\n');
        float width = 0;
        foreach (string line in lines)
        {
            float w = 0;
            foreach (char c in line) { tk2dFontChar g = f.Glyph(c); if (g != null) w += g.advance + _spacing; }
            width = Mathf.Max(width, w);
        }
        float height = str == null || str.Length == 0 ? 0 : lines.Length * f.lineHeight + (lines.Length - 1) * _lineSpacing;
        var size = new Vector3(Mathf.Abs(width * _scale.x), Mathf.Abs(height * _scale.y), 0);
        int column = (int)_anchor % 3, row = (int)_anchor / 3;   // TextAnchor: Upper*, Middle*, Lower* rows; Left, Center, Right columns
        return new Bounds(new Vector3((1 - column) * size.x / 2, (row - 1) * size.y / 2, 0), size);
    }

    // Writes the shown text's bounds as a quad into this mesh's own mesh (a copy made by Instantiate gets a new one).
    public void Commit()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null) return;
        if (mesh == null || meshOwner != GetInstanceID())
        {
            mesh = new Mesh { name = "tk2dTextMesh mesh", hideFlags = HideFlags.DontSave };
            meshOwner = GetInstanceID();
        }
        Bounds b = GetEstimatedMeshBoundsForString(Shown);
        Vector3 lo = b.min, hi = b.max;
        mesh.vertices = new[] { lo, new Vector3(hi.x, lo.y, lo.z), new Vector3(lo.x, hi.y, lo.z), new Vector3(hi.x, hi.y, lo.z) };
        mesh.triangles = new[] { 0, 3, 1, 2, 3, 0 };
        Color bottom = _useGradient ? _color2 : _color;
        mesh.colors = new[] { bottom, bottom, _color, _color };
        filter.sharedMesh = mesh;
    }
}
