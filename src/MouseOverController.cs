/*
 * Tracks which SpriteMouseOver is under the cursor, with the list kept sorted by ascending z.
 * Update runs only when the mouse has moved. It sends MouseOut once the cursor leaves the hovered
 * sprite, then scans in z order and gives MouseOver to the first sprite hit, so the lowest z wins.
 * currentOverIdx indexes the list, and RemoveOverSprite adjusts it.
 */
using UnityEngine;
using System.Collections.Generic;


public class MouseOverController
{
    //---------------------------------------------------
    private List<SpriteMouseOver> overSprites;
    private Vector3 _lastMousePos;
    
    //---------------------------------------------------
    private int currentOverIdx = -1;
    
    //---------------------------------------------------
    public MouseOverController()
    {
        overSprites = new List<SpriteMouseOver>();
    }
    
    //---------------------------------------------------
    public static MouseOverController instance
    {
        get
        {
            // Returns null when no SceneControl exists, so callers must check before use.
            return (SceneControl.Instance != null)?SceneControl.Instance.mouseOver:null;
        }
    }

    //---------------------------------------------------    
    public void AddMouseOverSprite(SpriteMouseOver overSprite)
    {
        overSprites.Add(overSprite);
        // The list is re-sorted on every add.
        SortByZSprites();
    }
    
    //---------------------------------------------------    
    public void RemoveOverSprite(SpriteMouseOver overSprite)
    {
        // Removing adjusts currentOverIdx so it keeps pointing at the hovered entry, or clears it
        // when the hovered sprite itself is removed.
        int idx = overSprites.IndexOf(overSprite);
        if (idx < 0)
            return;
        overSprites.RemoveAt(idx);
        if (idx == currentOverIdx)
            currentOverIdx = -1;
        else if (idx < currentOverIdx)
            currentOverIdx--;
    }

    //---------------------------------------------------    
    public void Update()
    {
        // Hover is re-evaluated only on mouse movement, so sprites moving under a still cursor
        // change nothing until it moves.
        if (Input.mousePosition == _lastMousePos)
            return;
        _lastMousePos = Input.mousePosition;
        
        if (currentOverIdx >= 0)
        {
            if (!overSprites[currentOverIdx].IsOver(_lastMousePos))
            {
                overSprites[currentOverIdx].MouseOut();
                currentOverIdx = -1;
            }
        }
        
        for (int i = 0; i < overSprites.Count; i++)
        {
            var spr = overSprites[i];
            if (spr.IsOver(_lastMousePos))
            {
                // Still over the same sprite: no event is sent.
                if (i == currentOverIdx)
                    break;
                
                // This happens when a lower-z sprite now also covers the cursor. For example, with
                // index 3 hovered and index 1 newly hit, 3 gets MouseOut and 1 gets MouseOver.
                if (currentOverIdx >= 0 && currentOverIdx != i)
                {
                    overSprites[currentOverIdx].MouseOut();
                }
                
                currentOverIdx = i;
                spr.MouseOver();
                break;
            }
        }
    }

    //---------------------------------------------------    
    public void SortByZSprites()
    {
        // Selection sort by ascending z: each pass swaps the smallest remaining z into position i,
        // so z values 3,1,2 become 1,3,2 and then 1,2,3. Equal z values may change order.
        for (int i = 0; i < overSprites.Count - 1; i++)
        {
            int min = i;
            for (int j = i + 1; j < overSprites.Count; j++)
            {
                if (overSprites[min].z > overSprites[j].z)
                {
                    min = j;
                }
            }
            if (min != i)
            {
                var temp = overSprites[i];
                overSprites[i] = overSprites[min];
                overSprites[min] = temp;
            }
        }
        
        // Every sort is verified and the result is logged.
        if (!SortTest())
            Debug.LogError("SORT ERROR!");
        else
            Debug.LogWarning("TEST OK");
    }
    
    //---------------------------------------------------    
    private bool SortTest()
    {
        if (overSprites.Count >= 2)
        {
            for (int i = 0; i < overSprites.Count - 1; i++)
            {
                if (overSprites[i].z > overSprites[i + 1].z)
                {
                    return false;
                }
            }
        }
        return true;
    }
    
    //---------------------------------------------------    
    private bool compareTwoSprites(SpriteMouseOver spr1, SpriteMouseOver spr2)
    {
        return spr1.z > spr2.z;
    }
    
    //---------------------------------------------------
    public void OnDestroy()
    {
        // The list is set to null, so the controller must not be used after OnDestroy.
        overSprites.Clear();
        overSprites = null;
    }
}
