/*
 * Moves this object's local position back and forth around where it stood at Start, with separate
 * wave shapes for X and Y. Each Update works out an offset between minus and plus half of each
 * axis amplitude and adds it to the stored position, while Z stays fixed. The random shapes keep a
 * start time for each axis and use the inspector period as the ceiling for the random periods
 * picked after each cycle. Reset runs Start again, so the current position becomes the new centre.
 */
using UnityEngine;

public class ComixOscillator : MonoBehaviour
{
	public enum OscillationType
	{
		sine, modSine, square, squareRandom, random
	 }

	public OscillationType oscillationXType;
	public float ratio;
	public float amplitudeX;
	public float phaseX;

	public OscillationType oscillationYType;
	public float amplitudeY;
	public float phaseY;
	
	public float periodX=1;
	public float periodY=1;
	private float randomPeriodXCounter;
	private float randomMaxPeriodX;
	
	private float randomPeriodYCounter;
	private float randomMaxPeriodY;
	
	private Vector3 initialPos;
	
	private float x;
	private float y;
	// Use this for initialization
	void Start ()
	{
		initialPos=transform.localPosition;
		if(oscillationXType==OscillationType.random || oscillationXType==OscillationType.squareRandom)
		{
			randomPeriodXCounter=Time.time;
			randomMaxPeriodX=periodX;
		}
		
		if(oscillationYType==OscillationType.random || oscillationYType==OscillationType.squareRandom)
		{
			randomPeriodYCounter=Time.time;
			randomMaxPeriodY=periodY;
		}
	}

	/// <summary>
	/// Start copies periodX and periodY into the ceilings again, so a Reset made after a random
	/// period was picked uses that period as the new ceiling.
	/// </summary>
	public void Reset()
	{
		this.Start ();
	}
		
	// Update is called once per frame
	void Update ()
	{
		switch(oscillationXType)
		{
		case OscillationType.sine:
			// With amplitudeX 4, periodX 2, phaseX 0 and time 0.5, sin(π/2)=1 gives a factor of 1
			// and x=+2, while phaseX is divided by π before it is added to the angle.
			x=Mathf.Lerp(-amplitudeX/2,+amplitudeX/2, (Mathf.Sin(Time.time * Mathf.PI * 2 / periodX+phaseX/Mathf.PI) + 1) / 2);
				break;
		case OscillationType.square:
			x=Mathf.Lerp(-amplitudeX/2,+amplitudeX/2, Mathf.Round(Time.time/periodX-Mathf.Floor(Time.time/periodX)));
			break;
		case OscillationType.squareRandom:
			// ratio has no default, so at 0 the factor stays 0 and x holds at -amplitudeX/2, while
			// with ratio 1 it flips to +amplitudeX/2 after half the period.
			x=Mathf.Lerp(-amplitudeX/2,+amplitudeX/2, Mathf.Clamp(Mathf.Round((Time.time-randomPeriodXCounter)*ratio/periodX),0,1));
			if(Time.time > randomPeriodXCounter+periodX)
			{
				periodX=UnityEngine.Random.value*randomMaxPeriodX;
				randomPeriodXCounter=Time.time;
			}	
			break;
		case OscillationType.modSine:
			// The angle moves by π per period, so a full swing takes 2*periodX.
			x=Mathf.Lerp(-amplitudeX/2,+amplitudeX/2,Mathf.Abs(Mathf.Sin(Time.time * Mathf.PI/periodX+phaseX/Mathf.PI)+1)/2);
			break;
		case OscillationType.random:
			x=Mathf.Lerp(-amplitudeX/2,+amplitudeX/2,Mathf.Abs(Mathf.Sin((Time.time-randomPeriodXCounter) * Mathf.PI/ periodX+phaseX/Mathf.PI)+1)/2);
			if(Time.time > randomPeriodXCounter+periodX)
			{
				periodX=UnityEngine.Random.value*randomMaxPeriodX;
				randomPeriodXCounter=Time.time;
			}	
			break;
		}
		switch(oscillationYType)
		{
		case OscillationType.square:
			y=Mathf.Lerp(-amplitudeY/2,+amplitudeY/2, Mathf.Round(Time.time/periodY-Mathf.Floor(Time.time/periodY)));
			break;
		case OscillationType.squareRandom:
			y=Mathf.Lerp(-amplitudeY/2,+amplitudeY/2, Mathf.Clamp(Mathf.Round((Time.time-randomPeriodYCounter)*ratio/periodY),0,1));
			if(Time.time > randomPeriodYCounter+periodY)
			{
				periodY=UnityEngine.Random.value*randomMaxPeriodY;
				randomPeriodYCounter=Time.time;
			}	
			break;
		case OscillationType.sine:
			y=Mathf.Lerp(-amplitudeY/2,+amplitudeY/2, (Mathf.Sin(Time.time * Mathf.PI * 2 / periodY+phaseY/Mathf.PI) + 1) / 2);
			break;
		case OscillationType.modSine:
			y=Mathf.Lerp(-amplitudeY/2,+amplitudeY/2,Mathf.Abs(Mathf.Sin(Time.time * Mathf.PI/periodY+phaseY/Mathf.PI)+1)/2);
			break;
		case OscillationType.random:
			y=Mathf.Lerp(-amplitudeY/2,+amplitudeY/2,Mathf.Abs(Mathf.Sin((Time.time-randomPeriodYCounter) * Mathf.PI/ periodY)+1)/2);
			if(Time.time > randomPeriodYCounter+periodY)
			{
				periodY=UnityEngine.Random.value*randomMaxPeriodY;
				randomPeriodYCounter=Time.time;
			}	
			break;	
			
		}
		// Offsets are applied to initialPos again each frame rather than added up.
		transform.localPosition=new Vector3(initialPos.x + x, initialPos.y + y,initialPos.z );
	}
}
