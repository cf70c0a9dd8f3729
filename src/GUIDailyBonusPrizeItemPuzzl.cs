/*
 * Shows one puzzle-piece reward. SetDataForPuzzlePart activates the chosen piece and stores its
 * landing point. AnimateOut then shrinks the card, moves the piece to the centre point, and after
 * a pause grows it, flies it to the target and plays the bonus jingle. SetDataForPuzzlePart must
 * run first.
 */
using UnityEngine;

public class GUIDailyBonusPrizeItemPuzzl : MonoBehaviour, iAnimatedPrizeItem
{
    public tk2dTextMesh lbl_count;
    public GameObject[] puzzles;
    public GameObject puzzleCenterPos;
    
    private Vector3 targetPos;
    private GameObject currentPuzzlePart;

    public float PUZZLE_DELAY = 2f;

    public bool isPuzzle { get { return true; } }

    public void SetData(DailyBonusChestContentItem item)
    {
    }

    public void SetDataForPuzzlePart(int puzzleIndex, Vector3 puzzleTarget)
    {
        this.targetPos = puzzleTarget;
        // puzzleIndex must be a valid index into puzzles.
        this.currentPuzzlePart = puzzles[puzzleIndex];
        this.currentPuzzlePart.SetActive(true);
        Utilities.setText(this.lbl_count, "x1");
    }

    // PUBLIC METHODS

    public void AnimateOut(float _delay)
    {
        this.currentPuzzlePart.transform.parent = this.transform.parent;

        iTween.ScaleTo(this.transform.GetChild(0).gameObject, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 0.5f, "delay", _delay + PUZZLE_DELAY));

        iTween.MoveTo(currentPuzzlePart, iTween.Hash("position", this.puzzleCenterPos.transform.position, "time", 0.5f, "delay", _delay + PUZZLE_DELAY));
        // With _delay 0 and PUZZLE_DELAY 2, the piece reaches the centre between 2 and 2.5 s, then
        // grows and flies from 3.5 to 4.5 s, and the jingle plays at 3.5 s.
        iTween.ScaleTo(currentPuzzlePart, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 1f, "delay", _delay + PUZZLE_DELAY+1.5f));
        iTween.MoveTo(currentPuzzlePart, iTween.Hash("position", this.targetPos + new Vector3(0f, 0f, -0.1f), "time", 1f, "delay", _delay + PUZZLE_DELAY+1.5f));
        Timer.Delay(_delay + PUZZLE_DELAY + 1.5f, delegate
        {
            AudioManager.PlaySound(AudioManager.SoundID.JINGLE_BONUS, 1f);
        });
    }
}
