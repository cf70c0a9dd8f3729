/*
 * Animates a text mesh counting up from the number it shows to a new one. ShowNumber parses the
 * current text as the start value. If the value does not rise, it writes the target at once;
 * otherwise it starts a coroutine that waits, interpolates each frame and ends on the exact
 * target.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(tk2dTextMesh))]
public class tk2dTextMeshEffect : MonoBehaviour
{
	private tk2dTextMesh TextRef;
	private int DestValue;
	private int StartValue;
	private const float DEFAULT_EFFECT_TIME = 1.0f;
	public const float PAUSE_BEFORE_EFFECT = 0.75f;

	private float Alpha;
	private float Delta;
	private float EffectTime = DEFAULT_EFFECT_TIME;

	private void Awake()
	{
		this.TextRef = gameObject.GetComponent<tk2dTextMesh>();
	}

	public void SetText(object textObject)
	{
		Utilities.setText( TextRef, textObject);
	}
	
	public bool ShowNumber(int Value, string additionalSymbols = "")
	{
		DestValue = Value;
		StartValue = 0;
		
		try
		{
            string text = TextRef.text;
            if  ( ! additionalSymbols.IsNullOrEmpty() ) {
                text = text.Replace(additionalSymbols, string.Empty);
            }
            // If parsing fails, the exception is reported and StartValue stays 0, so the count
            // runs up from zero.
            StartValue = UiStringConverter.FromStringInt(text);
		}
		catch (Exception ex)
		{
			ALNOMEX.Log.ReportException(ex, false);
		}


		Delta = DestValue - StartValue;

		// Gains of 1 to 9 take 0.1 s per step, e.g. a gain of 4 takes 0.4 s; larger gains take one
		// second. Returns true only when the animation runs.
		if (Delta <= 0)
		{
            Utilities.setText(TextRef, string.Concat(UiStringConverter.ToString(DestValue), additionalSymbols) );
		}
		else if (Delta <= 9)
		{
			Alpha = 0.0f;
			EffectTime = 0.1f * Delta;
			StartCoroutine(UpdateTextRoutine(additionalSymbols));
		}
		else
		{
			Alpha = 0.0f;
			EffectTime = DEFAULT_EFFECT_TIME;
			StartCoroutine(UpdateTextRoutine(additionalSymbols));
		}
		
		return Delta > 0;
	}

	private IEnumerator UpdateTextRoutine(string additionalSymbols)
	{
		yield return new WaitForSeconds(PAUSE_BEFORE_EFFECT);

		do
		{
			// Truncated to int: counting from 100 to 150, Alpha 0.5 shows 125.
			float cVal = StartValue + Delta * Alpha;

            Utilities.setText(TextRef, string.Concat(UiStringConverter.ToString((int)cVal), additionalSymbols) );

            Alpha += Time.deltaTime / EffectTime;

			yield return new WaitForEndOfFrame();
		}
		while (Alpha <= 1.0f);
        
        // The last interpolated frame can fall short of the target, so the exact value is written
        // at the end.
        Utilities.setText(TextRef, string.Concat(UiStringConverter.ToString(DestValue), additionalSymbols) );
	}
}
