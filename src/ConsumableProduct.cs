/*
 * Product consumable whose value is a key into DataCore.productData. product returns null before
 * DataCore exists, and resName gives the product's Image, or the raw value when the key is
 * unknown.
 */
using System.Collections.Generic;
using System.Linq;

using ALNOMEX;

public class ConsumableProduct : Consumable
{
    public ConsumableProduct(JsonObject json) : base(json) {
        // "rand" is replaced at load time by a random key among products whose TechAvailable() is
        // true, with "wheat_lotus" passed to GetRandomElement.
        if(value == "rand") {
            var marketProducts = new List<string>(DataCore.Instance.productData.Where(pd => pd.Value.TechAvailable()).Select(e => e.Key));
            value = marketProducts.GetRandomElement("wheat_lotus");
        }
    }

    public ConsumableProduct(Types type, string name, int count) : base(type, name, count) { }

    public ProductData product {
        get {
            if(!DataCore.isDataCoreCreated())
                return null;
            ProductData prod;
            DataCore.Instance.productData.TryGetValue(value, out prod);
            return prod;
        }
    }

    public override ResourceFlyEffect.ResourceType resType { get { return ResourceFlyEffect.ResourceType.product; }}
    public override string resName {
        get {
            ProductData prod;
            if(DataCore.Instance.productData.TryGetValue(value, out prod))
                return prod.Image;
            return value;
        }
    }
}
