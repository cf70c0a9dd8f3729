/*
 * Tags methods and properties with a category, an optional readable name and a hide-on-select
 * flag, all stored as given.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public class DebugMenuAttribute : Attribute
{
    public string Category;
    public string ReadableName;
    public bool HideOnSelect;

    public DebugMenuAttribute(string category, string readableName = null, bool hideOnSelect = false)
    {
        Category = category;
        ReadableName = readableName;
        HideOnSelect = hideOnSelect;
    }
}
