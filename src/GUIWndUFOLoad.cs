/*
 * Shows the delivery screen for a UFO bay whose products are all in stock. SetData fills up to
 * three slots with each product's icon and a "have / need" count, such as "3 / 5", and hides slots
 * beyond the quest's task count. LoadBay resets the quest state and takes the required products
 * out of storage. It then closes every window and hands the quest to
 * UFOUtility.TryCompleteUFOQuest, which shows the completion window.
 */
using UnityEngine;

public class GUIWndUFOLoad : GUIWindow
{
    public tk2dBaseSprite[] iconProduct;
    public tk2dBaseSprite[] iconBG;
    public GameObject[] slots;

    public tk2dTextMesh[] lblProductCount;
    public tk2dTextMesh lblXPReward;
    public Transform characterTransform;

    private IQuest _quest = null;

    public void SetData(IQuest quest)
    {
        _quest = quest;
        lblXPReward.text = quest.earnExp.ToString();
        // Only the first three tasks can be displayed, because the window has three slots.
        for (int i = 0; i < 3; ++i)
        {
            if (i < quest.tasks.Count)
            {
                slots[i].SetActive(true);
                int pc = 0;
                if (dataCore.productStorage.ContainsKey(quest.tasks[i].destID))
                    pc = dataCore.productStorage[quest.tasks[i].destID];
                lblProductCount[i].text = pc + " / " + quest.tasks[i].count;
                Render.SwitchSprite(iconProduct[i], DataCore.Instance.productData[quest.tasks[i].destID].Image);
                Utilities.FixSpriteScaleBasedOnBack(iconProduct[i], iconBG[i]);
            }
            else
            {
                slots[i].SetActive(false);
            }
        }
        CharacterData.BuildCharacterAbout(characterTransform.gameObject, _quest.characterImage,
                                          CharacterData.charPresentType.CHARACTER_QUEST);
        alignObjectGroups();
    }

    private void LoadBay()
    {
        _quest.ResetState();

        foreach (IQuestTask task in _quest.tasks)
        {
            DataCore.Instance.productStorage.Remove(task.destID, task.count);
        }
        WindowsController.Instance.CloseAllWindows();
        UFOUtility.TryCompleteUFOQuest(_quest);
    }
}
