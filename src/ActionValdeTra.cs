/*
 * Runs a slot-machine promo whose icon and window come from a downloaded asset bundle.
 * TryStartAction asks the server whether to show the promo and picks the slot theme from promoid.
 * It then loads the bundle, starts the action and opens its window at once. The action keeps the
 * bundle for its whole life: Init builds the icon from it and OnStopAction unloads it.
 */
using UnityEngine;
using SelnoMex;
using ALNOMEX;
using dlc;

public class ActionValdeTra : AqAction 
{
	public enum SlotType
	{
		egypt=2,
		pirat=1
	}
	
	public SlotType slotType{ get;set;}

	AssetBundle promoBundle;


	public ActionValdeTra(SlotType type, AssetBundle bundle)
	{
		slotType = type;
		promoBundle = bundle;
	}
	
	public override string iconPrefabName
	{
		get
		{
			// Phone devices get a "_phone" variant of each prefab name, both here and in
			// OnIconPress.
			string name = slotType == SlotType.egypt? "GUIIconPromoRennezaSlot_Indiana" : "GUIIconPromoRennezaSlot_Pirates";
			if(Utilities.isDevicePhone()) name += "_phone";
			return name;
		}
	}
	
	public override ActionType id{get{ return ActionType.ActionValdeTra; }}

	/// <summary>
	/// The action does not end when its timer runs out.
	/// </summary>
	public override bool stopByTimer{get { return false; }}
	
	public override void OnIconPress()
	{
		var prefabName = slotType == SlotType.egypt ? Prefabs.WindowPromoRennezaSlot_Indiana.ToString() : Prefabs.WindowPromoRennezaSlot_Pirates.ToString();
		if(Utilities.isDevicePhone()) prefabName += "_phone";

		WindowsController.EnqueueWindow(promoBundle.LoadAsset<GameObject>(prefabName), slotType);
	}

	public override void Init()
	{
		GameObject iconObj = GameObject.Instantiate( promoBundle.LoadAsset<GameObject>(iconPrefabName) );
		
		actionIcon = UIController.AddActionIcon( iconObj ).GetComponent<IActionIcon>();
		actionIcon.OnIconPressed += OnIconPress;

		base.Init();
	}
	
	public override void OnStopAction()
	{
		base.OnStopAction();
		// Unload(true) also destroys objects loaded from the bundle; it runs after the base stop
		// logic.
		promoBundle.Unload( true );
	}

	public static void TryStartAction()
	{
		BackEndRequest.CallWithSession( "promos.slots.show", null,
			(json) =>
			{
				if (json.Contains("isShown") && json.GetBoolean("isShown",false))
				{
					// A promoid of 2 selects egypt; any other value, including the default 1,
					// selects pirat.
					int actionType = json.GetInt("promoid",1);

					if(Actions.GetActionById(ActionType.ActionValdeTra)==null)
					{
						LoadBundles( (bundle)=>
							{
								var action = new ActionValdeTra(actionType==2?SlotType.egypt:SlotType.pirat,bundle);
								Actions.instance.StartAction(action);
								action.OnIconPress();
							});
					}
				}
			},
			(x) =>
			{
				
			});
	}

	static void LoadBundles( System.Action<AssetBundle> onComplete )
	{
		tk2dABSwitcher.PreloadBundleObjects("Renneza_Promo",
			(ok)=>
			{
				// A failure at either stage ends silently without calling onComplete.
				if(!ok) return;

				ABManager.dlcManager.LoadBundle("Renneza_Promo", (bundle)=>
				{
					if(bundle != null)
					{
						onComplete.Fire(bundle);
					}
				});
			});
	}

	public static void DebugStartAction()
	{
		LoadBundles( (bundle)=>
			{
				var action = new ActionValdeTra(Random.value<0.5f?SlotType.egypt:SlotType.pirat,bundle);
				Actions.instance.StartAction(action);
				action.OnIconPress();
			});
	}
}
