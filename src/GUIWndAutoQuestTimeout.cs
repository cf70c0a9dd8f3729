/*
 * Shows a one-time notice that an auto-quest ran out of time. SetData logs the timeout and draws
 * the character, the task icon and the quest name. It then destroys the quest and refreshes the
 * quest list, so the window keeps only its own references. OkClose just closes the window.
 */
using System;
using UnityEngine;

public class GUIWndAutoQuestTimeout :  GUIWindow
{
    public tk2dSprite iconTask;
    public tk2dBaseSprite iconTaskBack;
    public tk2dTextMesh lblDescription;
    public tk2dTextMesh lblName;
    public GameObject charIcon;
    private IQuestTask task;
    private IQuest quest;

    public GUIWndAutoQuestTimeout()
    {
    }

    public void  SetData(IQuest _quest)
    {
        Analytics.AutoquestTimeout(_quest);

        this.quest = _quest;
        
        CharacterData.BuildCharacterAbout(charIcon, quest.characterImage, CharacterData.charPresentType.CHARACTER_QUEST);
        this.task = quest.tasks[0];

        // Sell and unused-production tasks show the image of the product named by destID; the
        // dictionary indexer requires that key to exist.
        if(task.type == TaskData.eTaskType.miniQuestReachAndSellProduct || task.type == TaskData.eTaskType.miniQuestUseUnusedProduction)
        {
            Render.SwitchSprite(iconTask, dataCore.productData[task.destID].Image);
        }
        else
        {
            Render.SwitchSprite(iconTask, this.task.image);
        }
       
        Utilities.FixSpriteScaleBasedOnBack(iconTask, iconTaskBack, 0.75f, 0.75f);
		
        Utilities.setText(this.lblName, quest.localizedName.ToUpper(Localize.GetCulture()));
        _quest.Destroy();
        GUIQuests.UpdateQuestList();
        _quest = (IQuest) null;
    }

    private void OkClose()
    {
        this.CloseSelf();
    }
}
