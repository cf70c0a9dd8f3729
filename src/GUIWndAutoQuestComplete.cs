/*
 * Completion window for a product autoquest. SetData fills the captions, the reward and one icon
 * per task. Buy sells each task's products and adds the difference between the reward and the sale
 * value as bonus coins. It then destroys the quest, schedules a quest-list reload and closes the
 * window.
 */
using System;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using TimerCtrl = Timer.IControl;

public class GUIWndAutoQuestComplete : GUIWindow 
{
	public tk2dTextMesh lblCaption;
	public tk2dTextMesh lblDescription;
	public tk2dTextMesh lblRewardValue;
	public GameObject charHelper;

	public ProductIcon[] poductIcons;
	public float poductIconsOffset = 1f;

	private IQuest mQuest;
	private int profitFromSell;

	public void SetData(IQuest quest)
	{
		AudioManager.PlaySound(AudioManager.SoundID.TASK_COMPLETE);

		mQuest = quest;

		profitFromSell = mQuest.reward.count;

		Utilities.setText(lblCaption, mQuest.localizedName);
		if(lblDescription != null)
			Utilities.setText(lblDescription, mQuest.localizedDescription);

		for (int i = 0; i < poductIcons.Length; i++)
		{
			poductIcons[i].gameObject.SetActive(false);
		}

		for (int i = 0; i < quest.tasks.Count; i++)
		{
			// Icons step left from the centre. With 2 tasks and offset 1, they sit at x = −1 and x
			// = −2; poductIcons must have at least as many entries as there are tasks.
			poductIcons[i].transform.position = new Vector3(-poductIconsOffset * (quest.tasks.Count * 0.5f + i), 0.0f, -0.1f);

			poductIcons[i].gameObject.SetActive(true);
			poductIcons[i].SetData(quest.tasks[i]);
		}
		Utilities.setText(lblRewardValue, profitFromSell.ToString());
		CharacterData.BuildCharacterAbout(charHelper, mQuest.characterImage, CharacterData.charPresentType.CHARACTER_QUEST);

		alignObjectGroups();
	}

	private void Buy()
	{
		var product_sell_sum = 0;
		foreach (var task in mQuest.tasks)
			product_sell_sum += DataCore.SellProduct(task.destID, task.count).count;
		// With a reward of 100 and sales worth 70, 30 coins are added. A negative bonus adds
		// nothing and is reported with the task product IDs.
		var bonus = profitFromSell - product_sell_sum;

		if (bonus < 0)
		{
			var details = new StringBuilder();
			foreach (var ft in mQuest.tasks)
			{
				details.Append(ft.destID);
				details.Append(' ');
			}
			LogMonitor.ReportError(string.Format("Product autoquest award {0} is less then products' ({1}) sell sum {2}", profitFromSell, details, product_sell_sum));
		}
		else
		{
			DataCore.AddCoins(bonus);
		}

		mQuest.Destroy();
		GUIQuests.UpdateQuestList();

		Analytics.AutoquestComplete(mQuest);
		SceneControl.CloudSaveTrigger(CloudSaveTriggers.Types.autoQuest);

		CloseSelf();
	}
}
