/*
 * A menu control whose hit area is its PolygonCollider2D outline. Start registers it with the menu
 * and allocates a closed vertex buffer. On TouchEnd, when the control is active, the outline is
 * projected to screen space through the GUI camera, and the touch point is tested with an even-odd
 * ray cast that fires onRelease with param on a hit. Touch begin and move are never claimed, and
 * OnDestroy unregisters the control.
 */
using UnityEngine;
using System;

[RequireComponent (typeof (PolygonCollider2D))]
public class Poly2DButton : CCMenuItem, IControlItem
{
    public GameObject target;
    public string selector = string.Empty;
    public tk2dSprite overSprite;
    public System.Action<string> onRelease;
    public string param;
    
    private PolygonCollider2D poly;
    private Vector2[] verts;
    private Camera guiCam;
    public float scale = 1f;
    
    private void Start ()
    {
        guiCam = SceneControl.Instance.guiCamera;
        poly = GetComponent<PolygonCollider2D>();
        // One extra slot repeats the first point to close the last edge. The size is fixed here,
        // so the collider's point count must not grow later.
        verts = new Vector2[poly.points.Length+1];
        menu.AddIControl(this);
    }
    
    public bool active
    {
        get;
        set;
    }
    
    public Transform transformHolder
    {
        get
        {
            return transform;
        }
    }
    
    
    public void RefreshButton()
    {
    }
    
    public float addZ
    {
        get
        {
            return 0;
        }
    }
    
    public bool needGuiPos
    {
        get
        {
            return true;
        }
    }

    private void UpdateVerts()
    {
        for (int i = 0; i < poly.points.Length; i++)
        {
            // Points are scaled by scale and offset by world position only; transform rotation and
            // scale are not applied.
            verts[i] = guiCam.WorldToScreenPoint(poly.points[i]*scale + (Vector2)transform.position);
        }
        verts[poly.points.Length] = guiCam.WorldToScreenPoint(poly.points[0]*scale + (Vector2)transform.position);
    }
    
    private bool IsPointInside(Vector2 point)
    {
        var inside = false;
        // Each edge crossed by a rightward horizontal ray toggles inside. A point in a square
        // crosses one edge and counts as inside; a point left of it crosses two and counts as
        // outside.
        for (int i = 0; i < verts.Length-1; i++)
        {
            if (IsSegmentCrossRayX(point, verts[i], verts[i + 1]))
            {
                inside = !inside;
            }
        }
        return inside;
    }
    
    private bool IsSegmentCrossRayX(Vector2 point, Vector2 p0, Vector2 p1)
    {
        // Ends with equal y always land on the same side, so horizontal edges return here before
        // the division below.
        if ((p0.y > point.y) == (p1.y > point.y))
        {
            return false; // Если концы отрезка по одну сторону от точки - то это отрезок не пересекает горизонтальную прямую в этой точке, выходим
        }
        var x = p0.x + (point.y - p0.y) * (p1.x - p0.x) / (p1.y - p0.y); // Ищем х-координату точки пересечения прямой и горизонтального отрезка
        return x > point.x; // Если х-координата больше х-координаты точки, то пересечение с горизонтальной прямой в нужную сторону - возвращаем true
    }
    
    public bool TouchEnd(Vector2 position)
    {
        // active is an auto-property that is false until set, so an unset button never claims a
        // touch.
        if (active)
        {
            UpdateVerts();
            // The touch position is projected through the same GUI camera as the vertices, so both
            // are in screen space.
            bool fire = IsPointInside(guiCam.WorldToScreenPoint(position));
            if (fire)
            {
                if (onRelease != null)
                    onRelease.Fire(param);
                
                // A hit consumes the touch even when no onRelease handler is attached.
                return true;
            }
        }
        return false;
    }
    
    public bool TouchMove(Vector2 pos)
    {
        return false;
    }
    
    public bool TouchBegin(Vector2 pos)
    {
        return false;
    }
    
    public void unselect(){}
    
    private void OnDestroy()
    {
        menu.RemoveIControl(this);
    }
}
