/*
 * Covers the automation and common helpers: TimedWait's deadline, PassOnTimeout and abort
 * handling, FindTarget's choice of state, the fixed TestDevices table, seeded RandomGenerator
 * ranges, and protobuf and key types from Common.
 */
using System.IO;
using Automation;
using Common;
using G;
using ProtoBuf;
using Support;
using UnityEngine;
using Xunit;

public class AutomationTests : Scene
{
    private class Target : State
    {
    }

    private class Wait : TimedWait
    {
        /// <summary>
        /// Evaluate reports success exactly when this is set.
        /// </summary>
        public bool Done;

        public Wait(float seconds) : base(typeof(Target), seconds)
        {
        }

        public State Target()
        {
            return FindTarget();
        }

        protected override void Evaluate(out bool success, out bool failed, PollContext param)
        {
            success = Done;
            failed = false;
        }
    }

    [Fact]
    public void TimedWaitEvaluatesUntilItsTimeout()
    {
        Wait wait = new Wait(5f);
        bool success, failed;
        // Before the deadline and without Done, Tick reports neither outcome.
        wait.Tick(out success, out failed, null);
        Assert.False(success || failed);
        wait.Done = true;
        // At exactly five seconds Evaluate still decides, so reaching the deadline is not yet a
        // timeout.
        Time.time = 5f;
        wait.Tick(out success, out failed, null);
        Assert.True(success);

        // Half a second past the deadline Tick fails and logs, although Done is still true.
        Time.time = 5.5f;
        wait.Tick(out success, out failed, null);
        Assert.True(failed);
        Assert.Contains("Maximum time of 5 seconds has been reached", Logged);
        // PassOnTimeout turns the same timeout into success.
        wait.PassOnTimeout = true;
        wait.Tick(out success, out failed, null);
        Assert.True(success && !failed);
    }

    [Fact]
    public void TimedWaitFailsWhenATestRunIsAborted()
    {
        Wait wait = new Wait(5f) { Done = true };
        bool success, failed;
        // AbortTestRun alone does nothing; together with TestRun it fails the wait.
        PlatformHelper.Arguments = new[] { "AbortTestRun" };
        wait.Tick(out success, out failed, null);
        Assert.False(failed);
        PlatformHelper.Arguments = new[] { "TestRun", "AbortTestRun" };
        wait.Tick(out success, out failed, null);
        Assert.True(failed);
    }

    [Fact]
    public void FindTargetTakesOnlyAStartedUnfinishedState()
    {
        Wait wait = new Wait(5f);
        // FindTarget ignores the state until it is started and again once its result is ready.
        Target target = Add<Target>("Target");
        Assert.Null(wait.Target());
        target.Start();
        Assert.Same(target, wait.Target());
        target.OnResultReady();
        Assert.Null(wait.Target());
    }

    [Fact]
    public void TestDevicesHoldTheTableAndOneRequestId()
    {
        TestDevices devices = new TestDevices();
        Assert.Equal(TestDevices.DeviceKind.Fourth, TestDevices.Devices[4].Kind);
        Assert.Equal("tester@mail.example", devices.GetEmail());
        Assert.Matches(@"^RC_\d{10}$", devices.GetRequestId());
        // GetRequestId returns one cached string per instance.
        Assert.Same(devices.GetRequestId(), devices.GetRequestId());
    }

    [Fact]
    public void RandomGeneratorRepeatsForEqualSeeds()
    {
        RandomGenerator one = new RandomGenerator(7), two = new RandomGenerator(7);
        Assert.Equal(one.Get(), two.Get());
        Assert.NotEqual(new RandomGenerator(8).Get(), new RandomGenerator(7).Get());
        for (int i = 0; i < 100; i++)
        {
            Assert.InRange(one.NextDouble(), 0.0, 1.0);
            Assert.InRange(one.NextFloat(), 0f, 1f);
            // Range's upper bound is exclusive: Range(3) gives 0 to 2 and Range(-2, 2) gives -2 to
            // 1.
            Assert.InRange(one.Range(3), 0, 2);
            Assert.InRange(one.Range(-2, 2), -2, 1);
        }
    }

    [Fact]
    public void CommonTypesRoundTripAndMatch()
    {
        MemoryStream stream = new MemoryStream();
        // NamedBlobs must keep names and byte arrays through a protobuf round trip.
        Serializer.Serialize(stream, new NamedBlobs { Names = new[] { "a" }, Data = new[] { new byte[] { 1, 2 } } });
        stream.Position = 0;
        NamedBlobs blobs = Serializer.Deserialize<NamedBlobs>(stream);
        Assert.Equal(new byte[] { 1, 2 }, blobs.Data[0]);
        Assert.Equal("a", blobs.Names[0]);
        NameKey key = new TypedNameKey<State>("k");
        Assert.Equal("k", key.Name);
        Assert.Equal(new[] { MagicPlatform.Web }, new PlatformsAttribute(MagicPlatform.Web).Platforms);
        Assert.True(new[] { MagicBuildTarget.Android }.Contains(MagicBuildTarget.Android));
        Assert.False(new[] { MagicBuildTarget.Android }.Contains(MagicBuildTarget.WebPlayer));
    }
}
