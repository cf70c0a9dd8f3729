// Marks a component class drawn by the custom inspector; DrawDefaultInspector also draws the ordinary fields.
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ExposedClassAttribute : Attribute
{
	public bool DrawDefaultInspector { get; set; }
}
