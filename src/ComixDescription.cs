/*
 * Holds inspector data for a comic: the characters shown and which side each sits on, animations,
 * a prefix, the main Animator and a start delay. The character and alignment arrays use
 * ShowInternalComix's enums, not the ones declared here.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComixDescription : MonoBehaviour
{
	public enum charNames
	{
		capitan01, capitan02, capitan03,
		prof_01, prof_02, prof_03,
		lana01, lana02, lana03,
		jones01,robot01,
		fish_builder_01_phone, fish_chief_01_phone,
		fish_cook_01_phone, fish_major_01_phone, fish_major_02_phone,
		fish_manager_01_phone, fish_manager_02_phone, fish_poet_01_phone, fish_poet_02_phone,
		fish_warchief_01_phone
	}
	public enum alignType{
		right,left
	}
	public ShowInternalComix.charNames[] chars;
	public ShowInternalComix.alignType[] charsAlign;
	public List<Animation> animations;
	public string prefix;
	public Animator mainAnimator;
	public float secondsWaitForStart = 1;
}
