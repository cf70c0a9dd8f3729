/*
 * Serializable record pairing an OldName string with a building prefab.
 */
using UnityEngine;
using System;

[Serializable]
public class AqBuildingRegistryEntry
{
    public string OldName;
    public GameObject BuildingPrefab;
}
