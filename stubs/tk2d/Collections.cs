// Stand-in for 2D Toolkit: sprite collections and sprite definitions as data (no art); a name or id that a
// collection does not hold gets a blank placeholder definition, and tk2dSystem keeps the chosen platform.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class tk2dSystem
{
    public static string CurrentPlatform { get; set; } = "";
}

public class tk2dSpriteDefinition
{
    // The game's GUI is laid out at this many world units per texel (SceneControl.texelSize).
    internal const float DefaultTexelSize = 0.00325f;
    internal const float BlankTexels = 64f;

    public string name = "";
    public Vector3[] positions = new Vector3[0];   // the quad's corners: bottom-left, bottom-right, top-left, top-right
    public Vector2[] uvs = new Vector2[0];
    public int[] indices = new int[0];
    public Material material;
    public Material materialInst;
    public Vector2 texelSize = new Vector2(DefaultTexelSize, DefaultTexelSize);

    // The local box around the definition's corners.
    internal Bounds Bounds
    {
        get
        {
            if (positions == null || positions.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var b = new Bounds(positions[0], Vector3.zero);
            foreach (Vector3 p in positions) b.Encapsulate(p);
            return b;
        }
    }

    // A blank square of BlankTexels texels centred on the origin.
    internal static tk2dSpriteDefinition Blank(string name, Vector2 texelSize, Material material)
    {
        float hx = BlankTexels * texelSize.x / 2, hy = BlankTexels * texelSize.y / 2;
        return new tk2dSpriteDefinition
        {
            name = name ?? "",
            positions = new[] { new Vector3(-hx, -hy, 0), new Vector3(hx, -hy, 0), new Vector3(-hx, hy, 0), new Vector3(hx, hy, 0) },
            uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
            indices = new[] { 0, 3, 1, 2, 3, 0 },
            material = material,
            materialInst = material,
            texelSize = texelSize,
        };
    }
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    static tk2dSpriteCollectionData placeholder;

    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
    public Material[] materials = new Material[0];
    public bool premultipliedAlpha;
    tk2dSpriteCollectionData platformData;
    tk2dSpriteDefinition outOfRange;

    // The collection that holds the definitions for the current platform (this one unless platform data was set).
    public tk2dSpriteCollectionData inst => platformData != null && platformData != this ? platformData : this;
    public int Count => inst.spriteDefinitions.Length;
    public void SetPlatformData(tk2dSpriteCollectionData data) => platformData = data;

    // The collection of sprites that have none: it starts empty and gains a blank definition per name asked for.
    internal static tk2dSpriteCollectionData Placeholder
    {
        get
        {
            if (placeholder == null)
                placeholder = EngineLoop.BuildPrefab(() => new GameObject("tk2d placeholder collection").AddComponent<tk2dSpriteCollectionData>());
            return placeholder;
        }
    }

    internal int IdOf(string name)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
        return -1;
    }

    // Appends a blank definition, sized in the texels of the collection's own sprites, and returns its id.
    internal int AddBlank(string name)
    {
        tk2dSpriteDefinition model = Array.Find(spriteDefinitions, d => d != null);
        Material material = model != null ? model.material : materials.Length > 0 ? materials[0] : null;
        var list = new List<tk2dSpriteDefinition>(spriteDefinitions);
        list.Add(tk2dSpriteDefinition.Blank(name, model != null ? model.texelSize : new Vector2(tk2dSpriteDefinition.DefaultTexelSize, tk2dSpriteDefinition.DefaultTexelSize), material));
        spriteDefinitions = list.ToArray();
        return list.Count - 1;
    }

    // The definition at id; an id the collection does not hold reads as a blank one (added once, so that
    // index 0 always exists for callers that index spriteDefinitions themselves).
    internal tk2dSpriteDefinition Get(int id)
    {
        if (id >= 0 && id < spriteDefinitions.Length && spriteDefinitions[id] != null) return spriteDefinitions[id];
        if (spriteDefinitions.Length == 0) AddBlank("");
        if (id >= 0 && id < spriteDefinitions.Length && spriteDefinitions[id] != null) return spriteDefinitions[id];
        return outOfRange ?? (outOfRange = tk2dSpriteDefinition.Blank("", spriteDefinitions[0] != null ? spriteDefinitions[0].texelSize : new Vector2(tk2dSpriteDefinition.DefaultTexelSize, tk2dSpriteDefinition.DefaultTexelSize), null));
    }
}
