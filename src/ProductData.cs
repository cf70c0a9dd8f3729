// Product config record: one entry of the "Products" table of the Config plist, with its recipe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ProductData
{
	public class Ingredient
	{
		public ProductData Product { get; private set; }
		public int Count { get; private set; }
		public Ingredient(ProductData product, int count) { Product = product; Count = count; }
	}

	public string Name { get; private set; }
	public string Image { get; private set; }
	public string Technology { get; private set; }
	public string HolidayName { get; private set; }
	public int BuildingTime { get; private set; }
	public int CostGameMoney { get; private set; }
	public int EarnGameMoney { get; private set; }
	public int SellHolidayMoney { get; private set; }
	public int PurchasePrice { get; private set; }
	public bool CanSale { get; private set; }
	public List<Ingredient> Ingredients { get; private set; }
	public List<ProductData> UsedFor { get; private set; }

	// Null for a name that is no product.
	public static ProductData ObjectByName(string name) { ProductData p; return DataCore.Instance.productData.TryGetValue(name, out p) ? p : null; }

	public static Dictionary<string, ProductData> ParseProducts(Hashtable plist)
	{
		Dictionary<string, ProductData> items = new Dictionary<string, ProductData>();
		if (plist == null || !plist.Contains("Products"))
			return items;

		bool priceB = ABTester.GetValue("price").ToLower().Equals("b");
		Dictionary<ProductData, Hashtable> tables = new Dictionary<ProductData, Hashtable>();
		foreach (DictionaryEntry kvpair in (Hashtable)plist["Products"])
		{
			Hashtable d = (Hashtable)kvpair.Value;
			ProductData p = new ProductData();
			p.Name = (string)kvpair.Key;
			p.Image = d.ContainsKey("Image") ? Path.GetFileNameWithoutExtension((string)d["Image"]) : p.Name;
			p.Technology = BuildingData.Str(d, "Technology", string.Empty);
			p.HolidayName = BuildingData.Str(d, "HolidayName", string.Empty);
			p.BuildingTime = BuildingData.ParseSecondsFromDate(BuildingData.Str(d, "BuildingTime", "0"));
			p.CostGameMoney = BuildingData.Int(d, "CostGameMoney", 0) * (priceB ? 10 : 1);
			p.EarnGameMoney = BuildingData.Int(d, "EarnGameMoney", 0) * (priceB ? 10 : 1);
			p.SellHolidayMoney = BuildingData.Int(d, "SellHolidayMoney", 0);
			p.PurchasePrice = BuildingData.Int(d, "PurchasePrice", 0);
			p.CanSale = BuildingData.Bool(d, "CanSale", true);
			p.Ingredients = new List<Ingredient>();
			p.UsedFor = new List<ProductData>();
			tables.Add(p, d);
			items.Add(p.Name, p);
		}
		// The recipe ("Ingredients" names, "IngredientsCount" matched by position, default 1) links products, so it is read
		// once all of them exist; an unknown ingredient name throws KeyNotFoundException.
		foreach (KeyValuePair<ProductData, Hashtable> e in tables)
		{
			List<string> names = BuildingData.StrList(e.Value, "Ingredients");
			List<int> counts = BuildingData.IntList(e.Value, "IngredientsCount", 1);
			for (int i = 0; i < names.Count; i++)
			{
				ProductData ingredient = items[names[i]];
				e.Key.Ingredients.Add(new Ingredient(ingredient, i < counts.Count ? counts[i] : 1));
				if (!ingredient.UsedFor.Contains(e.Key)) ingredient.UsedFor.Add(e.Key);
			}
		}
		return items;
	}

	public string localizedName { get { return Localize.Text("product_" + Name + "_name"); } }
	public string localizedDescription { get { return Localize.Text("product_" + Name + "_description"); } }

	// Something other products are made of.
	public bool IsIngridient { get { return UsedFor.Count > 0; } }

	// Made of other products rather than raw.
	public bool IsComplex() { return Ingredients.Count > 0; }

	// Belongs to a holiday event.
	public bool IsEventProduct() { return !string.IsNullOrEmpty(HolidayName); }

	// Rubies to finish the production at once, at the rate of the buildings' waits.
	public int AccelerationRealMoneyCost(float secondsLeft) { return BuildingData.SecondsToRubies(secondsLeft); }

	public int getSellPrice() { return EarnGameMoney; }
	public int getSellHolidayPrice() { return HolidayEvent.isStarted ? SellHolidayMoney : 0; }

	// Rubies for one unit bought outright: the configured price, else the sell price at the exchange rate (at least 1).
	public int getPurchasePrice()
	{
		if (PurchasePrice > 0) return PurchasePrice;
		int rate = Math.Max(1, DataCore.RubiesToCoins);
		return Math.Max(1, (EarnGameMoney + rate - 1) / rate);
	}

	// Whether the technology is open (learned), as the production windows ask before they produce.
	public bool existTech() { return TechAvailable(); }

	// A product without a technology is always available; otherwise its technology must be learned (level 1 and up).
	public bool TechAvailable()
	{
		if (string.IsNullOrEmpty(Technology)) return true;
		Technology tech;
		return DataCore.Instance.technologies.TryGetValue(Technology, out tech) && tech.level > 0;
	}

	public bool CanProduced(bool checkIngredients)
	{
		if (!TechAvailable()) return false;
		return !checkIngredients || DataCore.Instance.CanProduseProduct(Name);
	}

	// Depth of the recipe: a raw product is order + 1, a product made of others one more than its deepest ingredient.
	public int ProductMaxOrder(int order)
	{
		int max = order + 1;
		foreach (Ingredient i in Ingredients)
			max = Math.Max(max, i.Product.ProductMaxOrder(order + 1));
		return max;
	}

	public override string ToString() { return Name; }
}
