/*
 * Contract for a building's floating balloon. It is set up from a BaloonState, with optional
 * forced visibility, and can be shown, hidden or clicked. It exposes its position, a position
 * adjustment and click availability, and can run a typed effect with wait and fix timings.
 */
using UnityEngine;

public interface IBaloon
{
	void Setup(BaloonState state, bool bForceVisible = false);
	void Click();
	void ShowClickEffect ();
	Vector3 position { get; }
	Vector3 positionAjust { get; }
	bool isVisible { get; }
	GameObject gameObject { get; }
	bool canClick { get; }
	void Show(bool show);
	void StartBaloonEffect(BaloonTypeEnum type, float wait, float fix);
}
