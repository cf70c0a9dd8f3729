/*
 * List of quest tasks under its own type name, adding no members.
 */
using UnityEngine;
using System.Collections.Generic;


public class QuestTaskCollection : List<IQuestTask>
{
}
