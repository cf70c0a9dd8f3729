// The game's in-game comic: the "Comix" prefab holds it and the comic's scene is put under it; it plays the comic with its camera's ComixShow and, at the end, saves and loads the loading scene, which brings the city back.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShowInternalComix : MonoBehaviour
{
	public enum charNames
	{
		capitan01, capitan02, capitan03,
		prof_01, prof_02, prof_03,
		lana01, lana02, lana03,
		jones01, robot01,
		fish_builder_01_phone, fish_chief_01_phone,
		fish_cook_01_phone, fish_major_01_phone, fish_major_02_phone,
		fish_manager_01_phone, fish_manager_02_phone, fish_poet_01_phone, fish_poet_02_phone,
		fish_warchief_01_phone
	}

	public enum alignType
	{
		right, left
	}

	public List<string> buildInComixNames = new List<string>();
	public string nextScene = "Loading";

	// The comic's scene is put under this object in the frame it is made, so it is looked for at Start.
	void Start()
	{
		Camera cam = GetComponentInChildren<Camera>(true);
		if (cam == null)
		{
			cam = new GameObject("ComixCamera").AddComponent<Camera>();
			cam.gameObject.tag = "MainCamera";
			cam.transform.parent = transform;
		}
		cam.gameObject.SetActive(true);
		cam.enabled = true;
		ComixShow show = cam.GetComponent<ComixShow>() ?? cam.gameObject.AddComponent<ComixShow>();
		ComixDescription description = GetComponentInChildren<ComixDescription>();
		if (description != null)
			show.secondsWaitForStart = description.secondsWaitForStart;
		show.onFinished = Finish;
	}

	void Finish()
	{
		if (SceneControl.Instance != null)
		{
			SceneControl.Instance.SaveState();
			WindowsController.Instance = null;
		}
		SceneManager.LoadScene(nextScene);
	}
}
