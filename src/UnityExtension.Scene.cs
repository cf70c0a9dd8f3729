// Engine-side helpers over the scene's own classes: GUI-to-world points and hint arrows.
using UnityEngine;

public static partial class UnityExtension
{
	// A point of the GUI camera's world as a point of the main camera's world (see Utilities.GuiToWorld).
	public static Vector3 GuiToWorld(this Vector3 guiPos)
	{
		return Utilities.GuiToWorld(guiPos);
	}

	// The tutorial hint arrow beside this object (see Render.MakeArrowForSprite).
	public static GameObject MakeArrowForSprite(this GameObject go, Render.ArrowType arrowType)
	{
		return Render.MakeArrowForSprite(go, arrowType);
	}
}
