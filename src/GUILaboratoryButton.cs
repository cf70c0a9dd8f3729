/*
 * Drives the secret-lab quest button. A quest counts as a lab quest when its quest data is flagged
 * isSecretLabQuest. On Start, lab quests already in the completed list are destroyed. UpdateState
 * shows a check mark when some unfinished lab quest could be turned in now. Otherwise it shows a
 * badge with the number of NEW, uncompleted lab quests. ShowProgress shows one task's stored
 * product count against its target. ShowTarget opens the lab window, or points the map at the UFO
 * tile until the lab is researched.
 */
using UnityEngine;

/// <summary>
/// PREVIOUS NAME "GUILabaratoryNotification"
/// </summary>
public class GUILaboratoryButton : MonoBehaviour, ISpecialQuestButton
{
    [SerializeField]
    public GameObject checkMark;
    [SerializeField]
    public GameObject progressMark;
    [SerializeField]
    public GameObject arrow;
    [SerializeField]
    public tk2dTextMesh lblNewBaysCount;
    [SerializeField]
    public Animation progressAnim;
    [SerializeField]
    public tk2dTextMesh lblProgressCount;
    [SerializeField]
    public tk2dBaseSprite iconProgress;
    [SerializeField]
    public tk2dBaseSprite iconProgressBg;

	// Use this for initialization
	void Start ()
    {
        // Lab quests whose names are already in completeQuests are logged as a warning and
        // destroyed.
        for (int i = 0; i < DataCore.questCore.quests.Count; i++)
        {
            var quest = DataCore.questCore.quests[i];
            if (IsSelfQuest(quest) && DataCore.questCore.completeQuests.Contains(quest.name))
            {
                ALNOMEX.Log.Warning("FALLBACK destroyed quest:" + quest.name);
                quest.Destroy();
            }
        }
	}
    
    /// <summary>
    /// The badge is the label's parent object. It is hidden outright when a quest can be completed,
    /// and otherwise shown only for a count above zero.
    /// </summary>
    public void UpdateState()
    {
       if (IsHasCompleted())
        {
            lblNewBaysCount.transform.parent.gameObject.SetActive(false);
            checkMark.SetActive(true);
        }
        else
        {
            var count = CountNewBays();
            lblNewBaysCount.text = count.ToString();
            lblNewBaysCount.transform.parent.gameObject.SetActive(count > 0);
            checkMark.SetActive(false);
        }
    }

    /// <summary>
    /// Quests with no entry in questDatas are never lab quests.
    /// </summary>
    public bool IsSelfQuest(IQuest quest)
    {
        return DataCore.questCore.questDatas.ContainsKey(quest.name) && DataCore.questCore.questDatas[quest.name].isSecretLabQuest;
        
    }

    /// <summary>
    /// Products absent from storage count as 0. With 3 stored and a target of 10, the label reads
    /// "3/10".
    /// </summary>
    public void ShowProgress(IQuestTask task)
    {
        Render.SwitchSprite(iconProgress, DataCore.Instance.productData[task.destID].Image);

        Utilities.FixSpriteScaleBasedOnBack(iconProgress, iconProgressBg, 1.0f, 1.0f);
        
        int count = 0;
        if (DataCore.Instance.productStorage.ContainsKey(task.destID))
        {
            count = DataCore.Instance.productStorage[task.destID];
        }
        
        lblProgressCount.text = count.ToString() + "/" + task.count;
        progressAnim.Play();
    }

    public void ShowTarget()
    {
        if (UFOUtility.IsLabResearched())
        {
            GUIWndSecretLab.Show();
        }
        else
        {
            Utilities.ShowTileOnMap(UFOUtility.getUFOTile);
        }
    }

    /// <summary>
    /// A task is satisfied when its progress or the stored amount of its product reaches
    /// task.count. With count 5, progress 2 and 5 in storage, it is satisfied. The first unfinished
    /// lab quest whose tasks are all satisfied stops the scan. A quest with no tasks counts as
    /// satisfied.
    /// </summary>
    private bool IsHasCompleted()
    {
        var completed = false;

        foreach (var quest in DataCore.questCore.quests)
        {
            if (IsSelfQuest(quest) && !DataCore.questCore.completeQuests.Contains(quest.name)) 
            {
                bool closeToCompleted = true;
                for (int j = 0; j < quest.tasks.Count; j++)
                {
                    IQuestTask task = quest.tasks[j];
                    int count = 0;
                    if (DataCore.Instance.productStorage.ContainsKey(task.destID))
                    {
                        count = DataCore.Instance.productStorage[task.destID];
                    }

                    if (task.progress < task.count && count < task.count)
                    {
                        closeToCompleted = false;
                        break;
                    }
                }     
                
                if (closeToCompleted)
                {
                    completed = true;
                    break;
                }
            }            
        }

        return completed;
    }

    /// <summary>
    /// Counts lab quests in state NEW that are not yet in completeQuests.
    /// </summary>
    private int CountNewBays()
    {
        var count = 0;        

        foreach (var quest in DataCore.questCore.quests)
        {
            if (IsSelfQuest(quest) && quest.state == QuestManager.eState.NEW && !DataCore.questCore.completeQuests.Contains(quest.name))
            {
                ++count;
            }           
        }

        return count;
    }
}
