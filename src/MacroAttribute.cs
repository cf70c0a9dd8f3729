/*
 * Defines an attribute carrying a free-text Description string.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class MacroAttribute : Attribute 
{
    public string Description = string.Empty;
}
