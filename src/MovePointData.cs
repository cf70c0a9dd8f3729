/*
 * Builds one animation waypoint from a key/value table holding position, duration, delay and an
 * ease type.
 */
using System.Collections;
using System.Globalization;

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
	/// Absent fields stay 0. Values are parsed with the invariant culture's decimal separator.
	/// </summary>
	public static MovePointData ParseMovePoint(Hashtable plist)
	{
		MovePointData movePoint;

		movePoint = new MovePointData();
		
		if (plist.ContainsKey("x"))
		{
			// The value is converted to text with the invariant culture before parsing, so both a
			// boxed float and text like "1.5" give 1.5. Non-numeric text throws FormatException.
			movePoint.x = float.Parse(System.Convert.ToString(plist["x"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}
		
		if (plist.ContainsKey("y"))
		{
			movePoint.y = float.Parse(System.Convert.ToString(plist["y"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}
		
		if (plist.ContainsKey("duration"))
		{
			movePoint.duration = float.Parse(System.Convert.ToString(plist["duration"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}
		
		if (plist.ContainsKey("delay"))
		{
			movePoint.delay = float.Parse(System.Convert.ToString(plist["delay"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}
		
		if (plist.ContainsKey("ease"))
		{
			// Any ease value gives LINEAR, which is also the default when the key is absent, so
			// ease is LINEAR in every case.
			movePoint.ease = MovePointData.eEaseType.LINEAR;
		}
		return movePoint;
	}
}
