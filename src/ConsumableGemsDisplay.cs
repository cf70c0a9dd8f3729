/*
 * Counts gems after a filter chosen by the gemTypes flags set in the inspector. SetConsumables
 * writes that count, and Displayed returns the same filtered list, so both must keep identical
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class ConsumableGemsDisplay : BaseConsumableDisplay
{
    [Flags]
    public enum GemTypes
    {
        /// <summary>
        /// any is zero, so neither flag test passes and no gem is removed.
        /// </summary>
        any = 0,
        huge    = 1 << 0,
        eternal = 1 << 1,
        hugeEternal = huge | eternal
    }

    public tk2dTextMesh textGemsCount;

    [SerializeField]
    private GemTypes gemTypes;

    public override Type consumableType
    {
        get { return typeof(ConsumableGem); }
    }
    
    public override void SetConsumables(IEnumerable<BaseConsumable> consumables)
    {
        List<BaseConsumable> gemsToDisplay = new List<BaseConsumable>(consumables);
        // With eternal set, classes below ETERNAL drop out; with huge set, classes below HUGE drop
        // out, and so do those from ETERNAL up to but not including SUPER_ELIXIR; hugeEternal
        // applies both steps in turn.
        if ((gemTypes & GemTypes.eternal)  == GemTypes.eternal)
        {
            gemsToDisplay.RemoveAll(g => ((ConsumableGem)g).gemClass < GemClassEnum.ETERNAL);
        }
        if ((gemTypes & GemTypes.huge) == GemTypes.huge)
        {
            gemsToDisplay.RemoveAll(g => ((ConsumableGem)g).gemClass < GemClassEnum.HUGE);
            gemsToDisplay.RemoveAll(g => ((ConsumableGem)g).gemClass < GemClassEnum.SUPER_ELIXIR && ((ConsumableGem)g).gemClass >= GemClassEnum.ETERNAL);
        }

        if (textGemsCount != null)
        {
            int count = gemsToDisplay.Count();
            Utilities.setText(textGemsCount, string.Format("x{0}", count));
        }
    }

    /// <summary>
    /// Фильтр гемов для отображения - можно переопределить
    /// </summary>
    public override IEnumerable<BaseConsumable> Displayed(IEnumerable<BaseConsumable> consumables)
    {
        // Unlike the base filter, this never checks the runtime type: once a flag is set, every
        // element is cast to ConsumableGem, and any other type throws.
        List<BaseConsumable> gemsToDisplay = new List<BaseConsumable>(consumables);
        if ((gemTypes & GemTypes.eternal) == GemTypes.eternal)
        {
            gemsToDisplay.RemoveAll(g => ((ConsumableGem)g).gemClass < GemClassEnum.ETERNAL);
        }
        if ((gemTypes & GemTypes.huge) == GemTypes.huge)
        {
            gemsToDisplay.RemoveAll(g => ((ConsumableGem)g).gemClass < GemClassEnum.HUGE);
            gemsToDisplay.RemoveAll(g => ((ConsumableGem)g).gemClass < GemClassEnum.SUPER_ELIXIR && ((ConsumableGem)g).gemClass >= GemClassEnum.ETERNAL);
        }
        return gemsToDisplay;
    }
}
