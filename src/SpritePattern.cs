/*
 * Tiles one sprite across a grid of quads instead of stretching it. The x and y scale give how
 * many copies are drawn, with optional padding between copies and a trimmed partial last column
 * and row. Build sizes the grid, allocates the vertex, UV and colour arrays, fills indices,
 * positions and colours, and hands a new mesh to the MeshFilter. The Update overrides only refill
 * those arrays for the grid Build last sized, so a change in copy count needs Build again.
 */
using UnityEngine;

/// <summary>
/// Sprite Pattern
/// </summary>
[AddComponentMenu("2D Toolkit/ SpritePattern")]
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteInEditMode]
public class SpritePattern : tk2dBaseSprite
{

    Mesh mesh;
    Vector2[] meshUvs;
    Vector3[] meshVertices;
    Color32[] meshColors;
    int[] meshIndices;

    /// <summary>
    /// These are the grid counts from the last Build: rows and cols are the copies drawn, while
    /// fRows and fCols are the whole copies within the scale.
    /// </summary>
    int meshNum;
    int verticesNum;
    int cols;
    int rows;
    int fCols;
    int fRows;

    public float paddingLeft = 0;
    public float paddingTop = 0;
    public float paddingRight = 0;
    public float paddingBottom = 0;

    public bool noOffsetDevelopment = false;
    public Vector3 spritePixelMultiplier;



    void Awake()
    {
        base.Awake();

        mesh = new Mesh();
        mesh.hideFlags = HideFlags.DontSave;
        GetComponent<MeshFilter>().mesh = mesh;

        if (boxCollider == null)
        {
            boxCollider = GetComponent<BoxCollider>();
        }

        // This can happen sometimes when reloading from scene / asset bundles
        if (Collection)
        {
            if (_spriteId < 0 || _spriteId >= Collection.Count)
                _spriteId = 0;

            Build();
        }
    }

