/*
 * Checks WaitingOperation's timeout. It runs its give-up callback once the time is up, but not if
 * RunNext has already finished it first.
 */
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class WaitingOperationTests
{
    public WaitingOperationTests() => EngineLoop.Reset();

    [Fact]
    public void WaitingOperationGivesUpAfterItsTimeUnlessFinished()
    {
        bool gaveUp = false, finishedGaveUp = false;
        var waiting = new WaitingOperation(1f, () => gaveUp = true);
        var finished = new WaitingOperation(1f, () => finishedGaveUp = true);
        bool ran = false;
        // RunNext runs at once here, so "finished" is cancelled and never gives up.
        finished.RunNext(() => ran = true, true);

        for (int i = 0; i < 25; i++) EngineLoop.Frame(); // 0.83 s of 30 fps frames
        Assert.False(gaveUp);
        for (int i = 0; i < 10; i++) EngineLoop.Frame(); // past 1 s

        // Only the one left waiting gave up, and giving up does not mark it cancelled.
        Assert.True(gaveUp);
        Assert.False(waiting.isCanceled);
        Assert.True(ran);
        Assert.False(finishedGaveUp);
        Assert.True(finished.isCanceled);
    }
}
