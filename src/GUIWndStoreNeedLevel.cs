/*
 * Window telling the player that a building unlocks at a minimum level. The BuildingData overload
 * writes that level, fits the name into at most three lines, resizes the header to the text, and
 * spawns a building preview under the icon. The type overload only handles business, showing its
 * icon and the general business unlock level.
 */
using UnityEngine;
using System.Collections;

public class GUIWndStoreNeedLevel : GUIWindow
{
	public tk2dTextMesh lblBuildName;
	public tk2dBaseSprite iconBack;
	public GameObject icon;
	public LocalizeTextField lblLevel;
	public tk2dSlicedSprite headBG;
	public tk2dBaseSprite businesIcon;
	private BuildingData buildingData;
	private GameObject buildingRoot;
	
	protected ArrayList sprites = new ArrayList();
	
	protected override void Start()
	{
		base.Start();
	}
	
	public void SetData(BuildingData bData)
	{
		businesIcon.gameObject.SetActive(false);
		buildingData = bData;
		SceneControl.Instance.menu.SortByZTkButtons();
		lblLevel.updateText(Localize.Text("WILL BE AVAILABLE ON LEVEL") + " " + bData.MinLevel);
		Utilities.FitTextInSizeByXReturnLines(lblBuildName, bData.localizedName, 0.8f, 3);
		// Header height is the name's rendered height divided by the GUI camera pixel size, plus
		// 10, doubled off phones: a result of 40 before the addition gives 50 on a phone and 100
		// elsewhere.
		headBG.dimensions = new Vector2(headBG.dimensions.x, ((lblBuildName.GetComponent<Renderer>().bounds.size.y)/SceneControl.guiCameraPixelSize.y+10)*(Utilities.isDevicePhone()?1:2));
		
		SetBuildingImage(buildingData);
	}
	
	public void SetData(BuildingTypeEnum type)
	{
		if (type == BuildingTypeEnum.BUSINESS)
		{
			businesIcon.gameObject.SetActive(true);
			lblLevel.updateText(Localize.Text("WILL BE AVAILABLE ON LEVEL")+" "+DataCore.Instance.minBusinessBuildingLevel);
			Utilities.setText(lblBuildName,Localize.Text("BUSINESS"));
		}
	}
	
	private void SetBuildingImage(BuildingData tileBuildingData)
	{
		// Drops the previous preview so that repeated SetData calls don't stack buildings under
		// the icon.
		if(buildingRoot)
		{
			DestroyImmediate(buildingRoot);
			
		}
		
		var building = AqBuildingsManager.Instance.SpawnBuilding(tileBuildingData.Name);
		
		
		// The preview takes the icon's layer so the same camera draws it, and it is then fitted
		// into the icon collider's bounds.
		building.RootGameObject.SetLayerRecursively(icon.layer);
		
		building.RootGameObject.transform.parent = icon.transform;
		Bounds bounds = icon.GetComponent<tk2dBaseSprite>().boxCollider.bounds;		
		building.EncapsulateInsideBounds(bounds);		

		building.RootGameObject.transform.localPosition += new Vector3(0, 0,-0.1f);
		

		buildingRoot = building.RootGameObject;
	}
}
