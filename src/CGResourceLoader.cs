// The game's loader of the assets that ship with the build, by name (the engine's Resources).
using UnityEngine;

public static class CGResourceLoader
{
	// Null when nothing holds the name; callers check for it.
	public static Object Load(string name)
	{
		return Resources.Load(name);
	}
}
