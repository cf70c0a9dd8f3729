/*
 * Rule matched by ProcessEvent: Type and Parameter (empty matches any) select it, Actions run in
 * order, and ExclusiveAction stops after the first permitted one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

[DebuggerDisplay("{Type}({Parameter})")]
public class GameFlowEvent : ScriptableObject
{
    public GameFlowEvent()
    {
        Parameter = string.Empty;
        Actions = new List<GameFlowAction>();
    }

    public GFEventType Type { get; set; }

    public string Parameter { get; set; }

    public bool ExclusiveAction { get; set; }

    public List<GameFlowAction> Actions { get; set; }
}
