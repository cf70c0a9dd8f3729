/*
 * Resource consumables whose JSON "value" is the name of a ResourceValues member. The subclasses
 * only fix that value in their constructors, which lets Factory.Create hand out a specific type.
 * ConsumableGem also stores a gem class, a property type and an optional generated stone.
 */
using System;

using ALNOMEX;

public class ConsumableResource : BaseConsumable
{
    public enum ResourceValues
    {
        Unknown,

        money,
        rubies,
        wheel_spins,
        exp,
        holiday_money,
        gem
    }

    public ResourceValues resourceValue;

    public ConsumableResource(ResourceValues value, int count = 1) : base(Types.resource, count) {
        this.resourceValue = value;
    }

    public ConsumableResource(JsonObject json) : base(json)
    {
        // An unrecognised value string becomes Unknown, which loads but throws when saved.
        resourceValue = StringUtils.ParseEnumOrDefault<ResourceValues>(json["value"].ToString(), ResourceValues.Unknown);
    }

    protected override void FillJsonObject(JsonObject json) {
        base.FillJsonObject(json);

        if(resourceValue == ResourceValues.Unknown)
            throw new Exception("Cannot serialize resourceValue=" + resourceValue);

        json["value"] = resourceValue.ToString();
    }

    /// <summary>
    /// wheel_spins maps explicitly to custom; exp and Unknown fall through to the base, which is
    /// also custom.
    /// </summary>
    public override ResourceFlyEffect.ResourceType resType {
        get {
            switch(resourceValue) {
                case ResourceValues.money: return ResourceFlyEffect.ResourceType.coin;
                case ResourceValues.rubies: return ResourceFlyEffect.ResourceType.rubie;
                case ResourceValues.wheel_spins: return ResourceFlyEffect.ResourceType.custom;
                case ResourceValues.holiday_money: return ResourceFlyEffect.ResourceType.holiday;
                case ResourceValues.gem: return ResourceFlyEffect.ResourceType.gem;
                default: return base.resType;
            }
        }
    }
}

public class ConsumableMoney : ConsumableResource
{
    public ConsumableMoney(int count = 1) : base(ResourceValues.money, count)
    {}

    public ConsumableMoney(JsonObject json) : base(json)
    {}
}

public class ConsumableRubies : ConsumableResource
{
    public ConsumableRubies(int count = 1) : base(ResourceValues.rubies, count)
    {}

    public ConsumableRubies(JsonObject json) : base(json)
    {}
}

public class ConsumableWheelSpin : ConsumableResource
{
    public ConsumableWheelSpin(int count = 1) : base(ResourceValues.wheel_spins, count)
    {}

    public ConsumableWheelSpin(JsonObject json) : base(json)
    {}
}

public class ConsumableHolidayMoney : ConsumableResource
{
    public ConsumableHolidayMoney(int count = 1) : base(ResourceValues.holiday_money, count)
    {}

    public ConsumableHolidayMoney(JsonObject json) : base(json)
    {}
}

public class ConsumableGem : ConsumableResource
{
    public GemsData.GemClass gemClass;
    public GemsData.PropertyType gemType;

    /// <summary>
    /// A gem built in code always has count 1.
    /// </summary>
    public ConsumableGem(GemsData.GemClass gemClass, GemsData.PropertyType gemType) : base(ResourceValues.gem, 1)
    {
        this.gemClass = gemClass;
        this.gemType = gemType;
    }

    public ConsumableGem(JsonObject json) : base(json)
    {
        // Absent fields fall back to timed_3 and IncreaseRent.
        gemClass = json.GetEnum<GemsData.GemClass>("gemClass", GemsData.GemClass.timed_3);
        gemType = json.GetEnum<GemsData.PropertyType>("gemType", GemsData.PropertyType.IncreaseRent);

        var stoneStr = json.GetString("stone");
        if(stoneStr != null)
            _stone = GemStone.Deserialize(stoneStr);
    }

    /// <summary>
    /// Created lazily by GetStone and kept afterwards; a stone loaded from "stone" is reused
    /// instead of generated.
    /// </summary>
    GemStone _stone;

    public GemStone GetStone() {
        if(_stone == null)
            _stone = GemStone.GenerateGemStone(gemClass, gemType);
        return _stone;
    }

    /// <summary>
    /// The stone is written only if it exists, so a gem saved before GetStone was called gets a
    /// newly generated stone after reloading.
    /// </summary>
    protected override void FillJsonObject(JsonObject json) {
        base.FillJsonObject(json);
        json["gemClass"] = gemClass.ToString();
        json["gemType"] = gemType.ToString();
        if(_stone != null)
            json["stone"] = _stone.Serialize();
    }

    /// <summary>
    /// Built from the property type name; for example, IncreaseRent gives "gem_IncreaseRent".
    /// </summary>
    public override string resName {
        get { return "gem_" + gemType; }
    }
}
