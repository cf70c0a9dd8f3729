/*
 * Reports this scene's tutorial step to analytics on Awake, unless ComixViewed is set.
 */
using UnityEngine;

public class TutorialStepScene : MonoBehaviour
{
	public int step;

	private void Awake()
	{
		if (!GameInfo.ComixViewed)
			Analytics.TutorialStep(step);
	}
}
