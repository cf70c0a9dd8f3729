/*
 * Sets the attached Animator's speed to zero, freezing playback; the float argument is ignored.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationEvents : MonoBehaviour {

	public AnimationEvents () {}

	private void AnimationPause(float param){
		Animator anim = GetComponent<Animator>();
		if(anim)
			anim.speed = 0.0f;
	}
}
