/*
 * Shows one UFO cargo bay. SetState maps each BayState to an Animator integer and to which of
 * three containers (closed, off, on) is visible. The Show methods place copies of effect objects
 * under fixed parent objects. Each copy is created once per bay and then reused, so later Show
 * calls only reactivate it. Start re-applies whatever state was assigned before the object
 * started.
 */
using UnityEngine;

public class GUIUFOCargoBay : MonoBehaviour
{
	public enum BayState
	{
		Closed,
		ReadyToOpen,
		PrizeReady,
		Process,
		ReadyToLoad,
		Complete,
	}

	public enum BaloonAnimState
	{
		SetToReadyToUnlock,
		OpenBayAndPrizeReady,
		GetPrizeAndSetToInProgress,
		SetToReadyToLoad,
		/// <summary>
		/// These values are sent as the Animator's "StateIndex" integer, so the controller's
		/// conditions must use the same numbers (0 to 3, then 10). Renumbering them changes which
		/// animation plays.
		/// </summary>
		SetToComplete = 10
	};

	public int id;
	public GameObject contClosed; //! visible when no quest
	public GameObject contOff;    //! visible when in progress 
	public GameObject contOn;     //! visible when complete

	// both parent and instance GameObjects needed for FX (to place local copies as child of parent)
	[HideInInspector]
	public GameObject stateReadyToUnlockFXInstance;
	[HideInInspector]
	public GameObject bubblesFXInstance; // appear supporting to stateReadyToUnlock
	[HideInInspector]
	public GameObject inProgressFXInstance;
	[HideInInspector]
	public GameObject readyToLoadFXInstance;
	[HideInInspector]
	public GameObject prizeReadyFXInstance;
	[HideInInspector]
	public GameObject openFXInstance;

	public GameObject stateReadyToUnlockParent;
	public GameObject stateInProgressParent;
	public GameObject stateReadyToLoadParent;
	public GameObject statePrizeReadyParent;
	public GameObject openFXParent;

	private const float FIREWORKS_DURATION = 3.0f;

	public BayState state { get; set; }

	Animator bayAnimator;

	GameObject localBubbles;
	GameObject localInProgress;
	GameObject localReadyToUnlock;
	GameObject localReadyToLoad;
	GameObject localPrizeReady;
	GameObject localOpenFX;

	[HideInInspector]
	public Poly2DButton btn;

	void Start()
	{
		SetState(state);
	}

	public void SetState(BayState st)
	{
		// Each state picks one animator target, and Closed and Complete share SetToComplete (10).
		if (st == BayState.Process) {
			SetAnimatorTo(BaloonAnimState.GetPrizeAndSetToInProgress);
		}
		else if (st == BayState.ReadyToOpen) {
			SetAnimatorTo(BaloonAnimState.SetToReadyToUnlock);
		}
		else if (st == BayState.ReadyToLoad) {
			SetAnimatorTo(BaloonAnimState.SetToReadyToLoad);
		}
		else if (st == BayState.PrizeReady) {
			SetAnimatorTo(BaloonAnimState.OpenBayAndPrizeReady);
		}

		if (st == BayState.Complete || st == BayState.Closed) {
			SetAnimatorTo(BaloonAnimState.SetToComplete);
		}

		// Closed and ReadyToOpen show contClosed. Process, PrizeReady and ReadyToLoad show
		// contOff. Only Complete shows contOn, so exactly one container is active for any state.
		this.state = st;
		contOn.SetActive(st == BayState.Complete);
		contOff.SetActive(st == BayState.Process || st == BayState.PrizeReady || st == BayState.ReadyToLoad);
		contClosed.SetActive(st == BayState.Closed || st == BayState.ReadyToOpen);
	}

	public void SetAnimatorTo(BaloonAnimState st)
	{
		if (bayAnimator == null) {
			bayAnimator = GetComponent<Animator>();
		}

		// The Animator is looked up once and cached. If it is absent or not yet initialized, the
		// request is dropped rather than queued, so Start's call to SetState re-sends the stored
		// state.
		if (bayAnimator != null && bayAnimator.isInitialized) {
			bayAnimator.SetInteger("StateIndex", (int)st);
		}
	}

	public void ShowFireWorks(GameObject fw)
	{
		var fireWorks = GameObject.Instantiate(fw);
		fireWorks.transform.parent = this.transform;
		// The copy sits at this bay's origin but keeps the template's own local z. It is destroyed
		// after FIREWORKS_DURATION (3 seconds).
		fireWorks.transform.localPosition = (Vector3.zero) + new Vector3(0, 0, fw.transform.localPosition.z);
		fireWorks.SetActive(true);
		Timer.Delay(FIREWORKS_DURATION, () => { Destroy(fireWorks); });
	}

	public void ShowReadyToUnlock()
	{
		localReadyToUnlock = GetObjectLocalCopy(stateReadyToUnlockFXInstance, localReadyToUnlock, stateReadyToUnlockParent.transform);
		localReadyToUnlock.SetActive(true);
	}

	public void ShowBubbles()
	{
		localBubbles = GetObjectLocalCopy(bubblesFXInstance, localBubbles, stateReadyToUnlockParent.transform);
		localBubbles.SetActive(true);
	}

	public void ShowInProgress()
	{
		localInProgress = GetObjectLocalCopy(inProgressFXInstance, localInProgress, stateInProgressParent.transform);
		localInProgress.SetActive(true);
	}

	public void HideInProgress()
	{
		// Hiding keeps the copy alive so ShowInProgress can reactivate it later.
		if (localInProgress != null) {
			localInProgress.SetActive(false);
		}
	}

	public void ShowReadyToLoad()
	{
		localReadyToLoad = GetObjectLocalCopy(readyToLoadFXInstance, localReadyToLoad, stateReadyToLoadParent.transform);
		localReadyToLoad.SetActive(true);
	}

	public void ShowPrizeReady()
	{
		localPrizeReady = GetObjectLocalCopy(prizeReadyFXInstance, localPrizeReady, statePrizeReadyParent.transform);
		localPrizeReady.SetActive(true);
	}

	public void ShowOpenFX()
	{
		localOpenFX = GetObjectLocalCopy(openFXInstance, localOpenFX, openFXParent.transform);
		localOpenFX.SetActive(true);
	}


	GameObject GetObjectLocalCopy(GameObject instanceGo, GameObject localGo, Transform parentTransform)
	{
		// A copy is created only when the cached field is null. Callers store the returned object
		// back into that field, so the field acts as the cache. The copy's local z is taken from
		// the parent's own localPosition.z: a parent at local z -0.5 puts the copy at local z -0.5
		// under it.
		if ( localGo == null ) {
			localGo = GameObject.Instantiate(instanceGo);
			localGo.transform.parent = parentTransform;
			localGo.transform.localPosition = (Vector3.zero) + new Vector3(0, 0, parentTransform.localPosition.z);
		} 
		return localGo;
	}

}
