/*
 * Drives a timed promotional offer through the Actions registry. StartAction and ProfileReceived
 * ask an IDolphinActionLogic for the offer info. A non-null result is stored in the one registered
 * instance, reused if one exists, and its timer is reset; a null result stops the action. The
 * logic object is kept in a static field so that UpdateInfoFromServer, which runs after Restore,
 * queries the same source. The offer window is tied to the action: pressing the icon enqueues the
 * window, and stopping the action closes it or removes it from the queue.
 */
using System;
using UnityEngine;
using SelnoMex;
using ALNOMEX;

public class ActionDolphinPropose : AqAction
{
	private ActionDolphinProposeInfo mInfo;
	
	private static IDolphinActionLogic mLogic;
	
	public static IDolphinActionLogic Logic { get { return mLogic; } }

	/// <summary>
	/// inits new action and start
	/// </summary>
	public static void StartAction(IDolphinActionLogic aInfoGetter, bool autoOpenWindow = false)
	{
		if(aInfoGetter==null) throw new System.ArgumentNullException();
		
		mLogic = aInfoGetter;
		
		aInfoGetter.GetOverralInfo(
			(x)=>
			{
				if(x!=null)
				{
					// An action that is already running is reused, so a second call refreshes its
					// info and timer instead of registering a duplicate.
					ActionDolphinPropose action = (ActionDolphinPropose)Actions.GetActionById(ActionType.ActionDolphinPropose) ?? new ActionDolphinPropose();
					action.mInfo = x;
					action.SetUpActionAndStart(autoOpenWindow);
				}
				else
				{
					Actions.StopById(ActionType.ActionDolphinPropose);
				}
			},
			()=>
			{

			} );
	}
	
	/// <summary>
	/// must call when profile invalidated
	/// </summary>
	public static void ProfileReceived(UserProfile profile)
	{
		ActionDolphinPropose action = Actions.GetActionById(ActionType.ActionDolphinPropose) as ActionDolphinPropose;
		
		// The offer starts only when none is running and stops only when one is, so repeated
		// profile updates with the same value do nothing.
		if(profile.promoSubscription == "can_buy")
		{
			if(action == null)
			{
				StartAction(DolphinActionInfoGetter.logic);
			}
		}
		else
		{
			if(action != null)
			{
				Actions.StopById(ActionType.ActionDolphinPropose);
			}
		}
	}
	
	private void SetUpActionAndStart(bool autoOpenWindow)
	{
		timeLeft = mInfo.timeDuration;
		timeTotal = mInfo.timeDuration;
		
		// Registration and the optional auto-open happen only for a new instance; a reused one
		// keeps its icon and just takes the new duration.
		if(Actions.GetActionById(ActionType.ActionDolphinPropose)==null)
		{
			Actions.instance.StartAction(this);
			if(autoOpenWindow) OnIconPress();
		}
	}
	
	public override string iconPrefabName{get{ return "GUIDolphinsActionIcon"; }}
	
	public override ActionType id{get{ return ActionType.ActionDolphinPropose; } }
	
	public override void OnIconPress()
	{
		if(!WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndActionDolphinPropose))
		{
			WindowsController.EnqueueWindow(Prefabs.WndActionDolphinPropose, mInfo);
		}
	}
	
	public override void OnStopAction()
	{
		if( WindowsController.Instance.activeWindow!=null && WindowsController.Instance.activeWindow.prefabID == Prefabs.WndActionDolphinPropose )
		{
			WindowsController.Instance.CloseActiveWindow();
		}
		
		if( WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndActionDolphinPropose) )
		{
			WindowsController.Instance.RemoveFromQueue(Prefabs.WndActionDolphinPropose);
		}
		
		base.OnStopAction();
	}
	
	public override void Store(IInfoStorage storage)
	{
		base.Store(storage);
		
		// Relies on mInfo having been set by StartAction or Restore.
		mInfo.Store( storage.CreateChild("info") );
	}
	
	public override void Restore(IInfoStorage storage)
	{
		base.Restore(storage);
		
		mInfo = new ActionDolphinProposeInfo();
		mInfo.Restore( storage.GetChild("info",true) );
		
		// The restored copy is used until the server answers. A non-null reply replaces it and
		// restarts timeLeft from the fresh duration, while a failure keeps the restored values.
		UpdateInfoFromServer();
	}
	
	private void UpdateInfoFromServer(System.Action<ActionDolphinProposeInfo> onComplete = null, System.Action onFail = null)
	{
		if(mLogic == null)
			mLogic = SelnoMex.DolphinActionInfoGetter.logic;
		
		mLogic.GetOverralInfo(
			(x)=>
			{
				if(x!=null)
				{
					mInfo = x;
					timeLeft = x.timeDuration;
				}
				if(onComplete != null) onComplete.Fire(x);
			},
			()=>
			{
				if(onFail != null) onFail.Invoke();
			} );
	}
}
