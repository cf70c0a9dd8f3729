/*
 * Two kinds of gizmo shape: a single point or a rectangle.
 */
using UnityEngine;

public enum UtilGizmoTypeEnum {Point, Rect}
