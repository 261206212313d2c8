using UnityEngine;
using Xunit;

/// <summary>The frame loop as the game rests on it: GameController drives UpdateManager each step.</summary>
public class EngineTests : GameTest
{
    class Counter : UpdatableObject
    {
        public int frames;
        public override void frameUpdate() { frames++; }
        public override void fixedUpdate() { }
        public override bool shouldDestroy() { return false; }
    }

    [Fact]
    public void updateManagerTicksRegisteredObjectsThroughTheFrameStep()
    {
        GameObject go = new GameObject("counter");
        Counter counter = go.AddComponent<Counter>();
        UpdateManager.getInstance().add(counter);
        UpdateManager.getInstance().frameUpdate();
        Assert.Equal(1, counter.frames);
    }
}
