/*
 * Touch-driven control item with begin, move and end handlers that each take a screen position and
 * return a bool. It also has a transform holder, a z offset, a flag for needing a GUI position,
 * and an unselect call.
 */
using UnityEngine;

public interface IControlItem
{
	Transform transformHolder { get; }
	float addZ { get; }

	bool TouchEnd(Vector2 position);
	bool TouchBegin(Vector2 position);
	bool TouchMove(Vector2 position);

	bool needGuiPos { get; }
	void unselect();
}
