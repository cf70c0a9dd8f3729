using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Chest for Bonus will contain content items of different kinds
/// </summary>
public class DailyBonusChestContentItem
{
    public DailyBonusChestContentItem(IDictionary<string, object> srcContent)
    {
        if (srcContent.ContainsKey("type"))
            this.type = (string)srcContent["type"];

        if (srcContent.ContainsKey("item"))
            this.name = (string)srcContent["item"];

        if (srcContent.ContainsKey("count"))
        {
            // Numeric values arrive as long from the parsed data, so they are unboxed as long
            // before narrowing to int.
            this.count = (int)(long)srcContent["count"];
            // Money rewards are multiplied by ten for players in the "b" group of the "price"
            // test.
            if(name == "money" && ABTester.GetValue("price").ToLower().Equals("b")){
                this.count = this.count * 10;
            }
            
        }
    }

    /// <summary>
    /// Type of the content item (const, decor, art, item, decor+art ...)
    /// </summary>
    public string type { get; private set; }

    /// <summary>
    /// Name of the content item (this is id for const stuff, slug for all content)
    /// </summary>
    public string name { get; private set; }

    /// <summary>
    /// Count of items (for stackable items)
    /// </summary>
    public int count { get; private set; }

    /// <summary>
    /// Position and index used when placing this reward as a puzzle piece; set after construction.
    /// </summary>
    public Vector2 puzzleTargetPos { get; set; }
    public int puzzleIndex { get; set; }

    /// <summary>
    /// For printing debug info only
    /// </summary>
    public override string ToString()
    {
        return "type=" + this.type
            + ", name=" + this.name
            + ", count=" + this.count;
    }

}
