/*
 * Fills one task row of a UFO quest by comparing the stored amount of the task's product with the
 * task's target. The comparison chooses the green or red counter and the go button or the
 * completion mark. SetData must run before ShowTaskDestination, which reads the task and the
 * completion flag that SetData stores.
 */
using System;
using UnityEngine;

public class GUIUFOTask : MonoBehaviour
{
	public tk2dTextMesh lblProductCountGreen;
	public tk2dTextMesh lblProductCountRed;
	public tk2dTextMesh lblProductDescr;
	public tk2dBaseSprite iconProduct;
	public tk2dBaseSprite iconBG;
	public GameObject btnGo;
	public GameObject markComplete;

	private IQuestTask _task;
	private bool _completed;

	public void SetData(IQuestTask task)
	{
		_task = task;

		var count = 0;
		// A product with no storage entry counts as zero held.
		if (DataCore.Instance.productStorage.ContainsKey(task.destID))
		{
			count = DataCore.Instance.productStorage[task.destID];
		}

		this.lblProductCountGreen.text = count + " / " + task.count;
		this.lblProductCountRed.text = count + " / " + task.count;

		// For example, holding 7 of a target of 10 shows the red "7 / 10" and the go button.
		// Holding 10 or more shows the green label and the check mark.
		this.lblProductCountGreen.transform.parent.gameObject.SetActive(count >= task.count);
		this.lblProductCountRed.transform.parent.gameObject.SetActive(count < task.count);

		var descr = task.localizedDescription.Replace("<ProductName>", DataCore.Instance.productData[task.destID].localizedName);
		this.lblProductDescr.text = descr;

		Render.SwitchSprite(this.iconProduct, DataCore.Instance.productData[task.destID].Image);
		Utilities.FixSpriteScaleBasedOnBack(this.iconProduct, this.iconBG, 0.75f, 0.75f);

		this.btnGo.gameObject.SetActive(count < task.count);
		this.markComplete.SetActive(count >= task.count);

		_completed = count >= task.count;
	}

	void ShowTaskDestination()
	{
		// Finished tasks ignore the request. Otherwise all windows close before the task's special
		// handler shows the destination.
		if (!_completed) {
			WindowsController.Instance.CloseAllWindows(true);
			_task.special.ShowDestination();
		}
	}
}
