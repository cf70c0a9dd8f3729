/*
 * Lays out the objects in the list as one horizontal row at height Yoffset. Align measures each
 * active object: text width comes from Utilities.TextSizeX, sprite width from its Renderer, or
 * from CalcBounds when it has none. It then sums the widths and spacing, optionally resizes and
 * parents to the sliced back, and places each object in turn. Align runs from Start when
 * alignAtStart is set, or on demand through ForceAlign.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class for setting the runtime location of objects. Adjusts the objects in runtime to be aligned horisontally
/// and set the Y offset. Can also automatically set the remaining textures to have a specific size
/// </summary>
public class AlignObjects : MonoBehaviour
{
    #region Enums ...

    public enum AlignType
    {
        LEFT,
        RIGHT,
        CENTER
    }

    #endregion

    #region Public Variables ...

    public List<GameObject> objects;
    public AlignType alignType = AlignType.CENTER;
    public float spacing;
    public tk2dSlicedSprite back;
    public float Yoffset = 0;
    public bool alignAtStart = false;

    #endregion

    #region Private Variables ...

    private tk2dTextMesh[] texts;
    private GameObject[] sprites;
    private float[] sizes;
    private bool[] isText;
    private static Bounds EmptyBounds = new Bounds();
    private float startPos;

    #endregion

    #region MonoBehaviour ...

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        if (alignAtStart ) Align();
    }

    /// <summary>
    /// Aligns the objects horisontally
    /// </summary>
    private void Align ()
    {
        // The arrays are rebuilt on every call and sized to the whole list so indices match
        // objects; null or inactive entries keep size 0 and isText false.
        texts = new tk2dTextMesh[objects.Count];
        sprites = new GameObject[objects.Count];
        sizes = new float[objects.Count];
        isText = new bool[objects.Count];

        float size = 0.0f;

        int i = 0;
        int activeCount = 0;

        foreach (var go in objects)
        {
            if (go == null)
            {
                ALNOMEX.Log.Warning("Align script error in:" + name + ", object in list is NULL");
            }

            if (go != null && go.activeInHierarchy)
            {
                tk2dTextMesh text = go.GetComponent<tk2dTextMesh>();
                if (text != null)
                {
                    texts[i] = text;

                    sizes[i] = Utilities.TextSizeX(text, text.text);

                    size += sizes[i];

                    isText[i] = true;
                }
                else
                {
                    sprites[i] = go;
                    Renderer renderer = go.GetComponent<Renderer>();

                    if (renderer != null)
                        sizes[i] = renderer.bounds.size.x;
                    else
                        sizes[i] = CalcBounds(go).size.x;
                    size += sizes[i];

                    isText[i] = false;
                }

                ++activeCount;
            }

            ++i;
        }

        // Example: three active objects of widths 2, 4 and 2 with spacing 1 give size 8 + 2 = 10.
        if (activeCount > 1)
            size += (activeCount - 1) * spacing;

        // With CENTER, startPos is the centre of the first object: -10/2 + 2/2 = -4, so the row
        // spans -5 to 5; the other types start at 0.
        if (alignType == AlignType.CENTER && sizes.Length > 0)
            startPos = -size / 2 + (sizes[0] / 2);
        else
            startPos = 0;

        if (back != null)
        {
            // Divides the row width by the sprite's texel size, adds both border dimensions and
            // divides by the back's x scale; the height is kept.
            back.dimensions = new Vector2((size / back.CurrentSprite.texelSize.x + Utilities.SlicedSpriteBorderLeftDimension(back) + Utilities.SlicedSpriteBorderRightDimension(back)) / back.scale.x, back.dimensions.y);

            // Skipped when the back is this same object, since a transform cannot be its own
            // parent.
            if (back.transform != transform)
            {
                transform.parent = back.transform;
                transform.localPosition = new Vector3(0, Yoffset, transform.localPosition.z);
            }
        }

        for (i = 0; i < objects.Count; i++)
        {
            if (back != null && objects[i] != null)
                objects[i].transform.parent = back.transform;

            if (isText[i])
            {
                texts[i].anchor = TextAnchor.MiddleCenter;
                texts[i].Commit();
                // Texts get a lower z than sprites.
                texts[i].transform.localPosition = new Vector3(startPos, Yoffset, -0.11f);
            }
            else
            {
                if (sprites[i] != null)
                    sprites[i].transform.localPosition = new Vector3(startPos, Yoffset, -0.01f);
            }

            // Moves from the centre of this object to the centre of the next: continuing the
            // example, -4 + 1 + 2 + spacing 1 = 0, the centre of the 4-wide object.
            if (i < objects.Count - 1)
            {
                startPos += sizes[i] / 2;
                startPos += sizes[i + 1] / 2;
            }

            // Spacing is added only after active objects, so inactive ones take neither width nor
            // a gap.
            if (objects[i] != null && objects[i].activeInHierarchy)
                startPos += spacing;
        }
    }

    /// <summary>
    /// Calcs the bounds.
    /// </summary>
    /// <returns>The bounds.</returns>
    /// <param name="go">Go.</param>
    private static Bounds CalcBounds (GameObject go)
    {
        Bounds bounds = new Bounds();

        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
        {
            // The first renderer replaces the default bounds so the origin is not encapsulated;
            // with no child renderers a zero-size bounds is returned.
            if (bounds == EmptyBounds)
                bounds = renderer.bounds;
            else
                bounds.Encapsulate(renderer.bounds);
        }

        return bounds;
    }

    /// <summary>
    /// Forces the align.
    /// </summary>
    public void ForceAlign ()
    {
        Align ();
    }

    #endregion
}
