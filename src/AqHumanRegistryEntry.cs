/*
 * Serializable registry entry holding a name, a prefab and the AqHuman component read from that
 * prefab. The Prefab setter refreshes the cached component on each assignment. EnsureCached
 * performs the same refresh on demand, for when mPrefab is set without the setter.
 */
using UnityEngine;
using System;

[Serializable]
public class AqHumanRegistryEntry
{
    [SerializeField]
    private string mName;
    [SerializeField]
    private GameObject mPrefab;
    [SerializeField]
    private AqHuman mAqHumanComponent;

    [ExposedProperty]
    public string Name
    {
        get
        {
            return mName;
        }
        set
        {
            mName = value;
        }
    }

    [ExposedProperty]
    public GameObject Prefab
    {
        get
        {
            return mPrefab;
        }
        set
        {
            mPrefab = value;
            // A null prefab clears the cached component, as EnsureCached does.
            mAqHumanComponent = mPrefab != null ? mPrefab.GetComponent<AqHuman>() : null;
        }
    }

    [ExposedProperty]
    public AqHuman AqHumanComponent
    {
        get
        {
            return mAqHumanComponent;
        }
    }

    /// <summary>
    /// Recomputes the serialized cache from mPrefab, because a stored mAqHumanComponent can be
    /// stale if mPrefab was written directly.
    /// </summary>
    public void EnsureCached()
    {
        if (mPrefab != null)
        {
            mAqHumanComponent = mPrefab.GetComponent<AqHuman>();
        }
        else
        {
            mAqHumanComponent = null;
        }
    }
}
