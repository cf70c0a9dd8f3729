// Stand-in for the Unity engine: colliders — shapes kept as data (bounds for layout), no physics runs.
namespace UnityEngine
{
    public class Collider : Component
    {
        Bounds? boundsSet;
        public bool enabled { get; set; } = true;
        // A plain stored value when set; otherwise the world box of the shape (a point at the position for a bare Collider).
        public Bounds bounds { get => boundsSet ?? ComputeBounds(); set => boundsSet = value; }
        protected virtual Bounds ComputeBounds() => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        protected override Bounds ComputeBounds() => Renderer.Transformed(transform.localToWorldMatrix, new Bounds(center, size));
    }

    public class Collider2D : Behaviour { }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[] pts = new Vector2[0];
        public Vector2[] points { get => (Vector2[])pts.Clone(); set => pts = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
    }
}
