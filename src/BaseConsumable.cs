/*
 * Models a game item or reward as a type plus a count and round-trips it through JSON.
 * Factory.Create reads the "type" field and builds the matching subclass. For resources it first
 * parses a ConsumableResource only to read its value, then parses the same JSON again into the
 * specific resource subclass. Saving goes through ToJsonObject, which runs the virtual
 * FillJsonObject chain. Each override calls the base first and then adds its own fields, so "type"
 * and "count" are written before "value" and any extras. ToType maps eItemType to the coarse Types
 * category.
 */
using System;
using System.Collections.Generic;

using ALNOMEX;

/// <summary>
/// Базовый класс для представления сущности, которая может быть доступна пользователю.
/// Предполагается, что такая сущность будет иметь имя (name) и количество (count) в числовом представлении.
/// </summary>
public abstract class BaseConsumable
{
    /// <summary>
    /// Member names are the JSON text, because FillJsonObject writes type.ToString(), so renaming a
    /// member changes the saved format.
    /// </summary>
    public enum Types
    {
        /// <summary>
        /// Unknown is the fallback when "type" cannot be read, and FillJsonObject refuses to save
        /// it.
        /// </summary>
        Unknown,
        product,
        inventory,
        resource,
        promo,
        building,
        bankcard
    }
    
    public Types type;
    public int count;

    public BaseConsumable(Types type, int count)
    {
        this.type = type;
        this.count = count;
    }

    public BaseConsumable(JsonObject json)
    {
        type = json.GetEnum<Types>("type", Types.Unknown);
        count = json.GetInt("count");
    }

    #region serialization

    /// <summary>
    /// Фабрика для конвертации подклассов BaseConsumable в BaseConsumable.
    /// Введена для высвобождения других классов от проблем конверсии в/из BaseConsumable.
    /// </summary>
    public class Factory
    {
        /// <summary>
        /// Создать экземпляр класса на основе ранее сериализованного JSON-представления
        /// </summary>
        /// <param name="json">Сериализованное представление</param>
        /// <returns>Объект, созданный по переданному представлению</returns>
        public static BaseConsumable Create(JsonObject json)
        {
            // A missing or unreadable type falls to the default branch and yields a plain
            // Consumable with type Unknown, which can be loaded but throws if saved again.
            switch(json.GetEnum<Types>("type", Types.Unknown)) {
                case Types.resource:
                // Ресурсы подтипизируем согласно их значениям:
                    ConsumableResource res = new ConsumableResource(json);
                    switch(res.resourceValue) {
                        case ConsumableResource.ResourceValues.money:
                            return new ConsumableMoney(json);
                        case ConsumableResource.ResourceValues.rubies:
                            return new ConsumableRubies(json);
                        case ConsumableResource.ResourceValues.wheel_spins:
                            return new ConsumableWheelSpin(json);
                        case ConsumableResource.ResourceValues.holiday_money:
                            return new ConsumableHolidayMoney(json);
                        case ConsumableResource.ResourceValues.gem:
                            return new ConsumableGem(json);
                        // The exp and Unknown resource values have no subclass, so the
                        // ConsumableResource already parsed is returned.
                        default:
                            return res;
                    }

				case Types.promo:
					return new ConsumablePromo(json);
                case Types.bankcard:
                    return new ConsumableBankCard(json);
                case Types.product:
                    return new ConsumableProduct(json);
                case Types.inventory:
                    return new ConsumableInventory(json);
                case Types.building:
                    return new ConsumableBuilding(json);
                default:
                    return new Consumable(json);
            }
        }

        /// <summary>
        /// This is a lazy iterator: each element is built only when enumerated, and enumerating
        /// twice builds new objects each time.
        /// </summary>
        public static IEnumerable<BaseConsumable> Create(JsonArray json)
        {
            foreach(var node in json)
                yield return Create(JsonObject.FromObject(node, false));
        }
    }

    /// <summary>
    /// Сериализует объект в JSON
    /// </summary>
    /// <returns>Объект JSON </returns>
    public JsonObject ToJsonObject()
    {
        JsonObject assetsJson = new JsonObject();
        FillJsonObject(assetsJson);
        return assetsJson;
    }

    protected virtual void FillJsonObject(JsonObject json)
    {
        // Stops a consumable whose type never resolved from being written out as "Unknown".
        if(type == Types.Unknown)
            throw new Exception("Cannot serialize Consumable with type=" + type);

        json["type"] = type.ToString();
        json["count"] = count;
    }

    #endregion

    /// <summary>
    /// Default effect kind for items without a dedicated one; the resource and product subclasses
    /// override it.
    /// </summary>
    public virtual ResourceFlyEffect.ResourceType resType { get { return ResourceFlyEffect.ResourceType.custom; } }

    public virtual string resName { get { return string.Empty; } }

    /// <summary>
    /// All four currency-like item kinds collapse to resource, so the result does not carry the
    /// specific resource value; unlisted kinds give Unknown.
    /// </summary>
    public static Types ToType(eItemType item) {
        switch(item) {
            case eItemType.PRODUCT:
                return Types.product;
            case eItemType.COLLECTION:
                return Types.inventory;
            case eItemType.RUBIES:
            case eItemType.COINS:
            case eItemType.SPIN:
            case eItemType.HOLIDAY:
                return Types.resource;
            case eItemType.PROMO_SUBSCRIPTION:
            case eItemType.PROMO_25SPINS:
                return Types.promo;
            case eItemType.DECORBOX:
                return Types.building;
            default:
                return Types.Unknown;
        }
    }
}

public class Consumable : BaseConsumable
{
    /// <summary>
    /// Identifier whose meaning depends on the subclass, such as a product, collection or building
    /// key.
    /// </summary>
    public string value;

    public Consumable(Types type, string value, int count = 1) : base(type, count)
    {
        this.value = value;
    }

    protected override void FillJsonObject(JsonObject json) {
        base.FillJsonObject(json);
        json["value"] = value;
    }

    public Consumable(JsonObject json) : base(json)
    {
        this.value = json["value"].ToString();
    }
}
