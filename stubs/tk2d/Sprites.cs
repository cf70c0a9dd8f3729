// Stand-in for 2D Toolkit (with the members the game added to its copy): sprites keep their colour, scale
// and definition, and write a quad mesh of definition x scale so that the renderer's bounds follow them.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    tk2dSpriteCollectionData collection;
    [SerializeField] protected Color _color = Color.white;
    [SerializeField] protected Vector3 _scale = Vector3.one;
    [SerializeField] protected int _spriteId;
    bool grey;
    BoxCollider box;
    Mesh mesh;
    int meshOwner;

    public bool isTile;
    public bool inited { get; private set; }

    protected void Awake()
    {
        if (box == null) box = GetComponent<BoxCollider>();
        Build();
        inited = true;
    }

    // A sprite without a collection draws from the shared placeholder collection.
    public tk2dSpriteCollectionData Collection
    {
        get => collection != null ? collection : tk2dSpriteCollectionData.Placeholder;
        set => collection = value;
    }
    protected tk2dSpriteCollectionData collectionInst => Collection.inst;

    public tk2dSpriteDefinition CurrentSprite => collectionInst.Get(_spriteId);
    public tk2dSpriteDefinition GetCurrentSpriteDef() => CurrentSprite;

    public Color color { get => _color; set { _color = value; UpdateColors(); } }
    public Vector3 scale { get => _scale; set { _scale = value; UpdateVertices(); SyncCollider(); } }
    public int spriteId { get => _spriteId; set { _spriteId = value; UpdateGeometry(); UpdateMaterial(); SyncCollider(); } }
    public bool blackAndWhite { get => grey; set { grey = value; UpdateColors(); } }

    public Transform mTransform => transform;
    public Renderer mRenderer => GetComponent<Renderer>();
    public int SortingOrder
    {
        get { Renderer r = GetComponent<Renderer>(); return r != null ? r.sortingOrder : 0; }
        set { Renderer r = GetComponent<Renderer>(); if (r != null) r.sortingOrder = value; }
    }

    // The box collider on this object, kept to the sprite's local bounds (one is added when first asked for).
    public BoxCollider boxCollider
    {
        get
        {
            if (box == null || box.gameObject != gameObject) box = GetComponent<BoxCollider>() ?? gameObject.AddComponent<BoxCollider>();
            SyncCollider();
            return box;
        }
        set { box = value; SyncCollider(); }
    }

    public void SetSprite(int newSpriteId)
    {
        _spriteId = newSpriteId;
        Build();
    }

    // A name the collection does not hold gets a blank definition of that name.
    public bool SetSprite(string spriteName)
    {
        int id = collectionInst.IdOf(spriteName);
        bool found = id >= 0;
        if (!found)
        {
            Debug.LogWarning("tk2d: sprite \"" + spriteName + "\" is not in collection " + Collection.name + "; a blank one stands in");
            id = collectionInst.AddBlank(spriteName);
        }
        SetSprite(id);
        return found;
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        SetSprite(newSpriteId);
    }

    public abstract void Build();
    public void ForceBuild() => Build();

    // Local bounds: the definition's box times the scale (no trimming: there is no art to trim).
    public Bounds GetBounds() => LocalBounds();
    public Bounds GetUntrimmedBounds() => LocalBounds();
    protected virtual Bounds LocalBounds()
    {
        Bounds b = CurrentSprite.Bounds;
        return new Bounds(Vector3.Scale(b.center, _scale), Vector3.Scale(b.size, new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z))));
    }

    protected abstract void UpdateGeometry();
    protected abstract void UpdateColors();
    protected abstract void UpdateVertices();
    protected abstract void UpdateMaterial();
    protected abstract int GetCurrentVertexCount();

    // The second UV channel only feeds the toolkit's shaders; nothing is drawn here.
    protected void SetUV2(Mesh target, int vertexCount) { }

    protected Color32 VertexColor
    {
        get
        {
            Color c = _color;
            if (collectionInst.premultipliedAlpha) { c.r *= c.a; c.g *= c.a; c.b *= c.a; }
            return c;
        }
    }

    // Writes the local bounds as a quad into this sprite's own mesh (a copy made by Instantiate gets a new one).
    protected void WriteQuad()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null) return;
        if (mesh == null || meshOwner != GetInstanceID())
        {
            mesh = new Mesh { name = GetType().Name + " mesh", hideFlags = HideFlags.DontSave };
            meshOwner = GetInstanceID();
        }
        Bounds b = LocalBounds();
        Vector3 lo = b.min, hi = b.max;
        mesh.vertices = new[] { lo, new Vector3(hi.x, lo.y, lo.z), new Vector3(lo.x, hi.y, lo.z), new Vector3(hi.x, hi.y, lo.z) };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        mesh.triangles = new[] { 0, 3, 1, 2, 3, 0 };
        WriteColors();
        filter.sharedMesh = mesh;
        SyncCollider();
    }

    protected void WriteColors()
    {
        if (mesh == null || meshOwner != GetInstanceID()) return;
        var colors = new Color32[mesh.vertexCount];
        for (int i = 0; i < colors.Length; i++) colors[i] = VertexColor;
        mesh.colors32 = colors;
    }

    protected void WriteMaterial()
    {
        Renderer r = GetComponent<Renderer>();
        tk2dSpriteDefinition def = CurrentSprite;
        Material m = def.materialInst ?? def.material;
        if (r != null && m != null && r.sharedMaterial != m) r.sharedMaterial = m;
    }

    void SyncCollider()
    {
        if (box == null || box.gameObject != gameObject) return;
        Bounds b = LocalBounds();
        box.center = b.center;
        box.size = b.size;
    }
}

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dSprite : tk2dBaseSprite
{
    public override void Build() { WriteQuad(); WriteMaterial(); }
    protected override void UpdateGeometry() => WriteQuad();
    protected override void UpdateColors() => WriteColors();
    protected override void UpdateVertices() => WriteQuad();
    protected override void UpdateMaterial() => WriteMaterial();
    protected override int GetCurrentVertexCount() => 4;
}

