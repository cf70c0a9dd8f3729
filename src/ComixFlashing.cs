/*
 * Fades the alpha of 2D Toolkit sprites and text meshes over time and keeps their RGB as it is.
 * Start collects these components once, from flashingObject if it is set or from this object
 * otherwise, and walks the whole child hierarchy. Each Update works out one alpha from the chosen
 * wave shape, the time plus phase, and the period, then writes it to every collected component.
 * The random shapes keep a start time and pick a new period after each cycle.
 */
using UnityEngine;
using System;
public class ComixFlashing : MonoBehaviour
{
	public FlashType flashType;
	public float period=1;
	public float flashAlphaFrom;
	public float flashAlphaTo=1;
	public float ratio=1;
	public float phase;
	private int visitedObjectCount=0;
	private System.Collections.Generic.List<tk2dBaseSprite> sprites;
	private System.Collections.Generic.List<tk2dTextMesh> textMeshes;
	private float randomPeriodCounter;
	private float randomMaxPeriod;
	
	public GameObject flashingObject;
	
	void Start()
	{
		if(flashType==FlashType.random || flashType==FlashType.squareRandom)
		{
			randomPeriodCounter=Time.time;
			// The period set in the inspector becomes the ceiling, and Update later replaces
			// period with a random value between 0 and this ceiling.
			randomMaxPeriod=period;
		}
		sprites= new System.Collections.Generic.List<tk2dBaseSprite>();
		textMeshes= new System.Collections.Generic.List<tk2dTextMesh>();
		
		// With period 0 nothing is collected, so Update changes no colour.
		if(period!=0)
		{
			if(flashingObject==null)
			{
				AddSiblingsToList(gameObject);
			}
			else
			{
				AddSiblingsToList(flashingObject);
			}
		}
	}
	
	private void AddSiblingsToList(GameObject go)
	{
		visitedObjectCount++;
		// Counts every object visited across the whole walk, not depth, so once 100 objects are
		// reached the rest are skipped.
		if(visitedObjectCount >100)
		{
			ALNOMEX.Log.Trace("ERROR: recursion infinite for:"+go.name);
			return;
		}
		tk2dBaseSprite sprite=go.GetComponent<tk2dBaseSprite>();
		// An object that holds a sprite is not also checked for a text mesh.
		if(sprite!=null)
		{
			sprites.Add(sprite);
		}
		else
		{
			tk2dTextMesh tm=go.GetComponent<tk2dTextMesh>();
			if(tm!=null)
			{
				textMeshes.Add(tm);
			}
		}
		foreach(Transform child in go.transform)
		{
			if(child.gameObject!=null)
			{
				AddSiblingsToList(child.gameObject);
			}
		}
	}
	
	void Update ()
	{
		float alpha=0f;
		float t=Time.time + phase;
		switch(flashType)
		{
			case FlashType.sine:
				alpha=Mathf.Lerp(flashAlphaFrom,flashAlphaTo, (Mathf.Sin(t * Mathf.PI * 2 / period) + 1) / 2);
				break;
			case FlashType.square:
				// The fractional part of t/period rounds to 0 in the first half of each cycle and
				// to 1 in the second; with period 2 and t 1.2 it gives 0.6, which rounds to 1, so
				// alpha is flashAlphaTo.
				alpha=Mathf.Lerp(flashAlphaFrom,flashAlphaTo, Mathf.Round(t/period-Mathf.Floor(t/period)));
				break;
			case FlashType.backSaw:
				alpha=Mathf.Lerp(flashAlphaFrom,flashAlphaTo, t/period-Mathf.Floor(t/period));
				break;
			case FlashType.modSine:
				alpha=Mathf.Lerp(flashAlphaFrom,flashAlphaTo,Mathf.Abs(Mathf.Sin(t * Mathf.PI/ period) + 1) / 2);
				break;
			case FlashType.squareRandom:
				// Rounding elapsed*ratio/period switches from 0 to 1 once the elapsed time passes
				// period/(2*ratio), and the result is then inverted by 1 minus.
				alpha=1-Mathf.Lerp(flashAlphaFrom, flashAlphaTo, Mathf.Clamp(Mathf.Round((t-randomPeriodCounter)*ratio/period),0,1));
				if(t > randomPeriodCounter+period)
				{
					period=UnityEngine.Random.value*randomMaxPeriod;
					randomPeriodCounter=t;
				}	
				break;
			case FlashType.random:
				alpha=Mathf.Lerp(flashAlphaFrom,flashAlphaTo,Mathf.Abs(Mathf.Sin((t-randomPeriodCounter) * Mathf.PI/ period)+1)/2);
				if(t > randomPeriodCounter+period)
				{
					period=UnityEngine.Random.value*randomMaxPeriod;
					randomPeriodCounter=t;
				}	
				break;
				
		}
		for(int i=0;i!=sprites.Count;i++)
		{
			tk2dBaseSprite sprite= sprites[i];
			sprite.color=new Color(sprite.color.r,sprite.color.g,sprite.color.b,alpha);
		}
		
		for(int i=0;i!=textMeshes.Count;i++)
		{
			tk2dTextMesh tm= textMeshes[i];
			tm.color=new Color(tm.color.r,tm.color.g,tm.color.b,alpha);
			// The new colour takes effect on a text mesh only after Commit.
			tm.Commit();
		}
	}
}
