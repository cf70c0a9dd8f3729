/*
 * Shows a floating number label that rises, grows and fades, taken from EffectsManager by
 * startTextFlowUp. setText stamps the start time, sizes the background and calls Play, which
 * starts flyAway. flyAway reads that start time each frame and calls Finish after 1.5 seconds.
 */
using System.Collections;
using UnityEngine;

public class TextFlowUp : EffectsManager.BaseEffect


{
	public enum FlowUpType
	{
		NONE,
		COINS,
		XP,
		ECO
	}

	public tk2dTextMesh lbl_text;
	public tk2dBaseSprite icoXP;
	public tk2dBaseSprite icoCoins;
	public tk2dBaseSprite icoEco;
	public tk2dSlicedSprite bg;
	public GameObject plus;
	
	private float timeStartAnimation;
	private const float timeAnimationDuration = 1.5f;
	private const float speed = 0.3f;
	private float currentAlpha;
	
	[HideInInspector]
	public Transform mTransform;
	
	protected override void Awake()
	{
		base.Awake();
		mTransform = transform;
	}

	public override EffectsManager.EffectTypes type { 
		get { return EffectsManager.EffectTypes.TextFlowUp; }
	}

	public void setText(string text)
	{
		Utilities.setText(lbl_text, text);
		timeStartAnimation = Time.time;
		if (Utilities.isDevicePhone()) {
			// The width grows with character count, so "25" on a phone gives 65 + 2*12 = 89.
			bg.dimensions = new Vector2(65 + text.Length * 12, bg.dimensions.y);
		}else{
			bg.dimensions = new Vector2(270 + text.Length * 50, bg.dimensions.y);
		}

		Play();
	}
	
	protected override void Play()
	{
		base.Play();
		StartCoroutine(flyAway());
	}
	
	static public void startTextFlowUp(Vector2 initPos, string text, FlowUpType type = FlowUpType.COINS)
	{
		TextFlowUp item = EffectsManager.instance.StartEffect(EffectsManager.EffectTypes.TextFlowUp) as TextFlowUp;
		
		if (item != null) {
			item.setText(text);
			if (WindowsController.isAnyVisible) {
				item.gameObject.SetLayerRecursively(LayerMask.NameToLayer("messages"));
				// While a window is open, the GUI camera draws the effect, so the world point is
				// sent to screen space and back into that camera's world.
				initPos = SceneControl.Instance.guiCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(initPos));
			} else {
				item.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
			}
			// Shifts left by half the background width in world units to centre the label on
			// initPos; setText must run first so that width is current.
			item.mTransform.position = new Vector3(initPos.x - item.bg.dimensions.x * item.bg.CurrentSprite.texelSize.x * item.bg.scale.x/2, initPos.y, -8);
			item.icoXP.gameObject.SetActive(type == FlowUpType.XP);
			item.icoEco.gameObject.SetActive(type == FlowUpType.ECO);
			item.icoCoins.gameObject.SetActive(type == FlowUpType.COINS);
			// text is parsed as an integer, so it must hold only digits and an optional sign, or
			// int.Parse throws.
			item.plus.SetActive(int.Parse(text) > 0);

		}
	}


	IEnumerator flyAway()
	{
		while(true)
		{
			yield return new WaitForEndOfFrame();
			
			if(Time.time - timeStartAnimation > timeAnimationDuration)
			{
				StopAllCoroutines();
				Finish();
			}else
			{
				// The duration factor cancels, so alpha is the remaining time clamped to 0..1: it
				// stays 1 until 0.5 s, is 0.5 at 1.0 s and 0 at 1.5 s.
				currentAlpha = Mathf.Clamp01((timeAnimationDuration - (Time.time - timeStartAnimation)) * timeAnimationDuration / timeAnimationDuration);

				mTransform.Translate(0, Time.deltaTime * speed, 0);
				// Scale grows linearly from 1 toward 2.5.
				float s = (Time.time - timeStartAnimation) + 1f;
				lbl_text.scale = new Vector3(s, s, s);
				lbl_text.color = new Color(lbl_text.color.r, lbl_text.color.g, lbl_text.color.b, currentAlpha);
				lbl_text.Commit();
			
				bg.color = new Color(1f, 1f, 1f, currentAlpha);
				icoCoins.color = new Color(1f, 1f, 1f, currentAlpha);
				icoXP.color = new Color(1f, 1f, 1f, currentAlpha);
				icoEco.color = new Color(1f, 1f, 1f, currentAlpha);
			}
		}
	}
}
