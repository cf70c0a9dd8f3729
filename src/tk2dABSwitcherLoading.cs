/*
 * Loading view driven by tk2dABSwitcher: progress shows and fills an optional bar, and completion
 * hides the listed objects and sets an Animator bool whose name is configurable.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class tk2dABSwitcherLoading : MonoBehaviour {
	public GUIProgressBar progressBar;
	public GameObject[] completeOffObjects;
	public string loadingCompleteParam = "loadingComplete";
	private Animator _animator;

	void Awake() {
		_animator = GetComponent<Animator>();
	}

	public void OnProgress(float progress) {
		if (progressBar != null) {
			progressBar.gameObject.SetActive(true);
			progressBar.setValue(progress);
		}
	}

	public void OnLoadingComplete() {
		foreach (var go in completeOffObjects)
			go.SetActive(false);
		_animator.SetBool(loadingCompleteParam, true);
	}
}
