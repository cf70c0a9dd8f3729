/*
 * Keeps the scene's registry of building prefabs and flag entries, and spawns buildings from it.
 * Awake copies the serialized building list into a dictionary keyed by name and detects a Mali
 * GPU. Every prefab lookup and spawn reads that dictionary, so they find nothing before Awake has
 * run. SpawnBuilding resolves a name to a prefab, and Spawn instantiates it under a new root
 * object and initializes the building and the root against each other. The flag list answers
 * ISO-code queries and steps through codes in list order, and string lists mark buildings that are
 * excluded from rotation or hiding.
 */
using UnityEngine;
using System.Collections.Generic;

public class AqBuildingsManager : MonoBehaviour 
{
    //Singleton instance  
    static AqBuildingsManager sInstance;

    //Prefab for balloon
    public GameObject                       baloonHolderPrefab;
    public GameObject                       productionProtectPrefab;

    public Material                         SpriteGrayscaleMaterial;
    [SerializeField]
    protected Material                      mSpriteDefaultMaterial;
    [SerializeField]
    protected Material                      mSpriteDefaultMaterialMali;
    public Material                         SpriteDefaultLiteMaterial;

    public Color                            highliteColor;

    public Shader                           ShaderFlag;
    public Shader                           ShaderFlagGrayscale;
    public Shader                           ShaderFlower;
    public Shader                           ShaderFlowerGrayscale;

    [SerializeField]
    private List<AqBuildingRegistryEntry>   buildingsRegistry = new List<AqBuildingRegistryEntry>();
    [SerializeField]
    private List<AqFlagRegistrEntry>        flagsRegistry = new List<AqFlagRegistrEntry>();
    [SerializeField]
    private List<string>                    dontRotateWhenBuild = new List<string>();
    [SerializeField]
    private List<string>                    dontHideInLandmarkMode = new List<string>();
    [SerializeField]
    private List<string>                    dontGiveInMiniquestAndDiscount = new List<string>();


    /// <summary>
    /// Keyed by each registry entry's OldName; the lookup and spawn methods read only this map,
    /// never the serialized list.
    /// </summary>
    private Dictionary<string, GameObject> mCache = new Dictionary<string, GameObject>();

    /// <summary>
    /// Resolves the singleton lazily with FindObjectOfType on first access and caches it; returns
    /// null when no instance is in the scene, and never creates one.
    /// </summary>
    public static AqBuildingsManager Instance
    {
        get
        {
            if ( sInstance == null )
            {
                sInstance = FindObjectOfType<AqBuildingsManager>();
            }

            return sInstance;
        }
    }

    /// <summary>
    /// The choice depends on isMali, which is assigned in Awake, so a call made before Awake gets
    /// the default material.
    /// </summary>
    public Material SpriteDefaultMaterial 
    { 
        get 
        { 
            return isMali ? mSpriteDefaultMaterialMali : mSpriteDefaultMaterial; 
        } 
    }

    [HideInInspector]
    public AqFlagRegistrEntry GetFlagInfo(string isoCode)
    {
        return flagsRegistry.Find((AqFlagRegistrEntry f) => f.isoCode == isoCode);
    }

    public List<string> GetFlagsIsoCodes()
    {
        var result = new List<string>();
        foreach (var s in flagsRegistry) {
            result.Add(s.isoCode);
        }

        return result;
    }

    /// <summary>
    /// Wraps from the last code to the first: with three flags and the given code at index 2,
    /// (2+1)%3 = 0 selects the first code. An unknown code comes back unchanged.
    /// </summary>
    public string GetNextIsoCode(string code)
    {
        string newIso = code;
        int current = flagsRegistry.FindIndex((AqFlagRegistrEntry x) => x.isoCode.Equals(code));
        if (current >= 0) {
            newIso = flagsRegistry[(current + 1) % flagsRegistry.Count].isoCode;
        }
        return newIso;
    }

    [ExposedProperty]
    private List<AqBuildingRegistryEntry> BuildingsRegistry
    {
        get { return buildingsRegistry; }
        set { buildingsRegistry = value; }
    }

