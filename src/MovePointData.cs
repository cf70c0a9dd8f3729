using System.Collections;

using UnityEngine;

using ALNOMEX;

public struct MovePointData
{
	public enum eEaseType
	{
		LINEAR,
	}
	
	public float x;
	public float y;
	public float duration;
	public float delay;
	public eEaseType ease;
	
	/// <summary>
	/// Absent fields stay 0. float.Parse follows the current culture's decimal separator.
	/// </summary>
	public static MovePointData ParseMovePoint(Hashtable plist)
	{
		MovePointData movePoint;

		movePoint = new MovePointData();
		
		if (plist.ContainsKey("x"))
		{
			movePoint.x = float.Parse((plist["x"]).ToString());
		}
		
		if (plist.ContainsKey("y"))
		{
			movePoint.y = float.Parse((plist["y"]).ToString());
		}
		
		if (plist.ContainsKey("duration"))
		{
			movePoint.duration = float.Parse((plist["duration"]).ToString());
		}
		
		if (plist.ContainsKey("delay"))
		{
			movePoint.delay = float.Parse((plist["delay"]).ToString());
		}
		
		if (plist.ContainsKey("ease"))
		{
			// LINEAR is the only ease, so any value present maps to it.
			movePoint.ease = MovePointData.eEaseType.LINEAR;
		}
		return movePoint;
	}
}
