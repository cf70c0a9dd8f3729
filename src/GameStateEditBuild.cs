// Edit mode: a tap on a building picks it up to move it (GameStateMoveBuild); back leaves edit mode.
// GameStateEditRoads is the same mode with its own mode value and its own answer to a tap.
using UnityEngine;

public class GameStateEditBuild : GameState
{
	const float TAP_MAX_MOVE = 20f;

	Vector2 touchStart;
	bool touchIsTap;

	public GameStateEditBuild()
	{
	}

	public void BackPressed()
	{
		sceneControl.mainUIController.EnableDisableEditMode();
	}

	protected override void Activate()
	{
		base.Activate();
		ALNOMEX.Log.Trace("=== " + GetType().Name + ".Activate() ===");
		dataCore.currentMode = EditMode;
		Render.Getlayer_Buildings().SelectTile(null);
	}

	protected override void Deactivate()
	{
		ALNOMEX.Log.Trace("=== " + GetType().Name + ".Deactivate() ===");
		base.Deactivate();
	}

	public override void OnTouchBegan(Vector2 touchPos)
	{
		base.OnTouchBegan(touchPos);
		touchStart = touchPos;
		touchIsTap = true;
	}

	public override void OnTouchMoved(Vector2 touchPos)
	{
		base.OnTouchMoved(touchPos);
		if ((touchPos - touchStart).magnitude > TAP_MAX_MOVE)
			touchIsTap = false;
	}

	public override void OnTouchEnded(Vector2 touchPos)
	{
		base.OnTouchEnded(touchPos);
		if (!touchIsTap)
			return;
		touchIsTap = false;
		OnTap();
	}

	protected virtual DataCore.Mode EditMode { get { return DataCore.Mode.EDIT_BUILD; } }

	protected virtual void OnTap()
	{
		// Only the player's own buildings move; quest buildings and garbage stay where they are.
		var building = Render.Getlayer_Buildings().TouchedTile(false) as ITileBuilding;
		if (building == null || building.IsQuestBuilding || building.IsGarbage)
			return;
		GameState.switchTo(new GameStateMoveBuild(building));
	}
}
