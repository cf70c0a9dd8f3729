/*
 * Blinks a tk2d sprite by driving its alpha with a cosine wave for blinkCount periods, then leaves
 * it fully opaque; each blinkAndOn call restarts the blink.
 */
using UnityEngine;
using System.Collections;

public class SpriteBlinkAndOnOff : MonoBehaviour
{
	tk2dBaseSprite sprite;
	float timeToStop;

	public float period = 2.5f;
	public int  blinkCount = 1;

	void Awake()
	{
		sprite = GetComponent<tk2dBaseSprite>();
	}

	float startTime;

	Color targetColor;

	public void blinkAndOn()
	{
		StopAllCoroutines();
		targetColor = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1);
		timeToStop = period * blinkCount + Time.time;
		startTime = Time.time;
		
		StartCoroutine("spriteBlink");

	}


	private IEnumerator spriteBlink()
	{
		while(Time.time < timeToStop)
		{
			yield return new WaitForEndOfFrame();
			// One cycle per period: alpha is 1 at the start, 0.5 at a quarter period, 0 at half,
			// and 1 again at a full period.
			float alpha = Mathf.Sin(((Time.time - startTime) / period * 2f + 0.5f) * Mathf.PI) * 0.5f + 0.5f;
			sprite.color = new Color(targetColor.r, targetColor.g, targetColor.b, alpha);
		}

		sprite.color = targetColor;

		StopAllCoroutines();
	}
}
