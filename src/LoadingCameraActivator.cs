/*
 * On Awake, switches on the object assigned as the loading visuals root.
 */
using UnityEngine;

public class LoadingCameraActivator : MonoBehaviour 
{
	public GameObject LoadingVisualsRoot;

	void Awake()
	{
		LoadingVisualsRoot.SetActive(true);
	}
}
