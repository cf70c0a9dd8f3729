/*
 * Shows a happiness percentage and a matching smile. SetData stores the value and starts at most
 * one coroutine, so repeated calls within a frame only update the target. The coroutine sets the
 * label at the end of the frame and switches the smile after any number animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HappinessControl : MonoBehaviour
{
    public tk2dTextMesh lblValue;
    public List<GameObject> smiles;
    public List<string> localizationKeys;

    private const int HAPPY_LOW = 75;
    private const int HAPPY_HIGH = 100;

    private int happyIndex;
    private int targetValue;

    private Coroutine waitAndStartEffect;
    
    public void SetData(int val)
    {
        targetValue = val;

        if (waitAndStartEffect == null && gameObject.activeInHierarchy)
            waitAndStartEffect = StartCoroutine(WaitAndStart());
    }

    private void OnDisable()
    {
        // Unity stops coroutines on disable, so the handle is cleared to let the next SetData
        // start a new one.
        waitAndStartEffect = null;
    }

    System.Collections.IEnumerator WaitAndStart()
    {
        yield return new WaitForEndOfFrame();

        var effect = lblValue.gameObject.GetComponent<tk2dTextMeshEffect>();
        float delay = 0;
        if (effect != null && effect.ShowNumber(targetValue, "%"))
        {
            delay = 0.75f;
        }
        else
            Utilities.setText(lblValue, targetValue + "%");

        // 0 gives 3, any other value up to 75 gives 2, 100 or more gives 0, and the rest give 1;
        // for example, 80 selects smile 1.
        int currentIndex = happyIndex = targetValue == 0 ? 3 : 
            targetValue <= HAPPY_LOW ? 2 : targetValue >= HAPPY_HIGH ? 0 : 1;

        Timer.Delay(delay, () =>
        {
            for (int i = 0; i < smiles.Count; i++)
                smiles[i].SetActive(currentIndex == i);
        });

        waitAndStartEffect = null;
    }

    public string LocalizeHint()
    {
        // Uses the index from the last finished update, or 0 before any.
        return localizationKeys[happyIndex];
    }
}
