/*
 * Runs the secret lab map, where each sector i is bound to quest "sl_" + (i + 1) and
 * UpdateLabWindow turns that quest's state into an integer on the sector's Animator. A tap on the
 * big button is turned into a 13×13 grid cell and looked up in LaboratoryData. SelectSector then
 * advances the matching quest: unlocking it, opening its task list, or handing out the prize.
 * _SectorBtnPressLocked ignores further taps until UnlockSectorBtn redraws the map. The scroll
 * position is kept in a static field across window instances and restored in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIWndSecretLab : GUIWindow
{
	const string STATE_PARAMETER_NAME = "StateIndex";
	const string QUEST_PREFIX = "sl_";
	/// <summary>
	/// Sector index 4 holds quest sl_5. Start moves that quest from NEW to DEFAULT so it opens
	/// without an unlock tap, and index 4 is also the fallback scroll target.
	/// </summary>
	const string FIRST_LAB_QUEST_NAME = QUEST_PREFIX + "5";
	const int FIRST_LAB_QUEST_INDEX = 4;
	const int PRIZE_MIN_COINS = 3000;
	const int PRIZE_MAX_COINS = 10000;
	const int PRIZE_ROUND_COINS_TO = 100;
	const int PRIZE_MIN_RUBIES = 10;
	const int PRIZE_MAX_RUBIES = 20;
	const float PRIZE_GEM_QUALITY = 0.5f;
	/// <summary>
	/// Grid size for mapping a normalized tap to a cell; LaboratoryData's room table is also 13 by
	/// 13.
	/// </summary>
	const int SIZE_X = 13;
	const int SIZE_Y = 13;
	public GUILabaratoryCargoBay[] sectors;
	public GameObject stateReadyToUnlock;
	public GameObject stateInProgress;
	public GameObject stateReadyToLoad;
	public GameObject statePrizeReady;
	public GameObject openFX;
	public SpriteButton labContentBigButton;
	/// <summary>
	/// Values are written to the Animator integer parameter StateIndex, so changing one changes
	/// which animator state it selects.
	/// </summary>
	private enum SectorState
	{
		SectorReadyToUnlock = 0,
		SectorInProgress = 1,
		SectorCompletedAndPrizeReady = 2,
		SectorReadyToLoad = 3,
		SectorCompleted = 10,
	}
	public static void Show ()
	{
		// The loading indicator is turned on here and off at the end of Start, after the
		// half-second delayed enqueue has built the window.
		WindowsController.ShowLoading(true);

		Timer.Delay(0.5f, ()=>WindowsController.EnqueueWindow(Prefabs.WndLabaratory, null, true));
	}

	static Vector2? lastPosition = null;
	Scroll2Axis scroll;
	public SecretLabFXContainer fx;
	QuestManager questManager;
	Animator[] sAnimators;
	bool _SectorBtnPressLocked = false;

	protected override void Awake ()
	{
		base.Awake ();
		questManager = dataCore.questManager;
		// sAnimators runs parallel to sectors, so an index into one is an index into the other.
		sAnimators = new Animator[sectors.Length];

		scroll = this.GetComponent<Scroll2Axis>();

		for (int i = 0; i < sectors.Length; i++) 
		{
			if (sectors[i] != null) 
			{
				Animator animComponent = sectors[i].GetComponent<Animator>();
				if (animComponent != null) 
				{
					sAnimators[i] = animComponent;
				}	
				GUILabaratoryCargoBay bay = sectors[i].GetComponent<GUILabaratoryCargoBay>();
				if (bay != null)
				{
					bay.SetFXPack(fx);
					// The five state objects are passed in this fixed order.
					bay.SetUpStates(new GameObject[] 
					{
						stateReadyToUnlock, 
						stateInProgress, 
						stateReadyToLoad, 
						statePrizeReady, 
						openFX
					});
					sAnimators[i].Rebind();
				}
			}
		}

		labContentBigButton.onTouchNormilized += TapReceived;
	}

	protected override void Start ()
	{
		base.Start();

		if (questManager.quests.IsExists(FIRST_LAB_QUEST_NAME))
		{
			IQuest quest = questManager.quests.GetQuest(FIRST_LAB_QUEST_NAME);
			if (quest.state == QuestManager.eState.NEW)
			{
				quest.state = QuestManager.eState.DEFAULT;
			}
		}
		
		UpdateLabWindow();
		// lastPosition is static, so a reopened window returns to where the previous one was
		// closed; only the first opening scrolls to the sector FindSectorIndex2Scroll picks.
		if (lastPosition.HasValue)
		{
			scroll.position = lastPosition.Value;
		}
		else
			scroll.TryScrollToPos(sectors[FindSectorIndex2Scroll()].transform.position);

        WindowsController.ShowLoading(false);
	}

	public override void WindowIsActive()
	{
		base.WindowIsActive();
		scroll.active = true;
	}

	public override void WindowIsInactive()
	{
		base.WindowIsInactive();
		scroll.active = false;
	}

	public override void CloseSelf()
	{
		lastPosition = scroll.position;
		base.CloseSelf();
	}
	
	public void UpdateLabWindow()
	{
		for (int i = 0; i < sectors.Length; i++)
        {
            // The completed-quests list wins over a live quest of the same name. A sector with
            // neither keeps its current animator state.
            if (((ICollection<string>)questManager.completeQuests).Contains(QUEST_PREFIX + (i + 1)))
            {
                SetSectorToState (i, SectorState.SectorCompleted);
            }
            else if (questManager.quests.IsExists(QUEST_PREFIX + (i + 1)))
			{
				IQuest quest = questManager.quests.GetQuest(QUEST_PREFIX + (i + 1));
				switch (quest.state) 
				{
				case QuestManager.eState.NEW:
					SetSectorToState(i, SectorState.SectorReadyToUnlock);
					break;
				case QuestManager.eState.POSTQUEST_PRIZE_GOT:
					// A quest whose prize was taken but which is still listed is completed now and
					// shown as done.
					quest.TryComplete();
					SetSectorToState(i, SectorState.SectorCompleted);
					break;
				case QuestManager.eState.POSTQUEST_PRIZE_READY:
					SetSectorToState(i, SectorState.SectorCompletedAndPrizeReady);
					break;
				//квест в процессе
				case QuestManager.eState.DEFAULT:
				case QuestManager.eState.PROGRESS:
					if (IsQuestReadyToLoad(quest))
					{
						SetSectorToState(i, SectorState.SectorReadyToLoad);
					}
					else
					{
						SetSectorToState(i, SectorState.SectorInProgress);
					}
					break;
				}
			}
		}

		dataCore.CheckNewLevel();
	}

	void UnlockSectorBtn()
	{
		UpdateLabWindow();
		_SectorBtnPressLocked = false;
	}

	/// <summary>
	/// id is the 1-based room number, so its sector index is id - 1. Taps stay locked until
	/// UnlockSectorBtn runs, which each handled state reaches directly or through a window
	/// callback.
	/// </summary>
	public void SelectSector(int id)
	{
		string qName = QUEST_PREFIX+id;
		if (questManager.quests.IsExists(qName))
		{
			_SectorBtnPressLocked = true;
			IQuest quest = questManager.quests.Find(x => x.name == qName);
			GUIQuests.FastUpdateQuestList();
			switch (quest.state) 
			{
				case QuestManager.eState.POSTQUEST_PRIZE_READY:
					DeliverPrizeToUser(quest, id, 
						()=>
						{
							quest.state = QuestManager.eState.POSTQUEST_PRIZE_GOT;
							quest.TryComplete();
							SetSectorToState(id-1, SectorState.SectorCompleted);
							UnlockSectorBtn();
						}
					);
					break;
				
				case QuestManager.eState.NEW:
					quest.state = QuestManager.eState.DEFAULT;
					SetSectorToState(id-1, SectorState.SectorInProgress);
					UnlockSectorBtn();
					break;
				
				case QuestManager.eState.DEFAULT:
				case QuestManager.eState.PROGRESS:
					// The tasks window's close callback unlocks taps and redraws the map with any
					// progress made inside it.
					GUIWndSecretLabTasks.ShowTasksWindow(quest, UnlockSectorBtn);
					break;
					
				case QuestManager.eState.POSTQUEST_PRIZE_GOT:
					quest.TryComplete();
					UnlockSectorBtn();
					break;
			}
		}
	}

	void TapReceived (Vector2 position)
	{
		if (_SectorBtnPressLocked || !scroll.active)
			return;

		// Position is normalized with y growing upward, while the table's rows run from the top,
		// so y is flipped. A tap at (0.5, 0.95) gives x = 6 and y = 13 - 12 - 1 = 0, which is room
		// 4; a y of exactly 1.0 gives row -1 and is ignored.
		int x = Mathf.FloorToInt(position.x * SIZE_X);
		int y = SIZE_Y - Mathf.FloorToInt(position.y * SIZE_Y) - 1;

		int? roomNum = LaboratoryData.GetRoomNumber(x, y);
		if (roomNum.HasValue)
		{
			SelectSector(roomNum.Value);
		}
	}

	private void DeliverPrizeToUser(IQuest quest, int id, System.Action onComplete = null)
	{
		// Rooms with a fixed pack get it through LaboratoryData; every other room draws one of
		// three random prizes.
		if (LaboratoryData.TryGiveGatche(id))
		{
			GUIWndPackReceive.Show(null, window=>onComplete.Fire());
		}
		else
		{
			// The int overload of Random.Range excludes its maximum, so prizeType is 0, 1 or 2.
			int prizeType = UnityEngine.Random.Range(0, 3);
			
			int prizeCount = 0;

			switch (prizeType)
			{
			//coins
			case 0:
				// Integer division gives Range(30, 100), an int from 30 to 99, so the payout is
				// 3000 to 9900 coins in steps of 100.
				prizeCount = Mathf.RoundToInt(UnityEngine.Random.Range(
                    PRIZE_MIN_COINS / PRIZE_ROUND_COINS_TO, 
                    PRIZE_MAX_COINS / PRIZE_ROUND_COINS_TO)) * 
					PRIZE_ROUND_COINS_TO;
				GUIWndMoneyToUser.Show(
					new Price(MoneyType.COINS, prizeCount),
					()=> {onComplete.Fire();});
				break;
			
			//rubies
			case 1:
				// Also the int overload, so 10 to 19 rubies.
				prizeCount = Mathf.RoundToInt(UnityEngine.Random.Range(PRIZE_MIN_RUBIES, PRIZE_MAX_RUBIES));
				GUIWndMoneyToUser.Show(
					new Price(MoneyType.RUBIES, prizeCount),
					()=> {onComplete.Fire();});
				break;

			//gem stone
			case 2:
				
				GemStone stone = GemStone.GenerateRandomStone(
					PRIZE_GEM_QUALITY);
				// The stone is added to storage and reported to analytics before WndGemFound
				// opens; onComplete runs when that window closes.
				DataCore.Instance.AddGemStoneToStorage(stone);

				Analytics.GemStoneDrop(stone.GemClass.ToString(), 
				                       stone.FirstPropertyType.ToString(),
				                       GemsData.GemSpawnEvents.SecretLabCompleteRoom.ToString());
				
				WindowsController.EnqueueWindow(Prefabs.WndGemFound, stone, true, 
				                                window=>onComplete.Fire());
				break;
			
			default:
				onComplete.Fire();
				break;
			}
		}
	}

	/// <summary>
	/// sectorIndex is 0-based, one less than the room id.
	/// </summary>
	void SetSectorToState(int sectorIndex, SectorState state)
	{
		if (sectorIndex < 0 || sectorIndex >= sAnimators.Length)
		{
			ALNOMEX.Log.Error("no sector animator with index:" + sectorIndex +", id:"+ (sectorIndex+1));
		}

		if (sAnimators[sectorIndex] != null)
		{
			sAnimators[sectorIndex].SetInteger(STATE_PARAMETER_NAME, (int)state);
		}
	}

	bool IsQuestReadyToLoad(IQuest quest)
	{
		// A task blocks loading only when it is unfinished and stock is below its count. For
		// example, needs of 5 and 3 against stock of 5 and 2 return false unless the second task
		// is already done. A quest with no tasks is ready.
		foreach (IQuestTask task in quest.tasks)
		{
			if (task.count > dataCore.productStorage[task.destID] &&
			    task.progress < task.count) 
			{
				return false;
			}
		}
		
		return true; 
	}

	int FindSectorIndex2Scroll()
	{
		// Picks the first sector whose quest is NEW or has a prize waiting. Failing that it picks
		// the last sector in progress, and failing both, sector index 4.
		int lastInProgress = FIRST_LAB_QUEST_INDEX;
		for (int i = 0; i < sectors.Length; i++)
		{
			IQuest nextQuest = questManager.quests.GetQuest(QUEST_PREFIX+(i+1));
			if (nextQuest != null)
			{
				if (nextQuest.state == QuestManager.eState.NEW || nextQuest.state == QuestManager.eState.POSTQUEST_PRIZE_READY)
				{
					return i;
				}
				else if (nextQuest.state == QuestManager.eState.DEFAULT || nextQuest.state == QuestManager.eState.PROGRESS)
				{
					lastInProgress = i;
				}
			}
		}
		return lastInProgress;
	}
}
