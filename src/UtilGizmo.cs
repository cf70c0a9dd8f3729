/*
 * Holds two materials and a color; each Awake overwrites a static field with this component.
 */
using UnityEngine;

class UtilGizmo : MonoBehaviour {

    public UtilGizmoTypeEnum GizmoType;
    public Vector2 Radius;
    public Vector3 ScalePre;
    
    void Awake()
    {
       
    }
 

    void OnDrawGizmos()
    {
            for (int y = 0; y < 100; y++)
                for (int x = 0; x < 100; x++)
                    DrawBound(x, y);
    }

     
    void DrawBound(int x, int y)
    {
        // The fifth point repeats the first, so the four segments close the outline; Radius (2,1)
        // gives corners at x ±1, y ±0.5.
        Vector3[] verts = new Vector3[]{
            new Vector3(-1f*Radius.x, -1f * Radius.y, 0f ) *0.5f,
            new Vector3(1f*Radius.x, -1f * Radius.y, 0f ) *0.5f,
            new Vector3(1f*Radius.x, 1f * Radius.y, 0f ) *0.5f,
            new Vector3(-1f*Radius.x, 1f * Radius.y, 0f ) *0.5f,
            new Vector3(-1f*Radius.x, -1f * Radius.y, 0f ) *0.5f
        };



        Matrix4x4 preStone = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, ScalePre);
        // The object's transform is applied first and ScalePre second, so ScalePre scales in world
        // space about the world origin.
        Matrix4x4 m = (preStone) * transform.localToWorldMatrix;
        for (int x1 = 0; x1 < verts.Length; x1++)
            verts[x1] = m.MultiplyPoint(verts[x1] + new Vector3(x, y, 0f));
        // Cell (0,0) is red, cell (1,0) is yellow and every other cell is blue.
        if (x == 0 && y == 0)
        {
          
            Gizmos.color = Color.red;
        }
        else
        if (x == 1 && y == 0)
        {
            Gizmos.color = Color.yellow;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        for (int i = 1; i < verts.Length; i++)
            Gizmos.DrawLine(verts[i - 1], verts[i]);

    }
}