    protected void OnDestroy()
    {
        if (mesh)
        {
            Destroy(mesh);
        }
    }
    #region Sprites
    /// <summary>
    /// Every vertex gets the one sprite colour. With premultiplied alpha the RGB is scaled by alpha
    /// first, so (1, 0.5, 0, 0.5) becomes (0.5, 0.25, 0, 0.5).
    /// </summary>
    protected void SetColors(Color32[] dest)
    {
        Color c = _color;
        if (collectionInst.premultipliedAlpha)
        {
            c.r *= c.a;
            c.g *= c.a;
            c.b *= c.a;
        }
        Color32 c32 = c;
        for (int i = 0; i < dest.Length; ++i)
            dest[i] = c32;
    }
    /// <summary>
    /// Acts only on four-corner sprite definitions; any other definition leaves the arrays
    /// untouched. dx and dy are one copy's width and height, and dux and duy are its UV span.
    /// Vertices are unscaled sprite corners offset by grid position, so the scale sets the count of
    /// copies, not their size.
    /// </summary>
    protected void SetGeometry(Vector3[] vertices, Vector2[] uvs)
    {
        tk2dSpriteDefinition sprite = collectionInst.spriteDefinitions[spriteId];

        if (sprite.positions.Length == 4)
        {

            float sc = _scale.x;
            float sr = _scale.y;
            Vector3[] sp = sprite.positions;
            Vector3 dx = sp[1] - sp[0];
            Vector3 dy = sp[2] - sp[0];

            Vector2[] suv = sprite.uvs;
            Vector2 dux = suv[1] - suv[0];
            Vector2 duy = suv[2] - suv[0];
            float fixHight = (-paddingTop * rows - paddingBottom * fRows) * dy.y / 2;
            float fixWidth = (-paddingLeft * cols - paddingRight * (fCols - 1)) * dx.x / 2;

            if (Mathf.CeilToInt(sr) > fRows)
            {
                if ((sr - fRows) < paddingTop)
                {
                    fixHight += (dy.y) * (sr - fRows) / 2;
                }
                else
                {
                    fixHight -= dy.y * (Mathf.CeilToInt(sr) - sr);
                }

            }
            if (Mathf.CeilToInt(sc) > fCols && (sc - fCols) < paddingLeft)
            {
                fixWidth += dx.x * (sc - fCols) / 2;
            }
            fixWidth -= (dx.x * paddingLeft / 2);
            fixHight -= (dy.y * paddingTop / 2);
            // fix moves the whole grid left and down by half its scaled extent plus padding,
            // centring it on the origin, and keeps the sprite's z.
            Vector3 fix = new Vector3(-(dx.x + paddingLeft * dx.x) * _scale.x * 0.5f - 0.5f * paddingLeft * dx.x, -(dy.y + paddingTop * dy.y) * _scale.y * 0.5f - 0.5f * paddingTop * dy.y, sp[0].z);
            float w = 0;
            float h = 0;
            Vector2 noOffsetDev = Vector2.zero;
            for (int r = 0; r < rows; ++r)
            {
                // Placement is reversed: r = 0 lands at the highest rr and c = 0 at the highest
                // cc. This is why the trims below test c == 0 and r == rows - 1.
                int rr = rows - r - 1;
                h = (paddingTop + paddingBottom) * rr + paddingTop;
                h = h * dy.y;
                noOffsetDev.x = 0;
                for (int c = 0; c < cols; ++c)
                {
                    int mc = (r * cols + c) * 4;
                    int cc = cols - c - 1;
                    // Each column is pushed right by the padding of all columns before it plus its
                    // own left padding, measured in sprite widths. h does the same for rows,
                    // measured in heights.
                    w = (paddingLeft + paddingRight) * cc + paddingLeft;
                    w = w * dx.x;
                    Vector3 partOfLine = new Vector3(w + noOffsetDev.x, h + noOffsetDev.y, 0);
                    for (int v_y = 0; v_y < 2; ++v_y)
                    {
                        for (int v_x = 0; v_x < 2; ++v_x)
                        {
                            meshVertices[mc + v_y * 2 + v_x] = dy * (rr + v_y) + dx * (cc + v_x) + fix + partOfLine;
                            meshUvs[mc + v_y * 2 + v_x] = duy * v_y + dux * v_x + suv[0];
                            //fix vertices for last rows
                            // Mathf.Ceil(sc) - sc  -- unused part of max col
                            if (v_x == 1 && c == 0 && cols > fCols)
                            {
                                // For example, scale x 2.7 gives three columns with 0.3 unused.
                                // The right edge of the highest column moves in by 0.3 widths, and
                                // its UV keeps only 0.7 of the sprite.
                                meshVertices[mc + v_y * 2 + v_x] -= dx * (Mathf.Ceil(sc) - sc);
                                meshUvs[mc + v_y * 2 + v_x] -= dux * (Mathf.Ceil(sc) - sc);
                            }
                            if (v_y == 0 && r == rows - 1 && rows > fRows)
                            {
                                // The bottom edge of the lowest row is raised by the unused
                                // fraction of the row count, trimming that partial row the same
                                // way.
                                meshVertices[mc + v_y * 2 + v_x] += dy * (Mathf.Ceil(sr) - sr);
                                meshUvs[mc + v_y * 2 + v_x] += duy * (Mathf.Ceil(sr) - sr);
                            }

                        }
                    }
                    // The x drift resets each row and grows across columns; with three columns it
                    // is 0, 0.004 and 0.006. The y drift keeps growing across rows.
                    if (!noOffsetDevelopment)
                        noOffsetDev.x += 0.002f * cc; // < --- offset vertices each other to avoid artefact caused by rounding                
                }
                if (!noOffsetDevelopment)
                    noOffsetDev.y += 0.001f * rr; // < --- offset vertices each other to avoid artefact caused by rounding
            }
        }
    }

