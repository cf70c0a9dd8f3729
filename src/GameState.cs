// Base of the game's input states: one state is active at a time and gets the frame update and the touches.
using UnityEngine;

public abstract class GameState
{
	public static GameState active;

	protected SceneControl sceneControl;
	protected DataCore dataCore;

	GUIWndGarbageCollect garbageCollectPopUp;

	protected GameState()
	{
		sceneControl = SceneControl.Instance;
		dataCore = DataCore.Instance;
	}

	// Leaves the active state and enters the new one; returns the state that was left.
	public static GameState switchTo(GameState state)
	{
		GameState previous = active;
		if (previous != null)
			previous.Deactivate();
		active = state;
		if (active != null)
			active.Activate();
		return previous;
	}

	protected virtual void Activate()
	{
		sceneControl = SceneControl.Instance;
		dataCore = DataCore.Instance;
	}

	protected virtual void Deactivate()
	{
		DestroyGarbageCollectPopUp();
	}

	public virtual void OnUpdate() { }
	public virtual void OnFixedUpdate() { }
	public virtual void OnTouchBegan(Vector2 touchPos) { }
	public virtual void OnTouchMoved(Vector2 touchPos) { }
	public virtual void OnTouchEnded(Vector2 touchPos) { }
	public virtual void OnApplicationPause(bool flag) { }
	public virtual void OnApplicationQuit() { }

	// Opens the collect window for a garbage tile; false when the tile is no garbage.
	protected bool TryCollectGarbage(ITileSprite tile)
	{
		if (tile == null || !tile.IsGarbage)
			return false;
		DestroyGarbageCollectPopUp();
		garbageCollectPopUp = Render.Getlayer_Buildings().CollectGarbage(tile);
		return true;
	}

	protected void DestroyGarbageCollectPopUp()
	{
		if (garbageCollectPopUp != null)
			Object.Destroy(garbageCollectPopUp.gameObject);
		garbageCollectPopUp = null;
	}
}
