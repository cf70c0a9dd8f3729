/*
 * Spawns a building as a child of this object at Start, then fits it inside the sliced sprite's
 * collider bounds every frame.
 */
using UnityEngine;

public class TestObject : MonoBehaviour 
{
    private tk2dSlicedSprite cachedSprite;

    private AqBuilding building;

    private void Start()
    {
        cachedSprite = gameObject.GetComponent<tk2dSlicedSprite>();

        building = AqBuildingsManager.Instance.SpawnBuilding("residential_house_1");        
        building.RootGameObject.transform.parent = transform;
    }

	void Update () 
	{
        // Depends on Start having cached the sprite and spawned the building.
        building.EncapsulateInsideBounds(cachedSprite.boxCollider.bounds);
	}
}
