/*
 * Stacks the listed objects in one column, spacing them by their heights plus a fixed gap. A text
 * mesh's height comes from its estimated text bounds; any other object's height comes from its
 * Renderer bounds. When a sliced background is set, it is resized to the total height, and this
 * object and the listed objects are reparented under it. Alignment runs at Start if alignAtStart
 * is set, or through ForceAlign.
 */
using System.Collections.Generic;
using UnityEngine;

public class VAlignObjects : MonoBehaviour {
    
    public enum AlignType{
        TOP,
        BOTTOM,
        CENTER
    }

    public AlignType alignType = AlignType.CENTER;
    public List<GameObject> objects;

    public float spacing;
    public tk2dSlicedSprite back;
    public bool alignAtStart;

    private tk2dTextMesh[] texts;
    private GameObject[] sprites;
    private float[] sizes;
    private bool[] isText;

    private float startPos;

	void Start () {
		if(alignAtStart){
            Align();
        }
	}
	
    /// <summary>
    /// CENTER starts half the total below the origin; TOP and BOTTOM start from zero on every
    /// pass.
    /// </summary>
    private void Align(){
        texts = new tk2dTextMesh[objects.Count];
        sprites = new GameObject[objects.Count];
        sizes = new float[objects.Count];
        isText = new bool[objects.Count];

        float backSize = 0;

        int index = 0;
        int count = 0;
        
        // index advances for every entry, including null or inactive ones, so the arrays stay
        // parallel to objects. Skipped slots keep size 0 and isText false.
        foreach( GameObject obj in objects){

            if(obj == null){
                ALNOMEX.Log.Warning("VAlign script error in:" + name + ", object in list is NULL");
            }

            if (obj != null && obj.activeInHierarchy){

                tk2dTextMesh text = obj.GetComponent<tk2dTextMesh>();
                if (text != null){
                    texts[index] = text;
                    sizes[index] = text.GetEstimatedMeshBoundsForString(text.text).size.y;
                    backSize += sizes[index];
                    isText[index] = true;
                }
                else{
                    sprites[index] = obj;
                    sizes[index] = obj.GetComponent<Renderer>().bounds.size.y;
                    backSize += sizes[index];
                    isText[index] = false;
                }
                count++;

            }
            index++;
        }

        // Spacing is counted only between active objects. Three active objects with spacing 0.2
        // add 0.4.
        if(count > 1){
            backSize += (count-1) * spacing;
        }

        if(alignType == AlignType.CENTER){
            // Sizes 1, 2, 1 with no spacing give a total of 4 and a start of -2 + 0.5 = -1.5. The
            // loop then places the objects at y -1.5, 0 and 1.5, so the stack is centered and
            // grows upward.
            startPos = -backSize/2 + sizes[0]/2;
        }
        else{
            startPos = 0;
        }

        if(back != null){
            // Content height is converted to texel units, the sliced border heights are added, and
            // the sum is divided by the sprite's y scale.
            back.dimensions =  new Vector2(back.dimensions.x, (backSize/back.CurrentSprite.texelSize.y +Utilities.SlicedSpriteBorderTopDimension(back) +Utilities.SlicedSpriteBorderBottomDimension(back))/ back.scale.y);
            if(back.transform != transform){
                transform.parent = back.transform;
                transform.localPosition = new Vector3 (transform.localPosition.x, 0, transform.localPosition.z);
            }
        }

        for(index = 0; index < objects.Count; index++){
            if(back != null && objects[index] != null){
                objects[index].transform.parent = back.transform;
            }
            if(isText[index]){
                texts[index].anchor = TextAnchor.MiddleCenter;
                texts[index].Commit(); 
                texts[index].transform.localPosition = new Vector3(texts[index].transform.localPosition.x, startPos, -0.11f);
            }else{
                if(sprites[index] != null){
                    sprites[index].transform.localPosition = new Vector3(sprites[index].transform.localPosition.x, startPos, -0.01f);
                }
            }
            // Moves from the center of this entry to the center of the next by adding half of each
            // height. Inactive entries have size 0, so they add nothing.
            if(index < objects.Count - 1){
                startPos += sizes[index]/2;
                startPos += sizes[index+1]/2;
            }

            if (objects[index] != null && objects[index].activeInHierarchy){
                startPos += spacing;
            }
        }
    }

    public void ForceAlign(){
        Align();
    }
}
