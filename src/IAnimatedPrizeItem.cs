/// <summary>
/// Prize item view that is filled either from chest content or as a puzzle piece with a target
/// position, then animated out after a delay.
/// </summary>
public interface iAnimatedPrizeItem{
	bool isPuzzle{get;}
	void SetData(DailyBonusChestContentItem item);
	void SetDataForPuzzlePart(int puzzleIndex, UnityEngine.Vector3 puzzleTarget);
	void AnimateOut(float _delay);
}
