/*
 * Builds a scrolling grid of flag cells by cloning an inactive template, then marks one code as
 * selected. SetUpFlags reads mCodes and is called from Awake, so SetData must run before the
 * object first wakes or SetUpFlags must be called again afterwards. Rebuilding destroys the
 * previous cells first.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Scroll))]
public class WndStoreFlagSelector : MonoBehaviour
{
    public Vector2 gridPaddingMultiplayer;
    public int gridWidth;
    public int gridHeight;
    public GameObject flagInstance;

    Vector2 sizeOfItem;

    List<WndStoreFlagItem> flags;
    List<string> mCodes;

    Scroll scroll;

    public void SetData(List<string> codes)
    {
        mCodes = codes;
    }

    void Awake()
    {
        scroll = GetComponent<Scroll>();
        SetUpFlags();
    }

    public void SetUpFlags()
    {
        flagInstance.SetActive(false);

        if (flags != null)
        {
            flags.ForEach(item => Destroy(item.gameObject));
            flags.Clear();
        }
            

        flags = new List<WndStoreFlagItem>();

        // The template's renderer bounds give the cell spacing before padding.
        sizeOfItem = (Vector2)flagInstance.GetComponent<Renderer>().bounds.size;

        // Columns = ceil(codes / gridHeight); 25 codes with a height of 4 give 7 columns.
        scroll.pagesCount = Mathf.CeilToInt((float)mCodes.Count / (float)gridHeight);

       

        scroll.width = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.x / SceneControl.texelSize + 1;
        scroll.pageSize = sizeOfItem.x / SceneControl.texelSize;

        int i = 0, j = 0;
        foreach (var code in mCodes)
        {
            GameObject flag = Instantiate(flagInstance);
            flag.transform.parent = flagInstance.transform.parent;
            // Cells advance right by column i and down by row j, scaled by the padding
            // multipliers.
            flag.transform.localPosition = new Vector3(flagInstance.transform.localPosition.x + i * sizeOfItem.x * gridPaddingMultiplayer.x,
                flagInstance.transform.localPosition.y - j * sizeOfItem.y * gridPaddingMultiplayer.y,
                flagInstance.transform.localPosition.z);
            var wndFlagItem = flag.GetComponent<WndStoreFlagItem>();

            // The object name holds the code, which SelectFlag compares against.
            wndFlagItem.name = code;
            flags.Add(wndFlagItem);

            wndFlagItem.SetData(code);
            wndFlagItem.gameObject.SetActive(true);

            i++;
            // Fills pagesCount cells per row before starting the next row, and stops after
            // gridHeight rows.
            if (i >= scroll.pagesCount)
            {
                i = 0;
                j++;

                if (j >= gridHeight) break;
            }
        }

        scroll.Commit();

        // The first code starts selected.
        SelectFlag(mCodes[0]);
    }

    public void SelectFlag(string code = null)
    {
        // Null falls back to the first code.
        if (code == null) code = mCodes[0];

    
        

        foreach (WndStoreFlagItem flag in flags)
        {
            // The comparison is exact and case-sensitive.
            if (flag.name.Equals(code))
            {
                flag.selectionMark.SetActive(true);
            }
            else
            {
                flag.selectionMark.SetActive(false);
            }
        }

        
    }



}
