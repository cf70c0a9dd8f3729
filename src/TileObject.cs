/*
 * Base tile object holding a map position, a size and a type tag.
 */
using UnityEngine;

public class TileObject : ITileObject 
{

	protected eTileObjectType tileType ;
	protected Vector2 position = Vector2.zero ;
	private Vector2 size = Vector2.zero ;
	public   TileObject ()
	{
	}

    public enum eTileObjectType
    {
        Generic=0,   //TileObject
	    Sprite=1  ,  //TileSprite
		Pickup=2   ,   //TilePickup
	    Building=3 ,    //TileBuilding
	    Territory=4,    //TileTerrytory
		/// <summary>
		/// Human takes the implicit value 5.
		/// </summary>
		Human 		// AqHuman
    };

    public virtual Vector2 Position { get { return position; } set { position = value; } }

    public Vector2 Size { get { return size; } set { size = value; } }

	/// <summary>
	/// tileType is never assigned here, so it reads Generic unless a derived class sets it.
	/// </summary>
	public eTileObjectType TileType { get { return tileType; } }
	
}
