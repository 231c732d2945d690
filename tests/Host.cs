using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine and the singletons are static: one test at a time, each ending with a clean engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Host : IDisposable
{
    protected Host(string serverUrl)
    {
        Scenes.ServerUrl = serverUrl + "/bowlingapp/";
        Scenes.MatchUrl = serverUrl.Replace(":9000", ":9001") + "/bowlingapp.io/";
    }

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    protected static bool Printed(string line) => Engine.Output.Contains(line);

    protected static void Frames(float seconds, float dt = 0.1f)
    {
        for (float t = 0; t < seconds; t += dt) Engine.Step(dt);
    }

    /// <summary>Runs frames of dt engine seconds, about every 10 ms, until done.</summary>
    protected static void Until(Func<bool> done, float dt = 0.02f)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
            Thread.Sleep(10);
            Engine.Step(dt);
        }
    }

    public virtual void Dispose() => Engine.Reset();
}
