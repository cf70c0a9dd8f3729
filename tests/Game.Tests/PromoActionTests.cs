// Needs: SelnoMex/Actions.cs, SelnoMex/AqAction.cs and first-commit SelnoMex/IAction.cs, SelnoMex/ActionType.cs,
// IActionIcon.cs, IInfo.cs/IInfoStorage.cs/DataVault.cs, PersistentGameObject.cs. Actions.cs names ActionDolphin
// (CountBonusProtectBuilding), so ActionDolphin.cs and what it needs (DataCore, GUIActionDolphinIcon ...) must compile.
// No scene: AqAction makes no icon while SceneControl.Instance is null.
using SelnoMex;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PromoActionTests
{
    public PromoActionTests() { EngineLoop.Reset(); DataVault.Clear(); }

    class TimedAction : AqAction
    {
        public bool stopped;
        public override ActionType id => ActionType.ActionValdeTra;
        public override string iconPrefabName => "none";
        public override void OnIconPress() { }
        public override void OnStopAction() { stopped = true; base.OnStopAction(); }
    }

    [Fact]
    public void ActionStartedThroughActionsEndsWhenItsTimeIsOver()
    {
        var action = new TimedAction { timeLeft = 1f, timeTotal = 1f };
        Actions.instance.StartAction(action);
        Assert.Same(action, Actions.GetActionById(ActionType.ActionValdeTra));
        Assert.Equal(1f, Actions.GetTimeToEndOfActionById(ActionType.ActionValdeTra));

        for (int i = 0; i < 15; i++) EngineLoop.Frame(); // half a second
        Assert.False(action.stopped);
        Assert.InRange(Actions.GetTimeToEndOfActionById(ActionType.ActionValdeTra).Value, 0.01f, 0.99f);

        for (int i = 0; i < 30; i++) EngineLoop.Frame();
        Assert.True(action.stopped);
        Assert.Null(Actions.GetActionById(ActionType.ActionValdeTra));
        Assert.Null(Actions.GetTimeToEndOfActionById(ActionType.ActionValdeTra));
    }
}
