/*
 * Prompts the tutorial to offer a speed-up while the player waits on quest tasks. Init attaches
 * the component to a persistent object and starts a coroutine that waits for loading, then checks
 * every 10 seconds. Each check first scans unfinished tasks of non-mini quests and records the
 * shortest and longest time left, plus the task with the longest. Only then does a level-based
 * switch read those fields. Level 2 looks for a specific house under construction. Levels 3 to 5
 * speed up the longest task's building once even the shortest task exceeds a level threshold.
 */
using System.Collections;
using System;
using System.Linq;
using UnityEngine;

public class TutorialOnlineListener : MonoBehaviour
{
	private static TutorialOnlineListener instance = null;
    private DataCore dataCore;
	private Tutorial tutorial;
    private float maxTimeTaskValue;
    private float minTimeTaskValue;
    private IQuestTaskData maxTimeTask;

	private const string BUILD_TEXT_PREFIX = "build_accelerate";
	private const string PRODUCT_TEXT_PREFIX = "production_accelerate";

	public TutorialOnlineListener(){}
	
	private static TutorialOnlineListener Instance
	{
		get
		{
			if (instance == null)
			{
				// The component is created on first use and reused afterwards.
				instance = PersistentGameObject.GetOrAddComponent<TutorialOnlineListener>();		
			}
			return instance;
		}
	}
	
	/// <summary>
	/// DataCore and the scene's tutorial must exist before this runs; each call starts another
	/// check coroutine.
	/// </summary>
	public static void Init()
    {
        Instance.dataCore = DataCore.Instance;
        Instance.tutorial = SceneControl.Instance.tutorial;
        Instance.StartCoroutine(instance.TestSpecialConditions());
    }
	
	private IEnumerator TestSpecialConditions()
    {
        while (AquapolisGameRules.isLoading)
        {
            yield return new WaitForSeconds(1f);
        }

        while (true)
        {
            // Checks are skipped, but the loop keeps polling, until DataCore exists and rendering
            // is initialised.
            if (DataCore.isDataCoreCreated() && Render.IsInitialized)
            {
                TestLevelDependCond();
            }
            yield return new WaitForSeconds(10f);
        }
    }

    public void TestLevelDependCond()
    {
        // The && order matters: CheckQuestForAllStarted runs only in city mode and refreshes the
        // min and max fields that the switch reads.
        if (dataCore.currentMode == AquapolisGameRules.GameMode.city && CheckQuestForAllStarted() && !WindowsController.isAnyVisible)
        {
            switch (DataCore.Instance.level)
            {
                case 2:
                    IQuest firstMiniQuest = DataCore.questCore.quests.Find(q => q.name == "l2q2");
                    if (firstMiniQuest != null)
                    {
                        // Only a residential_house_1 still under construction with more than 10
                        // units of WaitTime qualifies.
                        ITileBuilding tile = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(t => t.BuildData.Name == "residential_house_1" && t.BuildState == BuildingState.CONSTRUCTING && t.WaitTime > 10);
                        if (tile != null)
                        {
                            // Random.Range with ints excludes the upper bound, so the text key
                            // ends in 1 or 2, for example "build_accelerate1".
                            tutorial.StartSpecialSpeedUp(tile, BUILD_TEXT_PREFIX + UnityEngine.Random.Range(1, 3));
                        }
                    }
                    break;
                case 3:
                    // Thresholds apply to the shortest remaining task; for example, at level 4
                    // tasks with 12 and 40 left give a minimum of 12, so no prompt appears.
                    if (minTimeTaskValue > 10)
                    {
                        FindTileAndStartSpeedUp();
                    }
                    break;
                case 4:
                    if (minTimeTaskValue > 15)
                    {
                        FindTileAndStartSpeedUp();
                    }
                    break;
                case 5:
                    if (minTimeTaskValue > 20)
                    {
                        FindTileAndStartSpeedUp();
                    }
                    break;
            }
        }
    }

    private void FindTileAndStartSpeedUp()
    {
        // Reached only after CheckQuestForAllStarted returned true, which means maxTimeTask was
        // set.
        if (maxTimeTask == null)
        {
            throw new InvalidOperationException("maxTimeTask not set");
        }
        if (tutorial == null)
        {
            throw new InvalidOperationException("tutorial not set");
        }
        var destId = maxTimeTask.destID;
        // Production tasks match a building producing the product named by destID, build tasks
        // match a building whose name equals it, and any other task type does nothing.
        if (maxTimeTask.type == TaskData.eTaskType.product)
        {
            ITileBuilding tile = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(t => t.IsProdutionInProgress && destId == t.ActiveProduct.Name);
            if (tile != null)
            {
                tutorial.StartSpecialSpeedUp(tile, PRODUCT_TEXT_PREFIX + UnityEngine.Random.Range(1, 3));
            }
        }
        else if (maxTimeTask.type == TaskData.eTaskType.build)
        {
            ITileBuilding tile = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(t => t.Name == destId);
            if (tile != null)
            {
                tutorial.StartSpecialSpeedUp(tile, BUILD_TEXT_PREFIX + UnityEngine.Random.Range(1, 3));
            }
        }
    }

    private bool CheckQuestForAllStarted()
    {
        if (AquapolisGameRules.isLoading)
        {
            return false;
        }

        // Reset on each call so values from an earlier scan never carry over.
        minTimeTaskValue = float.MaxValue;
        maxTimeTaskValue = 0;
        maxTimeTask = null;

        foreach (var quest in dataCore.questManager.quests.Where(q => !q.isMiniQuest))
        {
            foreach(var questTask in quest.tasks)
            {
                if (questTask.progress < questTask.count)
                {
                    float timeLeft = questTask.CheckForStartedReturnTimeLeft();
                    // A negative time left marks an unfinished task that has not started, which
                    // cancels any prompt.
                    if (timeLeft < 0)
                    {
                        return false;
                    }
                    if (timeLeft < minTimeTaskValue)
                    {
                        minTimeTaskValue = timeLeft;
                    }

                    // The strict comparison keeps the first of equal tasks, and a task with 0 left
                    // never becomes maxTimeTask.
                    if (timeLeft > maxTimeTaskValue)
                    {
                        maxTimeTaskValue = timeLeft;
                        maxTimeTask = questTask;
                    }
                }
            }
        }
        
        // maxTimeTask is cleared on each call, so this is true only when an unfinished task exists now.
        return maxTimeTask != null;
    }
}
