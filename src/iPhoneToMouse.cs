// The game's input shim: the first touches of the engine's Input seen as iPhone-style touches (Began, Moved, Ended).
using UnityEngine;

public static class iPhoneToMouse
{
	public struct pos
	{
		public Vector2 position;
		public iPhoneTouchPhase phase;
		public int fingerId;
	}

	public static int touchCount
	{
		get { return Input.touchCount; }
	}

	// A held finger counts as moving, as a held mouse button does; a cancelled touch ends like a lifted one.
	public static pos GetTouch(int index)
	{
		Touch touch = Input.GetTouch(index);
		var result = new pos { position = touch.position, fingerId = touch.fingerId };
		switch (touch.phase)
		{
		case TouchPhase.Began:
			result.phase = iPhoneTouchPhase.Began;
			break;
		case TouchPhase.Ended:
		case TouchPhase.Canceled:
			result.phase = iPhoneTouchPhase.Ended;
			break;
		default:
			result.phase = iPhoneTouchPhase.Moved;
			break;
		}
		return result;
	}
}
