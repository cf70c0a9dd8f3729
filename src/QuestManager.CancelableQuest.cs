/*
 * Mini-quest form of AutoQuest reporting the Cancelable kind; a quest still in state NEW after the
 * base constructor is moved to DEFAULT.
 */
using System;

using UnityEngine;

partial class QuestManager
{
    partial class CancelableQuest : AutoQuest, ICancelableQuest, IOldQuestLoadable
    {
        DateTime regenStamp;
        RewardItem holidayReward;

        public CancelableQuest(QuestManager manager, AutoQuestData data = null): base(manager, data)
        {
            if(state == eState.NEW)
                state = eState.DEFAULT;
        }

        public override QuestKind kind { get { return QuestKind.Cancelable; } }

        public override bool isMiniQuest { get { return true; } }
    }
}
