/*
 * Gives the OSX implementation its own callback-handling game object type.
 */
namespace Facebook.Unity.Editor
{
	using UnityEngine;

	internal class OSXFacebookGameObject : FacebookGameObject
	{
	}
}
