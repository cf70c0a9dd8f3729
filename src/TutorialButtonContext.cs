using UnityEngine;

/// <summary>
///     Some game scene can change scene after button pressed.
///     This behavoiur added to this button changes user's step when pressed.
///     If you don't want step to change on some button, just set StepIncrement to 0.
///     This behaviour also disables button if it isn't at active step.
///     If you don't want button disabling set activeStep to 0.
/// </summary>
public class TutorialButtonContext : MonoBehaviour
{
	/// <summary>
	/// The Tooltip strings are what the inspector shows and state the rules for 0 and non-positive
	/// values.
	/// </summary>
	[Tooltip("Step index in which the button is active. 0 - as always active")] public int activeStep;

	public bool isButtonEnabled = true;

	[Tooltip("Tutorial step delta after the button press. <=0 - do not change step")] public int stepIncrement;
}
