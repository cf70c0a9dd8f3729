/*
 * Creates a collectible that appears on the game map as coins, a product, a collection item or an
 * action item, animates it in, and later removes it with a fly effect. Factory.Create sets the
 * name, image and linked building, PostCreate builds sprites and tweens for the type, and
 * ChargeUser can credit the player at once. Except for action items, PostCreate adds a tap button
 * and starts DelayerPickUp, so PickUp runs on a tap or after the item's lifetime. Save writes the
 * type and coin count, TilePickupData reads them back in that order, and PostLoad rebuilds the
 * visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TilePickup : TileSprite
{
	/// <summary>
	/// Save stores this as an Int32 and LoadSpecific casts it back, so reordering or inserting
	/// members changes the meaning of saved pickups.
	/// </summary>
	public enum eItemType : int
	{
		COINS,
		PRODUCT,
		COLLECTION,
		ACTION_ITEM
	}
	public class Factory
	{
		/// <summary>
		/// imageName and tile are set before PostCreate because the PRODUCT and ACTION_ITEM
		/// branches read tile, and PickUp later passes imageName to the fly effect. ChargeUser runs
		/// after PostCreate because it switches on the pickupType and coins that PostCreate stores.
		/// With chargeUser false, nothing is credited here.
		/// </summary>
		public static TilePickup Create(
			string name, string imageName, Vector2 position, eItemType pickupType, int coins = 0,
			string layerName = "Default", bool chargeUser = true, TileBuilding tile = null)
		{
			TilePickup item = new TilePickup(name);
			item.imageName = imageName;
			item.tile = tile;
			item.PostCreate(pickupType, position, coins, layerName);
			if (chargeUser)
			{
				item.ChargeUser();
			}
			return item;
		}

		/// <summary>
		/// Builds a bare pickup that has only a position. No type, sprites, button or timer exist
		/// until PostCreate runs, which PostLoad does with the values that ApplyData filled in.
		/// </summary>
		internal static TilePickup Construct(string name, Vector2 position)
		{
			TilePickup tile = new TilePickup(name);
			tile.Position = position;
			return tile;
		}
	}

	protected TilePickup(string name)
		: base(name, TileObject.eTileObjectType.Pickup, true)
	{
	}
	public TileBuilding tile { get; private set; }
	eItemType pickupType;

	string imageName;
	/// <summary>
	/// Coin amount that ChargeUser credits. PostCreate overwrites it with its Coins argument, which
	/// defaults to 0.
	/// </summary>
	int coins = 1;
	/// <summary>
	/// Seconds before DelayerPickUp calls PickUp. COINS and PRODUCT set it to 0.55, and COLLECTION
	/// keeps this 3-second default.
	/// </summary>
	float timeToLive = 3f;
	GOInvokeService goRemoverComponent;

	//position in game tiles, not in world	
	public override Vector2 Position
	{
		get { return base.Position; }
		set { base.Position = value; }
	}

	#region Constants
	const string COIN_IMAGE_NAME = "coin_wo_ipad3";
	const string ACTION_ITEM_IMAGE_NAME = "coin_wo_ipad3";
	#endregion

	#region private variables

	/// <summary>
	/// Cached by PostCreate and read by ChargeUser for products and by the action-item callback in
	/// PickUp, so both need PostCreate to have run.
	/// </summary>
	DataCore dataCore;
	#endregion

	protected void PostCreate(eItemType PickupType, Vector2 position, int Coins = 0, string layerName = "Default")
	{
		pickupType = PickupType;
		coins = Coins;
		Size = Vector2.one;
		dataCore = DataCore.Instance;
		
		// Any layer other than Default means the item came from a window. For COLLECTION this
		// skips the pop-in animation and makes PathMovement take its randomized path. PostLoad
		// always passes Default.
		bool fromWindow = layerName != "Default";

		Vector2 deltaPos = new Vector2(0f, 0f);

		Position = position;

		switch (pickupType)
		{
			case eItemType.COINS:
				InitSpritesWithImage(COIN_IMAGE_NAME);
				Sprites[0].scale = new Vector3(.5f, .5f, .5f);
				deltaPos = new Vector2(-1, 1);
				timeToLive = .55f;
				break;
			case eItemType.PRODUCT:
				// During the tutorial, the quest completion is reported 2 seconds later instead of
				// at once.
				if (Tutorial.tutorialFinished)
				{
					DataCore.questCore.ProductComplete(this.Name, this.tile);
				}
				else
				{
					Timer.Delay(2.0f, delegate()
					{
						DataCore.questCore.ProductComplete(this.Name, this.tile);
					});
				}

				// Name must be a productData key, or the indexer throws before any sprite is made.
				InitSpritesWithImage(DataCore.Instance.productData[Name].Image);
				deltaPos = new Vector2(-1f, 1f);
				timeToLive = .55f;

				// The tween starts from a point offset by deltaPos, scaled per axis: x by -0.1203
				// and y by +0.0594 in world units. It rises to 0.475 above the spawn point at the
				// midpoint and lands back on the spawn point within 0.5 s.
				Vector3 spawnPosition = AqGameMap.GameMapToWorld(DataCore.Layer.PICKUPS, Position);
				Vector3 prodPosition = new Vector3(
											spawnPosition.x + deltaPos.x * 2.0f * 0.060156255f,
											spawnPosition.y
											+ deltaPos.y * 2.0f * 0.0296875f,
											spawnPosition.z);

				// Stopping existing tweens first keeps an earlier move from competing with the new
				// path.
				iTween.Stop(Transform.gameObject);
				Vector3[] controlPoints = { new Vector3(prodPosition.x, prodPosition.y, prodPosition.z),
										    new Vector3((spawnPosition.x + prodPosition.x) / 2, spawnPosition.y + 0.475f, prodPosition.z),
											new Vector3(spawnPosition.x, spawnPosition.y, prodPosition.z) };
				iTween.MoveTo(Transform.gameObject, iTween.Hash("islocal", true, "time", 0.5f, "path", controlPoints,
	 			                                                "easetype", "linear", "movetopath", false, "oncomplete", "anicomplete"));
				break;
			case eItemType.ACTION_ITEM:
				// ACTION_ITEM stands at its tile's balloon; a loaded one has no tile (it is not saved)
				// and keeps its position. It gets no button and no timed pickup, so it stays until
				// PickUp is called from outside.
				Render.Getlayer_Pickups().AddTile(this);
				
				if (tile != null) Transform.position = tile.Transform.position + tile.BaloonPosition;
				Transform.localScale = Vector3.one;

				// On phones the prefab name gets a _phone suffix. The effect is parented at the
				// pickup's origin, and its AutoPromoPickup component is pointed back at this
				// pickup.
				var sparkleEffect = UnityEngine.Object.Instantiate(CGResourceLoader.Load("ActionActivate" + (Utilities.isDevicePhone() ? "_phone" : string.Empty))) as GameObject;
				sparkleEffect.transform.parent = this.Transform;
				sparkleEffect.transform.localPosition = Vector3.zero;
				sparkleEffect.transform.localScale = Vector3.one;
				var collScript = sparkleEffect.GetComponent<AutoPromoPickup>();
				collScript.tile = this;
				break;
			case eItemType.COLLECTION:
				iTween.Stop(Transform.gameObject);
				// Sprites are appended in call order, so index 0 is the collection image and
				// indices 1 to 3 are the light layers that the code below addresses by position.
				InitSpritesWithImage(DataCore.Instance.collectionData[Name].Image);
				InitSpritesWithImage("col_lights1");
				InitSpritesWithImage("col_lights2");
				InitSpritesWithImage("col_lights1");
				
				Transform.gameObject.SetLayerRecursively(LayerMask.NameToLayer(layerName));
				
				// Each layer gets its own 0.01 depth step so the four sprites keep a fixed
				// stacking order.
				Sprites[0].transform.localPosition = new Vector3(0, 0, -.03f);
				Sprites[1].transform.localPosition = new Vector3(0, 0, -.02f);
				Sprites[2].transform.localPosition = new Vector3(0, 0, -.01f);
				Sprites[3].transform.localPosition = new Vector3(0, 0, -0f);

				// RotateBy counts z in full turns. Sprites 1 and 3 turn once every 10 s in
				// opposite directions, sprite 2 turns once every 5 s, and all of them loop.
				iTween.RotateBy(Sprites[1].gameObject, iTween.Hash("islocal", true, "easetype", "linear", "time", 10, "z", 1f, "looptype", iTween.LoopType.loop));
				iTween.RotateBy(Sprites[3].gameObject, iTween.Hash("islocal", true, "easetype", "linear", "time", 10, "z", -1f, "looptype", iTween.LoopType.loop));
				iTween.RotateBy(Sprites[2].gameObject, iTween.Hash("islocal", true, "easetype", "linear", "time", 5, "z", -1f, "looptype", iTween.LoopType.loop));
				// Reparenting sprite 3 under sprite 1 makes it inherit sprite 1's rotation and its
				// pop-in scaling, so sprite 3 needs no scale or colour tween of its own.
				Sprites[3].transform.parent = Sprites[1].transform;

				if (!fromWindow)
				{
					// Start hidden: three layers at scale 0, the image at 0.7 alpha and the lights
					// fully transparent.
					Sprites[0].transform.localScale = UniformScale(0);
					Sprites[1].transform.localScale = UniformScale(0);
					Sprites[2].transform.localScale = UniformScale(0);
					Sprites[0].color = Transparency(Sprites[0], 0.7f);
					Sprites[1].color = Transparency(Sprites[1], 0);
					Sprites[2].color = Transparency(Sprites[2], 0);


					// Times are absolute on one shared timeline, so these calls chain. Sprite 1
					// reaches 0.2 by 0.3 s, 1.0 by 0.5 s and 1.7 by 0.8 s, then settles at 1.5 at
					// 1.0 s. Sprite 2 ends at 0.3 at 1.85 s.
					ScaleTo(Sprites[0], 0.8f, 0, 0.5f);
					ScaleTo(Sprites[1], 0.2f, 0, 0.3f);
					ScaleTo(Sprites[1], 1.0f, 0.3f, 0.5f);
					ScaleTo(Sprites[1], 1.7f, 0.5f, 0.8f);
					ScaleTo(Sprites[1], 1.5f, 0.8f, 1.0f);
					ScaleTo(Sprites[2], 1.2f, 0.3f, 0.5f);
					ScaleTo(Sprites[2], 2.0f, 0.5f, 0.8f);
					ScaleTo(Sprites[2], 0.3f, 0.8f, 0.15f + 0.85f + 0.85f);

					TransparencyTo(Sprites[0], 1, 0, 0.3f);
					TransparencyTo(Sprites[1], 0.2f, 0, 0.3f);
					TransparencyTo(Sprites[1], 1, 0.3f, 0.5f);
					TransparencyTo(Sprites[2], 1, 0.3f, 0.5f);
				}
				
				PathMovement(fromWindow);
				break;
		}

		// Action items are skipped here, so they get no button and no timed removal.
		if (pickupType != eItemType.ACTION_ITEM)
		{
			var button = Sprites[0].gameObject.AddComponent<SpriteButton>();
			button.onRelease += PickUp;
			button.scaleOnSelect = false;
			button.tintOnSelect = false;
			button.scaleRect = 2;

			goRemoverComponent = Transform.gameObject.AddComponent<GOInvokeService>();
			// During the tutorial the item moves to the messages layer after 1.6 s, and its button
			// gets a tutorial context.
			if (!DataCore.tutorialFinished)
			{
				goRemoverComponent.callDelegateAfter(SwitchItemToMessagesLayer, 1.6f);
				button.gameObject.AddComponent(typeof(TutorialButtonContext));
			}

			// Calls PickUp after timeToLive seconds even if the player never taps.
			CoroutineHelper.StartCoroutineWrapper(DelayerPickUp(timeToLive));

		}
	}

	/// <summary>
	/// Moves the item along three linear tween paths in sequence. The first is a 1 s arc from start
	/// through control0 to control1. Then two 0.25 s pieces run from control1 to control2, and
	/// their quarter points are raised by 0.2 of the horizontal distance to make a hop. Delays of
	/// 0.98 and 1.23 s chain the pieces, and only the first reports completion.
	/// </summary>
	private void PathMovement(bool fromWindow)
	{
		Vector3 start;
		Vector3 control0;
		Vector3 control1;
		Vector3 control2;

		if (fromWindow)
		{
			// Random.Range with int arguments excludes the upper bound, so each axis is -1 or 0
			// before it is scaled by 1, 3 or 5.
			Vector2 rand = new Vector2(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1));
			start = ToWorldPos(Position);
			control0 = ToWorldPos(Position + Size + new Vector2(-Size.x, 1) + rand * 1);
			control1 = ToWorldPos(Position + Size + new Vector2(1, 1) + rand * 3);
			control2 = ToWorldPos(Position + Size + new Vector2(2, 1) + rand * 5);
		}
		else
		{
			// With Size = (1,1) from PostCreate, this path starts at Position-(2,2), passes
			// Position-(2,0), reaches Position and hops to Position+(1,0).
			start = ToWorldPos(Position - Size - new Vector2(1, 1));
			control0 = ToWorldPos(Position - new Vector2(Size.x + 1, 0));
			control1 = ToWorldPos(Position);
			control2 = ToWorldPos(Position + new Vector2(1, 0));
		}

		// Example with control1 = (0,0) and control2 = (4,0): kX = 4 and kY = 0, so the middle
		// points are (1,0.8), (2,0) and (3,0.8).
		float kX = control2.x - control1.x;
		float kY = control2.y - control1.y;
		Vector3 control1_2 = new Vector3(control1.x + kX * 0.25f, control1.y + kX * 0.2f + kY * 0.25f, start.z);
		Vector3 control1_2_3 = new Vector3(control1.x + kX * 0.5f, control1.y + kY * 0.5f, start.z);
		Vector3 control1_3_4 = new Vector3(control1.x + kX * 0.75f, control1.y + kX * 0.2f + kY * 0.75f, start.z);

		Vector3[] chunk0 = {start, control0, control1};
		Vector3[] chunk1 = { control1, control1_2, control1_2_3 };
		Vector3[] chunk2 = { control1_2_3, control1_3_4, control2 };

		iTween.MoveTo(Transform.gameObject, iTween.Hash("islocal", true, "time", 1f, "path", chunk0,
		                                                "easetype", "linear", "movetopath", false, "oncomplete", "anicomplete"));
		iTween.MoveTo(Transform.gameObject, iTween.Hash("islocal", true, "time", 0.25f, "path", chunk1,
		                                                "easetype", "linear", "movetopath", false, "delay", 0.98f));
		iTween.MoveTo(Transform.gameObject, iTween.Hash("islocal", true, "time", 0.25f, "path", chunk2,
		                                                "easetype", "linear", "movetopath", false, "delay", 1.23f));
	}

	IEnumerator DelayerPickUp(float timeout)
	{
		yield return new WaitForSeconds(timeout);
		// After the timeout, waits frame by frame for as long as the tutorial is unfinished and
		// Tutorial.IsNailShow() returns true.
		while (!DataCore.tutorialFinished && Tutorial.IsNailShow())
		{
			yield return new WaitForEndOfFrame();
		}
		this.PickUp();
	}

	//we can charge the user, because of some reasons, but can't create visual effects
	public void ChargeUser()
	{
		// Credits the player according to the type, and ACTION_ITEM credits nothing. Coins are
		// multiplied by the buff and rounded, so 4 coins at 1.3 give 5.
		switch (pickupType)
		{
			case eItemType.COINS:
				DataCore.AddCoins(Mathf.RoundToInt(coins*Buffs.Instance.coinsMultiply));
				break;
			case eItemType.COLLECTION:
				DataCore.AddCollectionItemToCollectionStorage(Name);
				break;
			case eItemType.PRODUCT:
				// Name must be a productData key whose Technology is a key in technologies. The
				// produced count goes up before the product is stored and both quest hooks are
				// notified.
				dataCore.technologies[dataCore.productData[Name].Technology].itemsProduced++;
				DataCore.AddProductToStorage(Name);
				DataCore.questCore.UFOProductAddedToStorage(Name);
				DataCore.questCore.SecretLabProductAddedToStorage(Name);
				break;
		}
	}

	/// <summary>
	/// Set by SwitchItemToMessagesLayer so that a second call leaves position and scale alone.
	/// </summary>
	bool inGUILayer = false;
	void SwitchItemToMessagesLayer()
	{
		if (inGUILayer)
		{
			return;
		}

		// Running tweens are destroyed first, or they would keep driving positions computed for
		// the old camera.
		Component[] iTweenComponents = Transform.GetComponents(typeof(iTween));
		foreach (iTween curTween in iTweenComponents)
		{
			UnityEngine.Object.Destroy(curTween);
		}

		inGUILayer = true;

		Vector3 screenPoint;
		Camera newCamera = SceneControl.Instance.guiCamera;

		// A non-Default layer means the item already renders through the GUI camera, so its screen
		// point is taken from that camera.
		if (Transform.gameObject.layer != LayerMask.NameToLayer("Default"))
		{
			screenPoint = newCamera.WorldToScreenPoint(Transform.position);
		}
		else
		{
			screenPoint = Camera.main.WorldToScreenPoint(Transform.position);
		}

		Transform.gameObject.layer = LayerMask.NameToLayer("messages");
		foreach (tk2dSprite curSprite in Sprites)
		{
			int idMessagesLayer = LayerMask.NameToLayer("messages");

			// Sprites that carry a button change layer through ChangeLayer, and plain sprites get
			// the layer set directly.
			SpriteButton button = curSprite.gameObject.GetComponent<SpriteButton>();
			if (button != null)
			{
				button.ChangeLayer(idMessagesLayer);
			}
			else
			{
				curSprite.gameObject.layer = idMessagesLayer;
			}
		}

		// Maps the same screen point back through the GUI camera so the item does not jump, and
		// fixes z at -4.3. The scale is multiplied by the ratio of the orthographic sizes to keep
		// the size on screen: a GUI size of 5 against a main size of 10 halves the scale.
		Transform.position = newCamera.ScreenToWorldPoint(screenPoint);
		Transform.position = new Vector3(Transform.position.x, Transform.position.y, -4.3f);
		Transform.localScale = Transform.localScale * (newCamera.orthographicSize / Camera.main.orthographicSize);
	}

	private Color Transparency(tk2dSprite sprite, float transparency)
	{
		return new Color(sprite.color.r, sprite.color.g, sprite.color.b, transparency);
	}
	private Vector3 UniformScale(float scale)
	{
		return new Vector3(scale, scale, scale);
	}

	private void ScaleTo(tk2dSprite sprite, float targetScale, float startTime, float endTime)
	{
		ScaleTo(sprite.gameObject, targetScale, startTime, endTime);
	}

	private void ScaleTo(GameObject go, float targetScale, float startTime, float endTime)
	{
		// time is endTime minus startTime and delay is startTime, so callers pass absolute times
		// on one timeline.
		iTween.ScaleTo(go, iTween.Hash("islocal", true, "scale", UniformScale(targetScale), "time", (endTime - startTime), "delay", startTime, "easetype", "linear"));
	}

	private void TransparencyTo(tk2dSprite sprite, float targetTransparency, float startTime, float endTime)
	{
		iTween.ColorTo(sprite.gameObject, iTween.Hash("islocal", true, "color", Transparency(sprite, targetTransparency), "time", (endTime - startTime), "delay", startTime, "easetype", "linear"));
	}

	private Vector3 ToWorldPos(Vector2 mapPos)
	{
		return AqGameMap.GameMapToWorld(DataCore.Layer.PICKUPS, mapPos);
	}

	#region Loading
	public override void PostLoad()
	{
		// Rebuilds the visuals from the type and coins that ApplyData set. layerName stays
		// Default, so a loaded collection item plays the on-map pop-in, and tile is null.
		PostCreate(pickupType, Position, coins);
	}

	private void InitSpritesWithImage(string imageName)
	{
		// Each call appends one sprite at the pickup's origin, so the order of calls fixes the
		// Sprites indices.
		var newSpriteChilds = Render.MakeSpriteForImageName(imageName);
		
		Sprites.Add(newSpriteChilds);
		newSpriteChilds.transform.parent = Transform;
		newSpriteChilds.transform.localPosition = Vector3.zero;
		
	}
	#endregion

	#region Saving
	public override bool Save(IStateWriteFlow flow)
	{
		// save part from base tile
		base.Save(flow);

		// save private data
		var writer = flow.writer;
		// Written after the base data in this order, and LoadSpecific reads the same two Int32
		// values back in the same order.
		writer.Write((Int32)pickupType);
		writer.Write(coins);

		return true;
	}
	#endregion

	#region Load Context
	class TilePickupData : TileData
	{
		public eItemType pickupType;
		public Int32 coins;

		public override void Load(IStateLoadContext context)
		{
			base.Load(context);

			LoadSpecific(context);
		}

		void LoadSpecific(IStateLoadContext context)
		{
			pickupType = (eItemType)context.reader.ReadInt32();
			coins = context.reader.ReadInt32();
		}
	}

	protected override TileData CreateLoadData()
	{
		return new TilePickupData();
	}

	public override void ApplyData(ITileData data)
	{
		base.ApplyData(data);

		// The cast expects the object made by CreateLoadData. Any other ITileData throws
		// InvalidCastException.
		ApplyTilePickupData((TilePickupData)data);
	}

	void ApplyTilePickupData(TilePickupData data)
	{
		this.pickupType = data.pickupType;
		this.coins = data.coins;
	}
	#endregion

	public void PickUp()
	{
		if (Transform != null)
		{
			// ACTION_ITEM has no case and keeps the product value, but its branch below never
			// reads moveType.
			ResourceFlyEffect.ResourceType moveType = ResourceFlyEffect.ResourceType.product;
			switch (pickupType)
			{
				case eItemType.COINS:
					moveType = ResourceFlyEffect.ResourceType.coin;
					break;
				case eItemType.PRODUCT:
					moveType = ResourceFlyEffect.ResourceType.product;
					break;
				case eItemType.COLLECTION:
					moveType = ResourceFlyEffect.ResourceType.tool;
					break;
			}

			if (pickupType != eItemType.ACTION_ITEM)
			{
				// On a GUI layer, the position is projected through the GUI camera to the screen
				// and then back through the main camera, so the effect starts where the item is
				// seen.
				Vector3? startPoint = Transform.gameObject.layer != LayerMask.NameToLayer("Default")
									? Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(Transform.position))
									: Transform.position;

				ResourceFlyEffect.StartEffect(startPoint, moveType, 1, imageName);

				layer.RemoveTile(this);
				UnityEngine.Object.Destroy(Transform.gameObject);
			}
			else
			{
				// Action items are not destroyed. Their game object is handed to CreateCustomItem
				// with the main UI controller as parent, and the callback opens the action window,
				// first showing the event icon unless the action is instant.
				var parent = SceneControl.Instance.mainUIController.transform;

				layer.RemoveTile(this);
				if (Sprites.Count > 0)
				{
					UnityEngine.Object.Destroy(Sprites[0].gameObject.GetComponent<SpriteButton>());
				}

				ResourceFlyEffect.CreateCustomItem(Transform.position, parent, Transform.gameObject, false, false, () =>
					{
						if (!dataCore.autoPromoActions.IsInstant)
						{
							GUIAutoEventIcon.Show();
						}
						GUIWndAutoPromoAction.Show();
					});
			}
		}
	}
}