    public List<string> DontRotateWhenBuild
    {
        get { return dontRotateWhenBuild; }
        set { dontRotateWhenBuild = value; }
    }

    public List<string> DontHideInLandmarkMode
    {
        get { return dontHideInLandmarkMode; }
        set { dontHideInLandmarkMode = value; }
    }

    public List<string> DontGiveInMiniquestAndDiscount
    {
        get { return dontGiveInMiniquestAndDiscount; }
        set { dontGiveInMiniquestAndDiscount = value; }
    }

    /// <summary>
    /// Exact, case-sensitive match against the exclusion list; any name not listed may rotate.
    /// </summary>
    public bool CanRotateBuild(string buildName)
    {
        return !DontRotateWhenBuild.Contains(buildName);
    }

    public bool CanHideBuild(string buildName)
    {
        return !DontHideInLandmarkMode.Contains(buildName);
    }

    public bool IsPrefabExist(string oldName)
    {
        return mCache.ContainsKey(oldName);
    }

    GameObject GetPrefab(string oldName)
    {
        return mCache.ContainsKey(oldName) ? mCache[oldName] : null;
    }

    public bool HasPrefab(string oldName)
    {
        return mCache.ContainsKey(oldName);
    }

    public bool isMali { get; private set; }

    void Awake()
    {
        foreach ( AqBuildingRegistryEntry entry in buildingsRegistry )
        {
            // Dictionary.Add throws on a repeated OldName, so a duplicate name in the registry
            // stops Awake at that entry.
            mCache.Add(entry.OldName, entry.BuildingPrefab);
        }

        // Case-insensitive substring test on the GPU name that the device reports.
        isMali = SystemInfo.graphicsDeviceName.ToLower().Contains("mali");
    }

    void Spawn(GameObject prefab, out GameObject goSpawned, out GameObject goSpawnedRoot, out AqBuilding aqBuildingComponent)
    {
        goSpawned = Instantiate(prefab.gameObject);

        aqBuildingComponent = goSpawned.GetComponent<AqBuilding>();
        
        goSpawnedRoot = new GameObject(string.Format("root_{0}", goSpawned.name), typeof(AqBuildingRoot));
        
        var scriptRoot = goSpawnedRoot.GetComponent<AqBuildingRoot>();

        // The root takes the building's pose before parenting, so the building ends at zero local
        // offset and rotation under it; Unity keeps the world pose when the parent is set.
        goSpawnedRoot.transform.position = goSpawned.transform.position;
        goSpawnedRoot.transform.rotation = goSpawned.transform.rotation;
        
        goSpawned.transform.parent = goSpawnedRoot.transform;

        // Runs after the parenting, so both sides see the final hierarchy: the building is given
        // its root first, then the root is given the building.
        aqBuildingComponent.InitAfterSpawn(goSpawnedRoot, scriptRoot);
        scriptRoot.InitAfterSpawn(aqBuildingComponent);
    }

    /// <summary>
    /// Returns null when the name is not in the cache. A building flagged NewScafolding starts with
    /// its Scaffolding animator parameter set to 0.
    /// </summary>
    public AqBuilding SpawnBuilding(string name)
    {
        AqBuilding ab = null;

        GameObject prefab = GetPrefab(name);

        if ( prefab != null )
        {
            GameObject goSpawned = null, goSpawnedRoot;
            Spawn(prefab, out goSpawned, out goSpawnedRoot, out ab);
        }  
        
        if (ab != null && ab.NewScafolding )
        {
            ab.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Scaffolding, 0);
        }

        return ab;
    }

    public Vector2dInt GetBuildingSize(string name)
    {
        // Roads get a fixed 1x1 size without a prefab lookup; the match ignores case, so "Road"
        // also counts.
        if (name.ToLower() == "road")  //HARDCODE
        {
            return new Vector2dInt(1, 1);
        }

        var prefab = GetPrefab(name);

        // Unlike SpawnBuilding, an unknown name here throws instead of returning null.
        if (prefab == null)
        {
            throw new System.Exception("Building prefab not found: " + name);
        }

        return prefab.GetComponent<AqBuilding>().Size;
    }
}
