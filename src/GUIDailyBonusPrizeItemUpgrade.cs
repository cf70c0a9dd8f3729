/*
 * Plays the reveal for an upgrade reward, which takes no data. AnimateOut detaches the leaf,
 * shrinks the card's first child and moves the leaf to the centre point. After one more second it
 * flies the leaf to the target point while shrinking it to nothing with a cubic ease-out.
 */
using UnityEngine;

public class GUIDailyBonusPrizeItemUpgrade : MonoBehaviour, iAnimatedPrizeItem
{
    public GameObject leaf;
    public GameObject leafCenterPos;
    public GameObject leafTargetPos;
    public float LEAF_DELAY = 2f;

    public bool isPuzzle { get { return false; } }

    public void SetData(DailyBonusChestContentItem item)
    {

    }

    public void SetDataForPuzzlePart(int puzzleIndex, Vector3 puzzleTarget)
    {
    }


    public void AnimateOut(float _delay)
    {
        this.leaf.transform.parent = this.transform.parent;

        iTween.ScaleTo(this.transform.GetChild(0).gameObject, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 0.5f, "delay", _delay + LEAF_DELAY));

        iTween.MoveTo(this.leaf, iTween.Hash("position", this.leafCenterPos.transform.position, "time", 0.5f, "delay", _delay + LEAF_DELAY));
        // With _delay 0 and LEAF_DELAY 2, the move to centre runs from 2 to 2.5 s. The final move
        // runs from 3 to 4 s, and the shrink runs from 3 to 5 s.
        iTween.ScaleTo(this.leaf, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 2f, "easetype", iTween.EaseType.easeOutCubic, "delay", _delay + LEAF_DELAY + 1));
        iTween.MoveTo(this.leaf, iTween.Hash("position", this.leafTargetPos.transform.position + new Vector3(0f, 0f, -0.1f), "time", 1f, "delay", _delay + LEAF_DELAY + 1));
    }
}
