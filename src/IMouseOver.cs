/*
 * Receives mouse enter and leave notifications with an optional string parameter that defaults to
 * null.
 */
using UnityEngine;

public interface IMouseOver
{
	void OnMouseOver(string param = null);
	void OnMouseOut(string param = null);
}
