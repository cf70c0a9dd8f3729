/*
 * Lets its action run only when the environment flag for Type equals Value.
 */
using System.Diagnostics;
using UnityEngine;

[DebuggerDisplay("{Type}({Value})")]
public class GameFlowCondition : ScriptableObject
{
    public GameFlowCondition()
    {
    }

    public GFConditionType Type { get; set; }

    public bool Value { get; set; }
}
