/*
 * Builds a charID-to-prefab lookup from the inspector-filled registr array when the component
 * wakes. A static accessor returns null before Awake, after OnDestroy, or for an unknown ID.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharactersPrefabsEntry
{
    public string charID;
    public GameObject prefab;
}

public class CharactersPrefabs : MonoBehaviour {
    public static CharactersPrefabs instance { get; private set; }

    [SerializeField]
    protected CharactersPrefabsEntry[] registr;

    private Dictionary<string, GameObject> prefabs;

    void Awake()
    {
        instance = this;
        prefabs = new Dictionary<string,GameObject>();
        for(int entryIndex=0, entriesCount=registr.Length;entryIndex<entriesCount;entryIndex++)
        {
            // Dictionary.Add throws on a repeated or null charID, so every registr entry needs a
            // distinct non-null ID or Awake stops partway.
            prefabs.Add(registr[entryIndex].charID,registr[entryIndex].prefab);
        }
    }

    public static GameObject GetCharacterPrefab(string charID)
    {
        if (instance != null && instance.prefabs.ContainsKey(charID))
        { 
            return instance.prefabs[charID];
        }
        else
        {
            return  null;
        }
    }

    void OnDestroy()
    {
        instance = null;
    }
}
