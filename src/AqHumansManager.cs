/*
 * Keeps the registry of human prefabs and spawns humans chosen by name, by type flags or by a
 * predicate. A random pick collects the indices of matching registry entries and draws one of them
 * uniformly; a named pick takes the first entry whose Name matches. Spawn instantiates the prefab,
 * initializes it with a name and, on Mali GPUs, swaps every sprite material for the buildings
 * manager's default material. Registry entries are cached in Awake, and again when Instance has to
 * create the manager itself.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class AqHumansManager : AqMonoBehaivourWithCustomInspector
{
    private static AqHumansManager sInstance;
    
    [SerializeField]
    private List<HumansLimitEntry> mHumansLimitRegistry = new List<HumansLimitEntry>();

    [SerializeField]
    private List<AqHumanRegistryEntry> mHumansRegistry = new List<AqHumanRegistryEntry>();
    
    /// <summary>
    /// Looks for an existing manager first; if there is none, creates one on a new GameObject kept
    /// across scene loads, so unlike the buildings manager this never returns null.
    /// </summary>
    public static AqHumansManager Instance
    {
        get
        {
            if ( sInstance == null )
            {
                sInstance = FindObjectOfType<AqHumansManager>();
                
                if (sInstance == null) {
                    sInstance = new GameObject(typeof(AqHumansManager).Name).AddComponent<AqHumansManager>();
                    EnsureHumansRegistryCachedAtGameTime(sInstance.mHumansRegistry);
                    DontDestroyOnLoad(sInstance);
                }
            }

            return sInstance;
        }
    }

    private static void EnsureHumansRegistryCachedAtGameTime(List<AqHumanRegistryEntry> humansRegistry) {
        for (int i = 0, count = humansRegistry.Count; i < count; i++) {
            humansRegistry[i].EnsureCached();
        }
    }


    void Awake() {
        EnsureHumansRegistryCachedAtGameTime(mHumansRegistry);
    }

    [ExposedProperty]
    public List<HumansLimitEntry> HumansLimitRegistry
    {
        get { return mHumansLimitRegistry; }
        set { mHumansLimitRegistry = value; }
    }

    [ExposedProperty]
    public List<AqHumanRegistryEntry> HumansRegistry
    {
        get { return mHumansRegistry; }
        set { mHumansRegistry = value; }
    }

    GameObject GetPrefab(string Name)
    {
        GameObject Prefab = null;

        int index = HumansRegistry.FindIndex(e => e.Name == Name);
        if (index != -1)
        {
            Prefab = HumansRegistry[index].Prefab;
        }

        return Prefab;
    }

    /// <summary>
    /// Returns null when no entry passes the predicate. Random.Range with int bounds excludes the
    /// upper bound, so every matching index is equally likely.
    /// </summary>
    GameObject GetAnyPrefab(Func<AqHuman, bool> validateCandidateFn)
    {
        GameObject goPrefab = null;

        int hrc = mHumansRegistry.Count;
        var hrIndices = new List<int>(hrc);
        foreach ( var hre in mHumansRegistry) {
            if (validateCandidateFn.Invoke(hre.AqHumanComponent))
            {
                hrIndices.Add(mHumansRegistry.IndexOf(hre));
            }
        }

        if ( hrIndices.Count > 0 )
        {
            int randIdx = UnityEngine.Random.Range(0, hrIndices.Count);
            goPrefab = mHumansRegistry[hrIndices[randIdx]].Prefab;
        }

        return goPrefab;
    }

    GameObject GetAnyPrefab(AqHumanTypeEnum typeFlags)
    {
        GameObject goPrefab = null;

        int hrc = mHumansRegistry.Count;
        var hrIndices = new List<int>(hrc);
        for (int i = 0; i < hrc; i++) {
            // An entry qualifies when its type has every bit of typeFlags set, so A|B matches
            // A|B|C but not A alone; flags of 0 match every entry.
            if ((mHumansRegistry[i].AqHumanComponent.SharedData.AqHumanType & typeFlags) == typeFlags) {
                hrIndices.Add(i);
            }
        }

        if ( hrIndices.Count > 0 )
        {
            int randIdx = UnityEngine.Random.Range(0, hrIndices.Count);
            goPrefab = mHumansRegistry[hrIndices[randIdx]].Prefab;
        }

        return goPrefab;
    }

    void Spawn(GameObject prefab, string name, out GameObject goSpawned, out AqHuman aqHumanComponent)
    {
        // Placed at the world origin with no rotation; the prefab's own position and rotation are
        // ignored.
        goSpawned = Instantiate(prefab.gameObject, Vector3.zero, Quaternion.identity); 

        aqHumanComponent = goSpawned.GetComponent<AqHuman>();
        
        aqHumanComponent.InitAfterSpawn(name);
        
        // Mali workaround.

        if ( AqBuildingsManager.Instance.isMali )
        {
            // Reads both the Mali flag and the material from AqBuildingsManager.Instance, so a
            // buildings manager must exist in the scene; inactive children are included.
            var goSprites2D = aqHumanComponent.GetComponentsInChildren<SpriteRenderer>(true);

            foreach (var sprite in goSprites2D)
            {
                sprite.material = AqBuildingsManager.Instance.SpriteDefaultMaterial;
            }
        }
    }

    /// <summary>
    /// Lazy iterator: each AqHuman is fetched only as the sequence is enumerated, and a prefab
    /// without one yields null.
    /// </summary>
    public IEnumerable<AqHuman> AllPrefabs 
    {
        get 
        {
            for ( int i=0, top = mHumansRegistry.Count; i<top; i++ )
            {
                var go = mHumansRegistry[i].Prefab;

                yield return go.GetComponent<AqHuman>();
            }
        }
    }

    /// <summary>
    /// A randomly picked human is initialized with the name "Legacy" rather than a registry name;
    /// returns null when no entry matches.
    /// </summary>
    public AqHuman SpawnAnyHuman(AqHumanTypeEnum humanTypeFlags)
    {
        AqHuman  human = null;

        GameObject prefab = GetAnyPrefab(humanTypeFlags);

        if ( prefab != null )
        {
            GameObject goSpawned = null;
            Spawn(prefab, "Legacy", out goSpawned, out human);
        } 
        
        return human;
    }

    public AqHuman SpawnAnyHuman(Func<AqHuman, bool> validateCandidateFn)
    {
        AqHuman  human = null;

        GameObject prefab = GetAnyPrefab(validateCandidateFn);

        if ( prefab != null )
        {
            GameObject goSpawned = null;
            Spawn(prefab, "Legacy", out goSpawned, out human);
        } 
        
        return human;
    }

    /// <summary>
    /// Returns null when no registry entry has this name; otherwise the name is passed on to the
    /// spawned human.
    /// </summary>
    public AqHuman SpawnHuman(string name)
    {
        AqHuman  human = null;
        
        GameObject prefab = GetPrefab(name);

        if ( prefab != null )
        {   
            GameObject goSpawned = null;
            Spawn(prefab, name, out goSpawned, out human);
        } 
        
        return human;
    }
}
