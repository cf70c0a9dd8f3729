/*
 * Gems are created by the GenerateGemStone overloads or by GenerateRandomStone. Creation rolls a
 * lifetime in hours and one property value within the ranges that GemsData gives, then prices the
 * gem in rubies by how far each roll lands from its range midpoint. Activate starts the countdown
 * in lifetimeRemain and applies side effects for each property to the building. Update counts that
 * down each tick; on expiry it clears the gem from the building's slots and calls Deactivate to
 * reverse those effects. A negative lifetime marks an immortal gem that never counts down.
 * Serialize and Deserialize round-trip the state through MiniJSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Math = System.Math;
using Object = UnityEngine.Object;

public class GemStone
{
	private GemsData.GemClass mGemClass;
	private Dictionary<GemsData.PropertyType, float> mProperties;
	/// <summary>
	/// Stays null until Activate runs for a timed gem; IsAlive treats null as alive, so a gem that
	/// has not been activated still reports its effect values.
	/// </summary>
	private TimeSpan? lifetimeRemain;
	public bool isNew;
	private string name;

	/// <summary>
	/// Measured in hours, since Activate and LifeTimeString both read it through
	/// TimeSpan.FromHours; a negative value means the gem is immortal.
	/// </summary>
	public int lifetime
	{
		get;
		private set;
	}

	public int rubiesCost
	{
		get;
		private set;
	}

	public bool IsImmortal
	{
		get
		{
			return lifetime < 0;
		}
	}

	public bool IsAlive
	{
		get
		{
			// A remaining time of exactly zero counts as dead; only a strictly positive value
			// keeps a timed, activated gem alive.
			return IsImmortal || !lifetimeRemain.HasValue || lifetimeRemain.Value > TimeSpan.Zero;
		}
	}

	public string Image
	{
		get
		{
			return name;
		}
	}

	/// <summary>
	/// Class 3 gems draw at 0.35 and class 2 gems at 0.7; every other class draws at full size.
	/// </summary>
	public float ImageScale
	{
		get
		{
			switch (mGemClass)
			{
			case GemsData.GemClass.timed_3:
			case GemsData.GemClass.immortal_3:
				return 0.35f;
			case GemsData.GemClass.timed_2:
			case GemsData.GemClass.immortal_2:
				return 0.7f;
			default:
				return 1f;
			}
		}
	}

	public string LocalizedName
	{
		get
		{
			return Localize.Text(name);
		}
	}

	public string LocalizedSize
	{
		get
		{
			switch (mGemClass)
			{
			case GemsData.GemClass.timed_3:
			case GemsData.GemClass.immortal_3:
				return Localize.Text("gemstone_litle");
			case GemsData.GemClass.timed_2:
			case GemsData.GemClass.immortal_2:
				return Localize.Text("gemstone_medium");
			case GemsData.GemClass.timed_1:
			case GemsData.GemClass.immortal_1:
				return Localize.Text("gemstone_big");
			default:
				return Localize.Text("gemstone_unic");
			}
		}
	}

	public string LifeTimeString
	{
		get
		{
			// Hours are converted to whole seconds for the formatter; for example, a 24-hour
			// lifetime passes 86400.
			return Localize.Text("gem_time_active") + " " + ((!IsImmortal) ? Utilities.timeFromIntLetters(Mathf.RoundToInt((float)System.TimeSpan.FromHours(lifetime).TotalSeconds)) : Localize.Text("gem_time_immortal"));
		}
	}

	public GemsData.GemClass GemClass
	{
		get
		{
			return mGemClass;
		}
	}

	/// <summary>
	/// Generated gems hold exactly one property, so this returns that property; if the map is empty
	/// it returns None.
	/// </summary>
	public GemsData.PropertyType FirstPropertyType
	{
		get
		{
			foreach (KeyValuePair<GemsData.PropertyType, float> keyValuePair in this.mProperties)
			{
				return keyValuePair.Key;
			}
			return GemsData.PropertyType.None;
		}
	}

	/// <summary>
	/// Returns zero for immortal gems and for gems that were never activated; it can be negative,
	/// because Update stores a remaining time that has gone below zero.
	/// </summary>
	public TimeSpan timeToDeath
	{
		get
		{
			if (!IsImmortal && this.lifetimeRemain.HasValue)
			{
				return this.lifetimeRemain.Value;
			}
			return TimeSpan.Zero;
		}
	}

	/// <summary>
	/// Service buildings are matched as production buildings. A Protection gem is refused by a
	/// production building that has already bought breakdown protection.
	/// </summary>
	public bool IsMatch(TileBuilding building)
	{
		BuildingTypeEnum buildingTypeEnum = building.BuildType;
		if (buildingTypeEnum == BuildingTypeEnum.SERVICE)
		{
			buildingTypeEnum = BuildingTypeEnum.PRODUCTION;
		}
		if (buildingTypeEnum != this.AvailableBuildingType)
		{
			return false;
		}
		if (buildingTypeEnum == BuildingTypeEnum.PRODUCTION && building.BreakdownProtectBought && this.FirstPropertyType == GemsData.PropertyType.Protection)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Any gem particle effects already on the icon are finished first, so repeated calls do not
	/// stack effects.
	/// </summary>
	public void SetIcon(tk2dSprite stoneIcon, bool needEffect = true)
	{
		foreach (ParticlesEffect particlesEffect in stoneIcon.GetComponentsInChildren<ParticlesEffect>())
		{
			if (particlesEffect.type == EffectsManager.EffectTypes.GemInfinite || particlesEffect.type == EffectsManager.EffectTypes.GemPassive)
			{
				particlesEffect.FinishEffect(true);
			}
		}
		Render.SwitchSprite(stoneIcon, this.Image);
		stoneIcon.scale = Vector3.one * this.ImageScale;
		if (needEffect)
		{
			ParticlesEffect gemEffect = EffectsManager.instance.StartEffect((!this.IsImmortal) ? EffectsManager.EffectTypes.GemPassive : EffectsManager.EffectTypes.GemInfinite) as ParticlesEffect;
			UnityExtension.SetLayerRecursively(gemEffect.gameObject, stoneIcon.gameObject.layer);
			gemEffect.transform.parent = stoneIcon.transform;
			gemEffect.transform.localPosition = Vector3.zero;
			// Immortal gems scale their effect by the square root, so small gems keep a larger
			// glow: 0.35 becomes about 0.59 and 0.7 about 0.84.
			gemEffect.transform.localScale = Vector3.one * ((!this.IsImmortal) ? this.ImageScale : Mathf.Sqrt(this.ImageScale));
			BuildingIcon.SetSortingOrderRecursive(gemEffect.gameObject, stoneIcon.SortingOrder);
			gemEffect.PlayEffect();
		}
	}

	public BuildingTypeEnum AvailableBuildingType
	{
		get
		{
			return GemsData.AvailableBuildingType(FirstPropertyType);
		}
	}

	public string LocalizedDescription
	{
		get
		{
			// The key is built from the enum name, for example "gem_Protection_description".
			return Localize.Text("gem_" + FirstPropertyType.ToString() + "_description");
		}
	}

	public string PropertyValue
	{
		get
		{
			GemsData.PropertyType propertyType = FirstPropertyType;
			switch (propertyType)
			{
			case GemsData.PropertyType.AdditionalProduct:
				// AdditionalProduct is always shown as "+value", whatever semantic it is given in
				// PropValues.
				return "+" + mProperties[propertyType].ToString("R");
			}
			GemsData.PropSemantics semantic = GemsData.PropValues[propertyType].semantic;
			switch (semantic)
			{
			case GemsData.PropSemantics.Empty:
				return string.Empty;
			case GemsData.PropSemantics.Percent:
				// P0 turns 0.25 into 25 percent, and some cultures put a space before the sign;
				// the Replace removes that space so the text reads "25%".
				return mProperties[FirstPropertyType].ToString("P0").Replace(" ", string.Empty);
			case GemsData.PropSemantics.Multiplier:
				return "x" + mProperties[FirstPropertyType].ToString("R");
			case GemsData.PropSemantics.Count:
				return mProperties[FirstPropertyType].ToString("R");
			default:
				// An unknown semantic is reported and shows as an empty string instead of
				// throwing.
				LogMonitor.ReportError("Not implemented GemsData.PropSemantics." + semantic, true, null);
				return string.Empty;
			}
		}
	}

	/// <summary>
	/// Quality affects only the roll for the class; the property is then drawn from what that class
	/// allows.
	/// </summary>
	public static GemStone GenerateRandomStone(float quality = 1f)
	{
		GemsData.GemClass randomClass = GemsData.GetRandomClass(quality);
		List<GemsData.PropertyType> properties = new List<GemsData.PropertyType>
		{
			GemsData.GetRandomProperty(randomClass)
		};
		return GemStone.GenerateGemStone(randomClass, properties);
	}

	public static GemStone GenerateGemStone(GemsData.GemClass gemClass, GemsData.PropertyType property)
	{
		return GemStone.GenerateGemStone(gemClass, new GemsData.PropertyType[]
		{
			property
		}.ToList<GemsData.PropertyType>());
	}

	/// <summary>
	/// Throws for any class whose name contains "unic" and for property lists with zero or more
	/// than one entry. Returns null when GemsData has no data for the class and property pair.
	/// </summary>
	public static GemStone GenerateGemStone(GemsData.GemClass gemClass, List<GemsData.PropertyType> properties)
	{
		GemStone gemStone = new GemStone();
		gemStone.mGemClass = gemClass;
		gemStone.mProperties = new Dictionary<GemsData.PropertyType, float>(GemsData.propertyTypeComparer);
		if (gemClass.ToString().Contains("unic"))
		{
			throw new ArgumentException("Random gemstone can't has \"unic\" class");
		}
		if (properties.Count > 1)
		{
			throw new ArgumentException("Random gemstone can't has more than ONE property");
		}
		if (properties.Count == 0)
		{
			throw new ArgumentException("No properties");
		}
		float costFactor = 1f;
		GemsData.PropertyValues data = GemsData.GetData(gemClass, properties[0]);
		if (data == null)
		{
			return null;
		}
		// An empty or inverted range falls back to the minimum. The lifetime is rolled as a float
		// and then rounded to whole hours.
		if (data.minLifeTime < data.maxLifeTime)
		{
			gemStone.lifetime = Mathf.RoundToInt(UnityEngine.Random.Range((float)data.minLifeTime, (float)data.maxLifeTime));
		}
		else
		{
			gemStone.lifetime = data.minLifeTime;
		}
		if (data.minPropertyValue < data.maxPropertyValue)
		{
			// Rolled property values are rounded to two decimals.
			gemStone.mProperties.Add(properties[0], (float)Math.Round(UnityEngine.Random.Range(data.minPropertyValue, data.maxPropertyValue), 2));
		}
		else
		{
			gemStone.mProperties.Add(properties[0], data.minPropertyValue);
		}
		// Each roll is mapped to the range -1 to 1 by (2v-max-min)/(max-min), where the midpoint
		// maps to 0. When both ranges vary, each roll moves the factor by up to 1/8; when only one
		// varies, it moves it by up to 1/4. The factor therefore stays between 0.75 and 1.25.
		// Example: a value range of 0.1 to 0.3 rolled at 0.25 adds 0.0625, and a range of 24 to 48
		// hours rolled at 42 adds 0.0625, giving 1.125. Immortal gems skip the lifetime term.
		if (gemStone.lifetime > 0 && data.minLifeTime < data.maxLifeTime && data.minPropertyValue < data.maxPropertyValue)
		{
			costFactor += ((2f * gemStone.mProperties[properties[0]] - data.maxPropertyValue - data.minPropertyValue) / (data.maxPropertyValue - data.minPropertyValue) / 8f);
			costFactor += ((2f * (float)gemStone.lifetime - (float)data.maxLifeTime - (float)data.minLifeTime) / ((float)data.maxLifeTime - (float)data.minLifeTime) / 8f);
		}
		else if (gemStone.lifetime > 0 && data.minLifeTime < data.maxLifeTime)
		{
			costFactor += ((2f * (float)gemStone.lifetime - (float)data.maxLifeTime - (float)data.minLifeTime) / ((float)data.maxLifeTime - (float)data.minLifeTime) / 4f);
		}
		else if (data.minPropertyValue < data.maxPropertyValue)
		{
			costFactor += ((2f * gemStone.mProperties[properties[0]] - data.maxPropertyValue - data.minPropertyValue) / (data.maxPropertyValue - data.minPropertyValue) / 4f);
		}
		// Example: a factor of 1.125 on a baseCost of 200 gives 225 rubies.
		gemStone.rubiesCost = Mathf.RoundToInt(costFactor * (float)data.baseCost);
		gemStone.GenerateName();
		gemStone.isNew = true;
		return gemStone;
	}

	private void GenerateName()
	{
		name = "gem_" + FirstPropertyType;
	}

	/// <summary>
	/// Returns 0 when the gem lacks this property or is no longer alive.
	/// </summary>
	public float GetEffectValue(GemsData.PropertyType type)
	{
		if (this.mProperties.ContainsKey(type) && this.IsAlive)
		{
			return this.mProperties[type];
		}
		return 0f;
	}

	/// <summary>
	/// Each call resets the countdown to the full lifetime.
	/// </summary>
	public void Activate(TileBuilding building)
	{
		BuildingGemsEffect.UpdateEffect(building, false);
		if (!this.IsImmortal)
		{
			this.lifetimeRemain = new TimeSpan?(TimeSpan.FromHours((double)this.lifetime));
		}
		foreach (KeyValuePair<GemsData.PropertyType, float> keyValuePair in this.mProperties)
		{
			switch (keyValuePair.Key)
			{
			case GemsData.PropertyType.DecreaseRentCollectionTime:
			case GemsData.PropertyType.DecreaseHappinessCollectionTime:
				building.UpdateWaitAndTotalTime();
				break;
			case GemsData.PropertyType.IncreaseEcologyBonus:
			{
				// The building's base ecology is scaled by the property value; for example, 10
				// ecology with a value of 0.3 adds 3.
				int ecologyGain = Mathf.RoundToInt((float)building.BuildData.Ecology * keyValuePair.Value);
				DataCore.Instance.ecology += ecologyGain;
				ResourceFlyEffect.StartEffect(new Vector3?(SceneControl.Instance.touchPosUV), ResourceFlyEffect.ResourceType.ecology, ecologyGain, string.Empty);
				break;
			}
			case GemsData.PropertyType.Protection:
				building.SwitchBreakdownProtected(building.BreakdownProtectFunc);
				break;
			case GemsData.PropertyType.IncreaseHappyRadius:
				building.UpdateSelfRadius();
				break;
			}
		}
		QuestManager questCore = DataCore.questCore;
		if (questCore != null)
		{
			questCore.InsertGem(building, this);
		}
	}

	/// <summary>
	/// Reverses the effects of Activate. It leaves lifetimeRemain unchanged and does not notify the
	/// quest manager.
	/// </summary>
	public void Deactivate(TileBuilding building)
	{
		BuildingGemsEffect.UpdateEffect(building, false);
		foreach (KeyValuePair<GemsData.PropertyType, float> keyValuePair in this.mProperties)
		{
			switch (keyValuePair.Key)
			{
			case GemsData.PropertyType.DecreaseRentCollectionTime:
			case GemsData.PropertyType.DecreaseHappinessCollectionTime:
				// Timers are recomputed only while the gem is still alive, so the expiry path
				// through Update, where the remaining time is already negative, skips this step.
				if (this.IsImmortal || (this.lifetimeRemain.HasValue && this.lifetimeRemain.Value > TimeSpan.Zero))
				{
					building.UpdateWaitAndTotalTime();
				}
				break;
			case GemsData.PropertyType.IncreaseEcologyBonus:
				// Recomputed from the building's current Ecology, so it removes exactly what
				// Activate added only if that value and the property value have not changed.
				DataCore.Instance.ecology -= Mathf.RoundToInt((float)building.BuildData.Ecology * keyValuePair.Value);
				break;
			case GemsData.PropertyType.Protection:
				building.SwitchBreakdownProtected(building.BreakdownProtectFunc);
				break;
			case GemsData.PropertyType.IncreaseHappyRadius:
				building.UpdateSelfRadius();
				break;
			}
		}
	}

	public void Update(TileBuilding building, float deltaTime)
	{
		// Only timed, activated gems count down, and only once the gems tutorial allows stones to
		// be destroyed.
		if (!this.IsImmortal && this.lifetimeRemain.HasValue && DataCore.tutorials.GetTutor<Tutorials.GemsTutorial>().canDestructStones)
		{
			TimeSpan deltaTimeSpan = TimeSpan.FromSeconds((double)deltaTime);
			TimeSpan? remainAfterTick = this.lifetimeRemain - deltaTimeSpan;
			// While the building holds completed rent or happiness collection, a tick that would
			// take the gem from positive to negative is dropped. The gem is held above zero: its
			// remaining time stays as it was, or drops to 0.1 seconds when the tick is longer than
			// one second.
			if (remainAfterTick != null && remainAfterTick.GetValueOrDefault() < TimeSpan.Zero)
			{
				if (this.lifetimeRemain != null && this.lifetimeRemain.GetValueOrDefault() > TimeSpan.Zero)
				{
					BuildingState buildState = building.BuildState;
					if (buildState == BuildingState.RENT_COLLECTION_COMPLETE || buildState == BuildingState.HAPPINESS_PRODUCTION_COMPLETE)
					{
						if (deltaTime > 1f)
						{
							this.lifetimeRemain = new TimeSpan?(TimeSpan.FromSeconds(0.1));
						}
						return;
					}
				}
			}
			// The new value is stored even when it is negative, and going below zero triggers
			// removal.
			this.lifetimeRemain = remainAfterTick;
			if (remainAfterTick != null && remainAfterTick.GetValueOrDefault() < TimeSpan.Zero)
			{
				// Every slot that refers to this gem is cleared before Deactivate reverses the
				// effects.
				for (int i = 0; i < building.gemStones.Length; i++)
				{
					if (building.gemStones[i] == this)
					{
						building.gemStones[i] = null;
					}
				}
				this.Deactivate(building);
			}
		}
	}

	/// <summary>
	/// Extends the remaining time and never shortens it. With 30 seconds left, Prolong(60) sets 60
	/// seconds; with 120 seconds left, nothing changes. Immortal gems and gems that were never
	/// activated are not affected.
	/// </summary>
	public void Prolong(float seconds)
	{
		if (!this.IsImmortal && this.lifetimeRemain.HasValue && this.lifetimeRemain.Value.TotalSeconds < (double)seconds)
		{
			this.lifetimeRemain = new TimeSpan?(TimeSpan.FromSeconds((double)seconds));
		}
	}

	public override string ToString()
	{
		return Serialize();
	}

	/// <summary>
	/// Uses short keys. "IN" is written only when isNew is true, and "LR" only once a countdown
	/// exists, stored as ticks. Properties are nested as a separate JSON string keyed by the
	/// integer value of the enum.
	/// </summary>
	public string Serialize()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("C", (int)this.mGemClass);
		dictionary.Add("L", this.lifetime);
		dictionary.Add("R", this.rubiesCost);
		if (this.isNew)
		{
			dictionary.Add("IN", this.isNew);
		}
		if (this.lifetimeRemain.HasValue)
		{
			dictionary.Add("LR", this.lifetimeRemain.Value.Ticks);
		}
		Dictionary<int, float> propertyValues = new Dictionary<int, float>();
		foreach (KeyValuePair<GemsData.PropertyType, float> keyValuePair in this.mProperties)
		{
			propertyValues.Add((int)keyValuePair.Key, keyValuePair.Value);
		}
		dictionary.Add("P", MiniJSON.Json.Serialize(propertyValues));
		return MiniJSON.Json.Serialize(dictionary);
	}

	/// <summary>
	/// Empty input, null input and the literal "null" all give null. The presence of "C" selects
	/// the short key names; otherwise the long names are read. Integers arrive as long and are
	/// narrowed by casting.
	/// </summary>
	public static GemStone Deserialize(string serialized)
	{
		if (serialized.IsNullOrEmpty() || serialized == "null")
		{
			return null;
		}
		Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(serialized) as Dictionary<string, object>;
		bool shortKeys = dictionary.ContainsKey("C");
		GemStone gemStone = new GemStone();
		gemStone.mGemClass = (GemsData.GemClass)((int)((long)dictionary[shortKeys ? "C" : "GemClass"]));
		gemStone.lifetime = (int)((long)dictionary[shortKeys ? "L" : "Lifetime"]);
		gemStone.rubiesCost = (int)((long)dictionary[shortKeys ? "R" : "RubiesCost"]);
		// isNew is true whenever its key is present, matching Serialize, which writes the key only
		// when the flag is true.
		gemStone.isNew = dictionary.ContainsKey(shortKeys ? "IN" : "isNew");
		if (dictionary.ContainsKey(shortKeys ? "LR" : "LifetimeRemain"))
		{
			gemStone.lifetimeRemain = new TimeSpan?(TimeSpan.FromTicks((long)dictionary[shortKeys ? "LR" : "LifetimeRemain"]));
		}
		gemStone.mProperties = new Dictionary<GemsData.PropertyType, float>(GemsData.propertyTypeComparer);
		IDictionary<string, object> storedProperties = MiniJSON.Json.Deserialize((string)dictionary[shortKeys ? "P" : "Propetries"]) as IDictionary<string, object>;
		foreach (KeyValuePair<string, object> keyValuePair in storedProperties)
		{
			int propertyId;
			// A key that is not numeric or not a defined PropertyType aborts the whole load with
			// null.
			if (int.TryParse(keyValuePair.Key, out propertyId) && Enum.IsDefined(typeof(GemsData.PropertyType), propertyId))
			{
				// Whole JSON numbers come back as long and fractional ones as double, so both
				// types are handled.
				float propertyValue = (keyValuePair.Value is long) ? ((float)((long)keyValuePair.Value)) : ((float)((double)keyValuePair.Value));
				gemStone.mProperties.Add((GemsData.PropertyType)propertyId, propertyValue);
			}
			else
			{
				ALNOMEX.Log.Error("GemStone.Deserialize: Invalid property.");
				return null;
			}
		}
		// The name is rebuilt from the first loaded property instead of being stored.
		gemStone.GenerateName();
		return gemStone;
	}
}
