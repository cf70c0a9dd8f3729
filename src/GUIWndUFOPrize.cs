/*
 * Shows a UFO prize window whose currency icon and count come from a Price.
 */
using System;
using UnityEngine;

// ufo reward UI-window
public class GUIWndUFOPrize : GUIWindow
{
    public GameObject contCoins;
    public GameObject contRubies;
    public tk2dTextMesh lblCountValue;

    private Action labelsUpdateUnlocker;

    private GUIWndUFOPrize()
    {
        prefabID = Prefabs.WndUFOPrize;
    }

    public void SetData(Price price)
    {
        // Both containers are set on each call, so reusing the window for another price hides the
        // previous icon.
        contCoins.SetActive(price.IsCoins());
        contRubies.SetActive(price.IsRubies());

        lblCountValue.text = price.amount.ToString();
    }
}
