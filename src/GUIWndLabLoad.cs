/*
 * Confirms delivery of a lab task's product. SetData shows the stock against the required count,
 * the product icon and the quest's character. LoadBay spends the product and skips the task; if
 * every task of the quest then has progress at or above its count, it marks the quest
 * POSTQUEST_PRIZE_READY before closing.
 */
using UnityEngine;

public class GUIWndLabLoad : GUIWindow
{
	public tk2dBaseSprite iconProduct;
	public tk2dBaseSprite iconBG;
	public tk2dTextMesh   lblProductCount;
	public Transform      characterTransform;

	IQuestTask _task;

	public void SetData(IQuestTask task)
	{
		_task = task;
		
		int count = 0;
		if (dataCore.productStorage.ContainsKey(_task.destID))
			count = dataCore.productStorage[_task.destID];
		
		lblProductCount.text = count+" / "+_task.count;
		Render.SwitchSprite(iconProduct, DataCore.Instance.productData[_task.destID].Image);
		Utilities.FixSpriteScaleBasedOnBack(iconProduct, iconBG, 0.75f, 0.75f);
		
		CharacterData.BuildCharacterAbout(characterTransform.gameObject, _task.quest.characterImage, CharacterData.charPresentType.CHARACTER_QUEST);
		alignObjectGroups();
	}

	void LoadBay()
	{
		// No stock check is made here; GUISecretLabTask only enables its Load button when stock
		// covers task.count.
		DataCore.Instance.productStorage.Remove(_task.destID, _task.count);
		_task.Skip();

		int complete = 0;
		for(int i = 0; i < _task.quest.tasks.Count; i++)
		{
			IQuestTask task = _task.quest.tasks[i];
			if(task.count <= task.progress)
			{
				complete ++;
			}
		}

		// A quest with no tasks also passes this test, since 0 >= 0.
		if(complete >= _task.quest.tasks.Count)
		{
			_task.quest.state = QuestManager.eState.POSTQUEST_PRIZE_READY;
		}

		CloseSelf();
	}
}
