// The game's comic driver on the comic's camera: each tap moves the camera on to the next frame; after the last frame the comic ends (by default it is marked viewed and the next scene loads).
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ComixShow : MonoBehaviour
{
	public ComixPlayAnimations[] frames;
	public string nextScene = "Loading";
	public float moveTime = 0.6f;
	public float secondsWaitForStart = 1f;

	public Action onFinished;

	public int currentFrame { get; private set; }
	public bool isCameraMoving { get; private set; }

	bool started;
	bool finished;

	// Without frames set, the frames are those of the scene, in the order of their names.
	void Start()
	{
		if (frames == null || frames.Length == 0)
			frames = FindObjectsOfType<ComixPlayAnimations>().OrderBy(f => f.name, StringComparer.Ordinal).ToArray();
		currentFrame = 0;
		if (frames.Length > 0)
			Place(frames[0].transform.position);
		StartCoroutine(Begin());
	}

	IEnumerator Begin()
	{
		yield return new WaitForSeconds(secondsWaitForStart);
		if (frames.Length > 0)
			frames[0].playAnimationsOnCameraStop();
		started = true;
	}

	void Update()
	{
		if (!started || finished || isCameraMoving)
			return;
		if (iPhoneToMouse.touchCount > 0 && iPhoneToMouse.GetTouch(0).phase == iPhoneTouchPhase.Began)
			Next();
	}

	void Next()
	{
		if (currentFrame < frames.Length)
			frames[currentFrame].playAnimationsOnNextKey();
		if (currentFrame + 1 >= frames.Length)
		{
			Finish();
			return;
		}
		currentFrame++;
		StartCoroutine(MoveTo(frames[currentFrame]));
	}

	IEnumerator MoveTo(ComixPlayAnimations frame)
	{
		isCameraMoving = true;
		Vector3 from = transform.position;
		Vector3 to = frame.transform.position;
		for (float t = 0; t < moveTime; t += Time.deltaTime)
		{
			float k = t / moveTime;
			k = k * k * (3 - 2 * k);
			Place(new Vector3(Mathf.Lerp(from.x, to.x, k), Mathf.Lerp(from.y, to.y, k), 0));
			yield return null;
		}
		Place(to);
		isCameraMoving = false;
		frame.playAnimationsOnCameraStop();
	}

	void Place(Vector3 framePosition)
	{
		transform.position = new Vector3(framePosition.x, framePosition.y, transform.position.z);
	}

	void Finish()
	{
		finished = true;
		if (onFinished != null)
		{
			onFinished();
			return;
		}
		if (!GameInfo.ComixViewed)
		{
			GameInfo.ComixViewed = true;
			Tracker.FirstComixViewed();
		}
		SceneManager.LoadScene(nextScene);
	}
}
