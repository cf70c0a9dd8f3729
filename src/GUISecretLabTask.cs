/*
 * Shows one lab task row. SetData reads the task's progress and how much of its product is in
 * DataCore.productStorage. It then shows one of three states: short of stock (red counter and Go
 * button), stock ready (green counter and Load button), or completed (markComplete). Load opens
 * WndLabLoad for the same task and calls SetData again when it closes, so the row shows the new
 * stock and progress.
 */
using UnityEngine;

public class GUISecretLabTask : MonoBehaviour
{
	public tk2dTextMesh lblProductCountGreen;
	public tk2dTextMesh lblProductCountRed;
	public tk2dTextMesh lblProductDescr;
	public tk2dBaseSprite iconProduct;
	public tk2dBaseSprite iconBG;
	public GameObject btnGo;
	public GameObject btnLoad;
	public GameObject markComplete;
	
	IQuestTask _task;
	bool       _completed;
	
	public void SetData (IQuestTask task)
	{
		_task = task;
		
		// A task counts as completed once progress reaches count. In that state both counters and
		// both buttons are hidden and only markComplete shows.
		_completed = task.progress >= task.count;
		int count = 0;
		// A product missing from storage reads as zero. For example, stock 3 against count 5 shows
		// "3 / 5" in red with the Go button.
		if (DataCore.Instance.productStorage.ContainsKey(task.destID))
			count = DataCore.Instance.productStorage[task.destID];
		
		lblProductCountGreen.text = count+" / "+task.count;
		lblProductCountRed.text = count+" / "+task.count;
		lblProductCountGreen.transform.parent.gameObject.SetActive(count >= task.count && !_completed);
		lblProductCountRed.transform.parent.gameObject.SetActive(count < task.count && !_completed);
		
		string descr;
		// A description that still begins with "task_" is replaced by the shared template. Either
		// text has "<ProductName>" swapped for the product's localized name.
		if (task.localizedDescription.StartsWith("task_"))
			descr = Localize.Text("task_sl_common_description").Replace("<ProductName>", DataCore.Instance.productData[task.destID].localizedName);
		else
			descr = task.localizedDescription.Replace("<ProductName>", DataCore.Instance.productData[task.destID].localizedName);
		lblProductDescr.text = descr;
		Render.SwitchSprite(iconProduct, DataCore.Instance.productData[task.destID].Image);
		Utilities.FixSpriteScaleBasedOnBack(iconProduct, iconBG, 0.75f, 0.75f);
		
		btnGo.SetActive(count < task.count && !_completed);
		btnLoad.SetActive(count >= task.count && !_completed);
		markComplete.SetActive(_completed);
	}
	
	void ShowTaskDestination()
	{
		// Does nothing for a finished task; otherwise every window is closed before handing off to
		// the task's special destination.
		if (_completed) return;
		WindowsController.Instance.CloseAllWindows();
		_task.special.ShowDestination();
	}
	
	void Load()
	{
		WindowsController.EnqueueWindow(
			Prefabs.WndLabLoad, _task, true, 
			(window) => SetData(_task)
		);
	}
}
