/*
 * Lays out the current mini-quests as cards in a grid. Start captures the card size from the
 * hidden template and builds the first layout. UpdateData destroys cards whose quest is gone and
 * lays the rest out again. The static instance lets other code refresh the open window.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Random = UnityEngine.Random;


public class GUIWndAllQuest : GUIWindow
{
	public int COLS = 6;
	public int CELLS_ON_PAGE = 18;
	public float CELLS_SPACING_X = 1.16f;
	public float CELLS_SPACING_Y = 1.06f;

	public tk2dTextMesh lblQuestsCount;
	public tk2dTextMesh lblNoQuests;

	public QuestSlot questSlot;

	private List<QuestSlot> slots;
	private Bounds cardBounds;
	
	public static GUIWndAllQuest instance = null;

	private void AddCell(IQuest quest, int questCounter)
	{
		// Cards are reused by quest reference, and only new ones are cloned from the inactive
		// template.
		var s = slots.Find(slot => slot.Quest == quest);
		if (s == null)
		{
			s = Instantiate(questSlot.gameObject, questSlot.transform.position, Quaternion.identity).GetComponent<QuestSlot>();
			s.gameObject.SetActive(true);
			slots.Add(s);
			s.transform.parent = questSlot.transform.parent;
			s.SetData(quest);
		}
		else if(quest.tasks[0].type == TaskData.eTaskType.miniQuestReachAndSellProduct)
		{
			// Existing sell-product mini-quest cards try to complete and then refresh.
			quest.TryComplete();
			s.SetData(quest);
		}
		
		float centerDX = cardBounds.size.x * CELLS_SPACING_X * (COLS / 2);
		// With 6 columns and 18 cells per page there are 3 rows. Cell 7 lands in column 1, row 1:
		// two card widths left of centre and vertically centred.
		s.transform.localPosition = new Vector3(getXForCell(questCounter) * cardBounds.size.x * CELLS_SPACING_X - centerDX, -getYForCell(questCounter) * cardBounds.size.y * CELLS_SPACING_Y + (CELLS_ON_PAGE / COLS - 1) * cardBounds.size.y * CELLS_SPACING_Y * 0.5f, 0.0f);
	}

	private void ShowQuests()
	{
		int questCounter = 0;

		List<IQuest> quests = DataCore.questCore.quests.FindAll(q => q.isMiniQuest);
		foreach (IQuest quest in quests)
		{
			
			// At most 10 cards are placed, but the label counts every mini-quest.
			if(questCounter < 10)
			{
				AddCell(quest, questCounter);
			}
			
			questCounter++;
		}

		lblNoQuests.gameObject.SetActive(questCounter == 0);
		
		lblQuestsCount.text = questCounter.ToString();

		this.Invoke("UpdateLabels", 2f);
	}

	public void UpdateLabels()
	{
	}

	protected override void Start()
	{
		base.Start();

		instance = this;

		slots = new List<QuestSlot>();

		cardBounds = questSlot.frame.GetComponent<Renderer>().bounds;
		questSlot.gameObject.SetActive(false);

		ShowQuests();
		UpdateLabels();
	}

	public override bool IsCanCoveredBy(Prefabs prefab)
	{
		return (prefab == Prefabs.WndAutoQuestCompleteLight || prefab == Prefabs.WndTasksLight || prefab == Prefabs.GUIWndAutoQuestTasksLight || prefab == Prefabs.WndQuestCompleteLight);
	}

	public void UpdateData()
	{
		List<IQuest> quests = DataCore.questCore.quests.FindAll(q => q.isMiniQuest);
		
		// Cards whose quest is no longer a mini-quest are removed before the layout is rebuilt.
		var ss = slots.FindAll(s => !quests.Contains(s.Quest));
		foreach (var s in ss)
		{
			slots.Remove(s);
			s.gameObject.SetActive(false);
			Destroy(s.gameObject);
		}

		ShowQuests();
	}

	private float getXForCell(int n)
	{
		return n < CELLS_ON_PAGE ? n % COLS : Mathf.Floor(n / (CELLS_ON_PAGE / COLS));
	}

	private float getYForCell(int n)
	{
		return n < CELLS_ON_PAGE ? Mathf.Floor(n / COLS) : n % (CELLS_ON_PAGE / COLS);
	}

	private void OnDestroy()
	{
		instance = null;
	}
}
