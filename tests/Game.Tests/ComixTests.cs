using UnityEngine;
using Xunit;

// The engine stand-in is one static world: the tests that run it in this process share one collection and run one at
// a time ([Collection("Engine")]); the job tests run the host in processes of their own, their classes side by side.
[Collection("Engine")]
public class ComixTests
{
    public ComixTests() => EngineLoop.Reset();

    [Fact]
    public void OscillatorSwingsAroundThePositionItHadAtStart()
    {
        var go = new GameObject("comix_cloud");
        go.transform.localPosition = new Vector3(10, 5, 1);
        var osc = go.AddComponent<ComixOscillator>();
        osc.oscillationXType = ComixOscillator.OscillationType.sine;
        osc.amplitudeX = 4;
        osc.periodX = 4;
        osc.oscillationYType = ComixOscillator.OscillationType.square;
        osc.amplitudeY = 2;
        osc.periodY = 4;

        for (int i = 0; i < 30; i++) EngineLoop.Frame(); // one second: a quarter of the sine's period

        Vector3 p = go.transform.localPosition;
        Assert.Equal(12f, p.x, 2);
        Assert.Equal(4f, p.y, 2);
        Assert.Equal(1f, p.z);
    }
}