// A nine-sliced sprite: its size is dimensions (in texels of its definition) times scale, placed by anchor.
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(tk2dSpriteDefinition.BlankTexels, tk2dSpriteDefinition.BlankTexels);
    [SerializeField] Anchor _anchor = Anchor.MiddleCenter;
    public float borderLeft = 0.2f, borderRight = 0.2f, borderTop = 0.2f, borderBottom = 0.2f;

    public Vector2 dimensions { get => _dimensions; set { _dimensions = value; UpdateVertices(); } }
    public Anchor anchor { get => _anchor; set { _anchor = value; UpdateVertices(); } }

    protected override Bounds LocalBounds()
    {
        Vector2 texel = CurrentSprite.texelSize;
        var size = new Vector3(Mathf.Abs(_dimensions.x * texel.x * _scale.x), Mathf.Abs(_dimensions.y * texel.y * _scale.y), 0);
        int column = (int)_anchor % 3, row = (int)_anchor / 3;   // 0 left / lower, 1 centre / middle, 2 right / upper
        var center = new Vector3((1 - column) * size.x / 2, (1 - row) * size.y / 2, 0);
        return new Bounds(center, size);
    }

    public override void Build() { WriteQuad(); WriteMaterial(); }
    protected override void UpdateGeometry() => WriteQuad();
    protected override void UpdateColors() => WriteColors();
    protected override void UpdateVertices() => WriteQuad();
    protected override void UpdateMaterial() => WriteMaterial();
    protected override int GetCurrentVertexCount() => 16;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    // The sprite that the animator drives: the one on its object (a plain sprite is added if there is none).
    public tk2dBaseSprite Sprite => GetComponent<tk2dBaseSprite>() ?? gameObject.AddComponent<tk2dSprite>();
}
