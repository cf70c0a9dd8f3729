/*
 * One step of a game-flow event: Type selects the RunAction branch, Parameter is its argument, and
 * every Conditions entry must match first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

[DebuggerDisplay("{Type}({Parameter})")]
public class GameFlowAction : ScriptableObject
{
    public GameFlowAction()
    {
        Parameter = string.Empty;
        Conditions = new List<GameFlowCondition>();
    }

    public GFActionType Type { get; set; }

    public string Parameter { get; set; }

    public List<GameFlowCondition> Conditions { get; set; }
}
