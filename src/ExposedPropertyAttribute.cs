// Marks a property that the custom inspector of Aq* components shows and edits.
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ExposedPropertyAttribute : Attribute
{
}
