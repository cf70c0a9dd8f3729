/*
 * Contract for an on-screen action icon that raises an event when pressed and is refreshed with
 * the time left and the total time.
 */
using System;
using UnityEngine;

public interface IActionIcon
{
	event Action OnIconPressed;

	GameObject gameObject { get; }
	void UpdateIcon(float timeLeft, float totalTime);
}
