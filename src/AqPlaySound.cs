/*
 * Plays the selected sound each time this component becomes enabled.
 */
using UnityEngine;

public class AqPlaySound : MonoBehaviour 
{
    public AudioManager.SoundID soundId;

	void OnEnable ()
	{
		AudioManager.PlaySound( soundId, 1 );
	}
}
