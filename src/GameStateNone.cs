/// <summary>
/// Default state of Game.
/// </summary>
using UnityEngine;


/// <summary>
/// Idle state that only sets the data core mode to NONE on top of the base activation, and
/// overrides no touch handling.
/// </summary>
public class GameStateNone : GameState
{	
	
	public GameStateNone()
	{
	}
	
	protected override void Activate()
	{
		base.Activate();
		ALNOMEX.Log.Trace("=== GameStateNone.Activate() ===");
		dataCore.currentMode = DataCore.Mode.NONE;
    }
	
	protected override void Deactivate() 
	{
		ALNOMEX.Log.Trace("=== GameStateNone.Deactivate() ===");
		base.Deactivate();
    }
}
