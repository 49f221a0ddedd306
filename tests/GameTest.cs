using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>A clean engine, data folder and log per test, and the host's typed commands.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> errors = new List<string>();
    protected StringWriter output = new StringWriter();
    protected Host host;

    protected GameTest()
    {
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
        Fresh();
    }

    /// <summary>Forgets every object and cache (a new run), keeping the data folder.</summary>
    protected void Fresh()
    {
        Engine.Reset();
        EventBus.ClearAllSubscriptions();
        UnityEngine.Random.InitState(1);
        Application.reachabilityOverride = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.logMessageReceived += (text, trace, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception) errors.Add(text + "\n" + trace);
        };
    }

    protected Host Start(string scene = "Menu")
    {
        host = new Host(output);
        host.Start(scene);
        return host;
    }

    /// <summary>The lines of a `show`, by name.</summary>
    protected string Show()
    {
        output.GetStringBuilder().Clear();
        host.Execute("show");
        return output.ToString();
    }

    protected string Value(string name) =>
        Show().Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);

    protected void NoErrors() => Xunit.Assert.True(errors.Count == 0, string.Join("\n", errors));

    public void Dispose()
    {
        Engine.Reset();
        EventBus.ClearAllSubscriptions();
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }
}
