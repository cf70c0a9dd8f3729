// Stand-in for QuadTreeLib: the interface of the objects that a quad tree holds.
using UnityEngine;

namespace QuadTreeLib
{
    public interface IHasRect
    {
        Rect Rectangle { get; }
    }
}
