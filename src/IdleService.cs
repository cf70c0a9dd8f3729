// Tracks how long the player has not touched the screen; SceneControl resets it on every touch.
using UnityEngine;

public class IdleService
{
	readonly SceneControl owner;
	float lastActivity;

	public IdleService(SceneControl owner)
	{
		this.owner = owner;
		lastActivity = Time.realtimeSinceStartup;
	}

	public float idleSeconds { get { return Time.realtimeSinceStartup - lastActivity; } }

	public bool IsIdle(float seconds) { return owner != null && idleSeconds >= seconds; }

	public void Reset()
	{
		lastActivity = Time.realtimeSinceStartup;
	}
}
