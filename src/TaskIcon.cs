/*
 * Draws one compact task badge: the task's picture and a progress plate sized to fit its
 * "progress/count" text.
 */
using UnityEngine;

public class TaskIcon : MonoBehaviour
{
    public tk2dSlicedSprite countPlate;
    public tk2dTextMesh lblCount;
    public tk2dSprite icon;
    public tk2dSlicedSprite completed;
    public GameObject back;

    /// <summary>
    /// Both plates are shown while their widths are set. Afterwards only one stays visible: the
    /// count plate while progress is below count, the completed plate once it is reached.
    /// </summary>
    public void setIcon(IQuestTask data)
    {
        countPlate.gameObject.SetActive(true);
        completed.gameObject.SetActive(true);

        Utilities.setText(lblCount, string.Empty + data.progress + "/" + data.count);

        // The measured text width is converted to sprite units and the two border widths are
        // added, so the plate just wraps the label, for example "2/5".
        var w = Utilities.TextSizeX(lblCount, lblCount.text);
        countPlate.dimensions = new Vector2(w / countPlate.CurrentSprite.texelSize.x + Utilities.SlicedSpriteBorderLeftDimension(countPlate) + Utilities.SlicedSpriteBorderRightDimension(countPlate), countPlate.dimensions.y);
        completed.dimensions = new Vector2(w / completed.CurrentSprite.texelSize.x + Utilities.SlicedSpriteBorderLeftDimension(completed) + Utilities.SlicedSpriteBorderRightDimension(completed), completed.dimensions.y);

        // The same rule as the task window picks a building or a sprite and the image name. Unlike
        // the task window, no special-building substitution is done here.
        var isBuilding = data.isImageBuilding || data.type == TaskData.eTaskType.miniQuestMakeProfitFromBusiness
            || data.type == TaskData.eTaskType.miniQuestEcoBeauty;
        var destOrImageName = (data.type == TaskData.eTaskType.miniQuestMakeProfitFromBusiness
            || string.IsNullOrEmpty(data.image)
            || data.type == TaskData.eTaskType.miniQuestEcoBeauty)
            ? data.destID
            : data.image;

        countPlate.gameObject.SetActive(data.progress < data.count);
        completed.gameObject.SetActive(data.progress >= data.count);

        if(isBuilding)
        {
            var bd = BuildingData.ObjectByName(destOrImageName);
            int tilelevel = 0;
            if (data.type == TaskData.eTaskType.upgradeBuild)
            {
                tilelevel = data.level - 1;//build dependes to 0 lvl
            }
            
            // The building is fitted inside the renderer bounds of back and drawn on its layer,
            // and the flat icon is hidden.
            var aqBuilding = AqBuildingsManager.Instance.SpawnBuilding(bd.Name);
            {
                aqBuilding.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, tilelevel);
                aqBuilding.RootGameObject.SetLayerRecursively(back.gameObject.layer);
                aqBuilding.RootGameObject.transform.parent = back.gameObject.transform;
                aqBuilding.EncapsulateInsideBounds(back.GetComponent<Renderer>().bounds, tilelevel);
                aqBuilding.RootGameObject.transform.localPosition += new Vector3(0f, 0f, -0.1f);
            }

            icon.mRenderer.enabled = false;
        }
        else
        {
            Render.SwitchSprite(icon, destOrImageName);

            // Without a back object the sprite keeps its own scale.
            if (back != null)
                Utilities.FixSpriteScaleBasedOnBack(icon, back.GetComponent<tk2dSprite>(), 1.0f, 1.0f);
        }
    }
}
