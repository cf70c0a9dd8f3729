/*
 * Bit flags for the buttons an admin window shows. The values combine, so Ok | Support is 5, and
 * None (0) means no button.
 */
using System;

[Flags]
public enum GUIAdminButtons
{
	None = 0,
	Ok = 1,
	Cancle = 2,
	Support = 4
}
