/*
 * Promo consumable whose JSON value names a PromoValues member; an unrecognised value loads as
 * Unknown but throws on save.
 */
using System;

using ALNOMEX;

public class ConsumablePromo : BaseConsumable
{
    public enum PromoValues
    {
        Unknown,

        subscription,
        _25wofspinspromo
    }

    public PromoValues promoValue;

    public ConsumablePromo(PromoValues value, int count = 1) : base(Types.promo, count)
    {
        promoValue = value;
    }

    public ConsumablePromo(JsonObject json) : base(json)
    {
        var v = json["value"].ToString();
        // "25wofspinspromo" starts with a digit and cannot be an enum name, so it is mapped to
        // _25wofspinspromo by hand here and mapped back in FillJsonObject.
        if(v == "25wofspinspromo")
            promoValue = PromoValues._25wofspinspromo;
        else
            promoValue = StringUtils.ParseEnumOrDefault<PromoValues>(v, PromoValues.Unknown);
    }

    protected override void FillJsonObject(JsonObject json) {
        base.FillJsonObject(json);

        if(promoValue == PromoValues.Unknown)
            throw new Exception("Cannot serialize promoValue=" + promoValue);

        if(promoValue == PromoValues._25wofspinspromo)
            json["value"] = "25wofspinspromo";
        else
            json["value"] = promoValue.ToString();
    }
}
