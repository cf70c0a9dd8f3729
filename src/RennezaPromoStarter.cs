/*
 * Starts a promo after a network session begins. It asks the backend whether to show the promo,
 * loads the promo asset bundle, waits for a quiet moment, then starts an ActionValdeTra and
 * presses its icon. The static entry point adds the component to a persistent object or reuses the
 * existing one. The started flag makes repeated calls only log a message. Each waiting step polls
 * once per frame at end of frame.
 */
using System;
using System.Collections;
using ALNOMEX;
using UnityEngine;
using ValdeTra;
using SelnoMex;
using dlc;

public class RennezaPromoStarter : MonoBehaviour
{
	/// <summary>
	/// Seconds that must pass after the session starts before the promo may open.
	/// </summary>
	const float TIME_AFTER_SESSIONSTART = 180f;
	const float TIME_AFTER_USER_INACTIVE = 7f;
	
	float _sessionStartTime;
	bool started;

	public static void StartRennezaPromoChecker() {
		var starter = PersistentGameObject.GetOrAddComponent<RennezaPromoStarter>();
		starter.Init();
	}

	public void Init()
	{
		if (!started) {
			started = true;
			StartCoroutine(WaitForSessionStart());
			ALNOMEX.Log.Trace("OSCARPROMO: waiter: try start promo");
		} else {
			ALNOMEX.Log.Trace("OSCARPROMO: waiter: already started");
		}
	}

	IEnumerator WaitForSessionStart()
	{
		while (!UserNetworkSessionController.IsSessionStarted) {
			yield return new WaitForEndOfFrame();
		}
		
		_sessionStartTime = Time.time;
		
		
		var requestcomplete = false;
		bool promoEnabled = false;
		ActionValdeTra.SlotType promoType = ActionValdeTra.SlotType.egypt;
		// The callback always marks the request complete. The promo is enabled only when the
		// response carries isShown set to true, and a promoid equal to the pirat value selects
		// pirat while any other id selects egypt.
		BackEndRequest.CallWithSession("promos.slots.show", null, (x) => {
			requestcomplete = true;
			if (x.Contains("isShown") && x.GetBoolean("isShown")) {
				var promoId = x.GetInt("promoid");
				promoEnabled = true;
				promoType = promoId == (int)ActionValdeTra.SlotType.pirat ? ActionValdeTra.SlotType.pirat : ActionValdeTra.SlotType.egypt;
			}
		});
		
		while(!requestcomplete) {
			yield return new WaitForEndOfFrame();
		}
		
		if (!promoEnabled) {
			ALNOMEX.Log.Trace("OSCARPROMO: disabled by server");
			// When the server declines, this component removes itself.
			KillSelf();
			yield return null;
		}
		

		AssetBundle promoBundle = null;
		ALNOMEX.Log.Trace("OSCARPROMO: loading bundle...");
		LoadBundles((bundle) => { 
			ALNOMEX.Log.Trace("OSCARPROMO: bundle loaded");
			promoBundle = bundle; 
		});
		// onComplete fires only when both the preload and the load succeed; otherwise this loop
		// keeps waiting.
		while(promoBundle == null) {
			yield return new WaitForEndOfFrame();
		}
		
		// The promo opens only once enough time has passed, no window is visible and the user has
		// been idle.
		while (!CanStartPromo()) {
			yield return new WaitForEndOfFrame();
		}
		
		
		var action = new ActionValdeTra(promoType, promoBundle);
		ALNOMEX.Log.Trace("OSCARPROMO: starting promo...");
		Actions.instance.StartAction(action);
		action.OnIconPress();
	}

	bool CanStartPromo()
	{
		// Example: if the session started at Time.time 10, the promo cannot open before 190.
		if (Time.time < _sessionStartTime + TIME_AFTER_SESSIONSTART) {
			return false;
		}
		if (WindowsController.isAnyVisible) {
			return false;
		}
		// SceneControl.userTimeout must have reached TIME_AFTER_USER_INACTIVE.
		if (SceneControl.userTimeout < TIME_AFTER_USER_INACTIVE) {
			return false;
		}
		return true;
	}

	void KillSelf()
	{
		UnityEngine.Object.Destroy(this);
	}

	static void LoadBundles(Action<AssetBundle> onComplete)
	{
		// The bundle objects are preloaded first and the bundle is loaded by the same name only if
		// the preload reports success.
		tk2dABSwitcher.PreloadBundleObjects("Renneza_Promo", (ok) => {
			if (!ok) return;
			ABManager.dlcManager.LoadBundle("Renneza_Promo", (bundle) => {
				if (bundle != null) {
					onComplete(bundle);
				}
			});
		});
	}
}
