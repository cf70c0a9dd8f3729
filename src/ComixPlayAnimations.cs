/*
 * Plays two sets of legacy Animation components and can trigger a fade on a SpriteFadeInOut: one
 * set when the next key is pressed, the other when the camera stops. Each moment has its own list
 * and fade choice.
 */
using UnityEngine;
public class ComixPlayAnimations : MonoBehaviour
{
	public enum fadeInOutType
	{
		NONE, FADE_IN, FADE_OUT
	};

	public Animation[] onNextKeyAnimations;
	public Animation[] onCameraStopAnimations;
	public bool textOnBottom = true;

	public SpriteFadeInOut fader;
	public fadeInOutType onNextButton;
	public fadeInOutType onCameraStop;

	public float animationTime;
	
	public void playAnimationsOnNextKey()
	{
		foreach (var anim in this.onNextKeyAnimations)
		{
			anim.Play();
		}

		// Without an assigned fader, only the animations play.
		if (fader != null)
		{
			switch (this.onNextButton)
			{
			case fadeInOutType.FADE_IN:
				this.fader.fadeIn ();
				break;
			case fadeInOutType.FADE_OUT:
				this.fader.fadeOut ();
				break;
			}
		}
	}

	public void playAnimationsOnCameraStop()
	{
		foreach (var anim in this.onCameraStopAnimations)
		{
			anim.Play();

		}

		// NONE matches no case, so no fade is started.
		switch (this.onCameraStop)
		{
		case fadeInOutType.FADE_IN:
			this.fader.fadeIn ();
				break;
		case fadeInOutType.FADE_OUT:
			this.fader.fadeOut ();
				break;
		}
	}
}