    /// <summary>
    /// Quad i owns vertices 4i to 4i+3 and gets two triangles: (4i+1, 4i, 4i+2) and (4i+2, 4i+3,
    /// 4i+1). This winding decides which side faces the camera.
    /// </summary>
    void SetIndices()
    {
        meshIndices = new int[meshNum * 6];
        int col = 0;
        int c = 0;
        for (int i = 0; i < meshNum; ++i)
        {

            int[] indices = new int[4];
            indices[0] = i * 4;
            indices[1] = i * 4 + 1;
            indices[2] = i * 4 + 2;
            indices[3] = i * 4 + 3;

            // ----------------------- <-- different order for mesh then in original package
            meshIndices[i * 6 + 0] = indices[1];
            meshIndices[i * 6 + 1] = indices[0];
            meshIndices[i * 6 + 2] = indices[2];

            // Triangle 2 <-- different order for mesh then in original package
            meshIndices[i * 6 + 3] = indices[2];
            meshIndices[i * 6 + 4] = indices[3];
            meshIndices[i * 6 + 5] = indices[1];
            c++;
            if (c + 2 > cols)
            {
                c = 0;
                col++;
            }

        }
    }

    public override void Build()
    {
        float sc = _scale.x;
        float sr = _scale.y;
        rows = Mathf.CeilToInt(sr);
        cols = Mathf.CeilToInt(sc);
        fRows = Mathf.FloorToInt(sr);
        fCols = Mathf.FloorToInt(sc);

        // A partial column narrower than the left padding is dropped: scale x 2.3 with paddingLeft
        // 0.5 gives 2 columns, while 2.7 keeps 3. Rows follow the same rule against paddingTop.
        if (cols > fCols && (sc - fCols) < paddingLeft)
        {
            cols--;
        }
        if (rows > fRows && (sr - fRows) < paddingTop)
        {
            rows--;
        }
        meshNum = rows * cols;
        verticesNum = meshNum * 4;


        meshUvs = new Vector2[verticesNum];
        meshVertices = new Vector3[verticesNum];
        meshColors = new Color32[verticesNum];

        SetIndices();
        SetGeometry(meshVertices, meshUvs);
        SetColors(meshColors);
        // A fresh mesh replaces the one on the MeshFilter, and the field is repointed so that
        // later updates and OnDestroy act on the mesh being displayed.
        Mesh mesh = new Mesh();
        mesh.vertices = meshVertices;
        mesh.colors32 = meshColors;
        mesh.uv = meshUvs;
        SetUV2(mesh, meshUvs.Length);
        mesh.triangles = meshIndices;
        GetComponent<MeshFilter>().mesh = mesh;
        this.mesh = GetComponent<MeshFilter>().sharedMesh;        
        UpdateMaterial();
    }
    #endregion Sprites
    #region Update


    /// <summary>
    /// Geometry and vertex updates share one path that rewrites positions and UVs and then
    /// recalculates bounds. Indices and counts stay as Build left them.
    /// </summary>
    protected override void UpdateGeometry() { UpdateGeometryImpl(); }
    protected override void UpdateColors() { UpdateColorsImpl(); }
    protected override void UpdateVertices() { UpdateGeometryImpl(); }
    protected void UpdateColorsImpl()
    {

        SetColors(meshColors);
        mesh.colors32 = meshColors;
    }
    protected void UpdateGeometryImpl()
    {
        SetGeometry(meshVertices, meshUvs);

        mesh.vertices = meshVertices;

        mesh.uv = meshUvs;
        SetUV2(mesh, meshUvs.Length);
        mesh.RecalculateBounds();
    }

    protected override void UpdateMaterial()
    {
        // The material is assigned only when it differs from the current sprite's material.
        if (GetComponent<Renderer>().sharedMaterial != collectionInst.spriteDefinitions[spriteId].material)
            GetComponent<Renderer>().sharedMaterial = collectionInst.spriteDefinitions[spriteId].material;
    }
    protected override int GetCurrentVertexCount()
    {
        return verticesNum;

    }

    #endregion Update
}
