/*
 * Drives the quest-bar button for UFO quests through the ISpecialQuestButton contract. Start
 * removes any UFO quest whose name is already in the completed list. UpdateState shows either the
 * new-bays badge or the check mark, and ShowProgress plays a per-task progress animation.
 * ShowTarget either opens the UFO window or points the camera at the building. State lives only in
 * the scene objects assigned in the inspector, and nothing is cached between calls.
 */
using UnityEngine;
using System;

public class GUIUFOButton : MonoBehaviour, ISpecialQuestButton
{
	public GameObject checkMark;
	public GameObject progressMark;
	public GameObject arrow;

	public tk2dTextMesh lblNewBaysCount; //! if 0 gameObject inActive
	
    //! Single task
	public Animation progressAnim;
	public tk2dTextMesh lblProgressCount; //! task.progress / task.count
	public tk2dBaseSprite iconProgress; //! task.image
	public tk2dBaseSprite iconProgressBg;

	private void Start()
	{
		for (int i = 0; i < DataCore.questCore.quests.Count; i++) {
			var item = DataCore.questCore.quests[i];
			if (item.isUFOQuest && DataCore.questCore.completeQuests.Contains(item.name)) {
				ALNOMEX.Log.Warning("FALLBACK destroyed quest:" + item.name);
				item.Destroy();
			}
		}
	}

	public void UpdateState()
	{
		if (UFOUtility.IsHasCompletedBay()) {
			// A completed bay takes priority: the badge is hidden even if new bays also exist, and
			// only the check mark shows.
			this.lblNewBaysCount.transform.parent.gameObject.SetActive(false);
			this.checkMark.SetActive(true);
		}
		else {
			var newBaysCount = UFOUtility.CountNewBays();
			this.lblNewBaysCount.text = newBaysCount.ToString();
			// The badge's parent is hidden when the count is zero, so a "0" badge never appears.
			this.lblNewBaysCount.transform.parent.gameObject.SetActive(newBaysCount > 0);
			this.checkMark.SetActive(false);
		}
	}

	public bool IsSelfQuest(IQuest quest)
	{
		return quest.isUFOQuest;
	}

	public void ShowProgress(IQuestTask task)
	{
		Render.SwitchSprite(this.iconProgress, task.image);
		Utilities.FixSpriteScaleBasedOnBack(this.iconProgress, this.iconProgressBg, 1f, 1f);
		this.lblProgressCount.text = task.progress + "/" + task.count;
		this.progressAnim.Play();
	}

	public void ShowTarget()
	{
		var tile = Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(x => x.Name == "quest_house12");
		if (tile != null) {

			var territory = tile.GetTerritory();
			if (territory != null) {

				// A missing tile or territory leaves this method doing nothing. A purchased
				// territory opens the window; otherwise the camera moves to the building and an
				// arrow marks it.
				if (territory.purchased) {
					GUIWndUFO.Show();
				}
				else {
					SceneControl.Instance.MoveCamToBuilding(tile);
					Render.Instance.MakeArrowForTile(tile);
				}
			}
		}
	}

}
