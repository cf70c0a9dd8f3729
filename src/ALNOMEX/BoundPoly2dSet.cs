// Outline polygons of a map object in its local space, hit-tested against screen points.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ALNOMEX
{
    [Serializable]
    public class BoundPoly2dSet
    {
        /// <summary>
        /// Vertices in the owner's local space, in outline order; with fewer than three,
        /// IsPointInside returns false.
        /// </summary>
        [SerializeField] public List<Vector2> points = new List<Vector2>();

        /// <summary>
        /// Not serialized, so it stays null after loading until RuntimeInit sets it; until then the
        /// points count as world positions.
        /// </summary>
        [NonSerialized] Transform owner;

        public BoundPoly2dSet()
        {
        }

        public static BoundPoly2dSet CopyFrom(BoundPoly2dSet source)
        {
            var copy = new BoundPoly2dSet();
            if (source != null)
            {
                copy.points.AddRange(source.points);
            }
            return copy;
        }

        public void RuntimeInit(Transform transform)
        {
            owner = transform;
        }

        /// <summary>
        /// Goes from local to world through the owner, then to screen pixels through the main
        /// camera; with no camera the world x and y are returned.
        /// </summary>
        Vector2 ToScreen(Vector2 local)
        {
            Vector3 world = owner != null ? owner.TransformPoint(local) : (Vector3)local;
            Camera cam = Camera.main;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(world) : (Vector2)world;
        }

        public bool IsPointInside(Vector2 screenPoint)
        {
            int n = points.Count;
            if (n < 3)
            {
                return false;
            }
            bool inside = false;
            Vector2 prev = ToScreen(points[n - 1]);
            for (int i = 0; i < n; i++)
            {
                Vector2 cur = ToScreen(points[i]);
                // Even-odd test: an edge that spans the point's height and crosses to its right
                // flips the result. The division runs only when the ends lie on opposite sides, so
                // its divisor is never zero. For the square (0,0),(10,0),(10,10),(0,10) and point
                // (5,5), only the edge at x=10 counts, so the point is inside.
                if ((cur.y > screenPoint.y) != (prev.y > screenPoint.y)
                    && screenPoint.x < (prev.x - cur.x) * (screenPoint.y - cur.y) / (prev.y - cur.y) + cur.x)
                {
                    inside = !inside;
                }
                prev = cur;
            }
            return inside;
        }

        public void DebugDraw(Color color)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 a = owner != null ? owner.TransformPoint(points[i]) : (Vector3)points[i];
                Vector3 b = owner != null ? owner.TransformPoint(points[(i + 1) % points.Count]) : (Vector3)points[(i + 1) % points.Count];
                Gizmos.color = color;
                Gizmos.DrawLine(a, b);
            }
        }
    }
}
