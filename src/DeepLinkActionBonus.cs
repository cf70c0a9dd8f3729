/*
 * Grants the consumables of a bonus deep link through the pack-receive window and reports
 * completion right after that call, without waiting for the window.
 */
using System;
using UnityEngine;
using ALNOMEX;

public class DeepLinkActionBonus : DeepLinkAction
{
    public const string ACTION_ID = "bonus";
    public BaseConsumable[] consumables { get; private set; }

    public DeepLinkActionBonus(BaseConsumable[] consumables)
    {
        this.consumables = consumables;
    }

    public override void Process(Action onComplete)
    {
        GUIWndPackReceive.ProvideAndShow(consumables);
        onComplete.Fire();
    }
}
