/*
 * Holds inspector-set colors per building category in a static instance assigned in Start; none is
 * fully transparent black.
 */
using UnityEngine;

public class TileLayerBuildingsColors : MonoBehaviour 
{
	public Color flower;
	public Color garbage;
	public Color residence;
	public Color production;
	public Color business;
	public Color decor;
	public Color quest;
	public Color unableToMove;

	public static Color none = new Color32( 0, 0, 0, 0 );
	
	public static TileLayerBuildingsColors instance;
	
	void Start()
	{
		instance = this;
	}
}
