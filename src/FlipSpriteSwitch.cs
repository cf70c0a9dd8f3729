// The game's two-state HUD switch: state shows the "on" sprite object or the "off" one.
using UnityEngine;

public class FlipSpriteSwitch : MonoBehaviour
{
	public GameObject spriteOn;
	public GameObject spriteOff;

	bool on;

	public bool state
	{
		get { return on; }
		set
		{
			on = value;
			if (spriteOn != null)
				spriteOn.SetActive(on);
			if (spriteOff != null)
				spriteOff.SetActive(!on);
		}
	}
}
