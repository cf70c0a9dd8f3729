// The game's coin burst: the root of a coin effect whose spline-moved particles fly to the bar; it removes itself once every one of them has finished.
using UnityEngine;

public class coinEffect_00 : MonoBehaviour
{
	int running;

	void Start()
	{
		foreach (PartModule_SplineMovement part in GetComponentsInChildren<PartModule_SplineMovement>())
		{
			running++;
			part.OnFinished += PartFinished;
		}
	}

	void PartFinished(PartModule_SplineMovement part)
	{
		part.OnFinished -= PartFinished;
		if (--running <= 0)
			Destroy(gameObject);
	}
}
