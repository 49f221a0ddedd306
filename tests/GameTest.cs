using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A clean engine, data folder and log per test, and the host's typed commands.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    /// <summary>Errors and exceptions logged since the test began.</summary>
    protected readonly List<string> errors = new List<string>();
    /// <summary>Names of the clips AudioManager played, sampled after every frame run through <see cref="Run"/>.</summary>
    protected readonly HashSet<string> heard = new HashSet<string>();
    protected StringWriter output = new StringWriter();
    protected Host host;
    private int plays;

    protected GameTest()
    {
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
        Environment.SetEnvironmentVariable("GAME_BOARD_DIR", folder);
        Fresh();
    }

    /// <summary>A new run on the device whose data folder is NAME (null: the test's own), sharing the test's board.</summary>
    protected void Device(string name)
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", name == null ? folder : Path.Combine(folder, name));
        Fresh();
    }

    /// <summary>Forgets every object and cache, as a new run of the program does; the data folder stays.</summary>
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
        plays = 0;
    }

    protected Host Start(string scene = "Menu")
    {
        host = new Host(output);
        host.Start(scene);
        return host;
    }

    /// <summary>What the host's `show` prints.</summary>
    protected string Show()
    {
        output.GetStringBuilder().Clear();
        host.Execute("show");
        return output.ToString();
    }

    /// <summary>The value `show` prints for NAME, or null.</summary>
    protected string Value(string name) =>
        Show().Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);

    protected static float SliderValue(string name) => GameObject.Find(name).GetComponent<Slider>().value;

    protected static List<GameObject> Clones(string prefab) =>
        Engine.SceneObjects().Where(g => g.name == prefab + "(Clone)").ToList();

    /// <summary>Runs frames for up to SECONDS, stopping as soon as UNTIL holds; records the sounds played.</summary>
    protected bool Run(float seconds, Func<bool> until = null)
    {
        for (int i = 0; i < (int)Math.Round(seconds * 60); i++)
        {
            if (until != null && until()) return true;
            host.Frame();
            Listen();
        }
        return until != null && until();
    }

    /// <summary>Adds the clip AudioManager played last to <see cref="heard"/>, if it played since the last call.</summary>
    protected void Listen()
    {
        AudioSource source = AudioManager.Instance != null ? AudioManager.Instance.GetComponent<AudioSource>() : null;
        if (source != null && source.playCount != plays)
        {
            plays = source.playCount;
            heard.Add(source.lastPlayed.name);
        }
    }

    /// <summary>Presses at (X0, Y0), moves to (X1, Y1) in STEPS frames, releases; AFTERFRAME runs after each frame.</summary>
    protected void Drag(float x0, float y0, float x1, float y1, int steps = 3, Action afterFrame = null)
    {
        host.Execute(FormattableString.Invariant($"mouse {x0} {y0}"));
        host.Execute("down");
        for (int i = 1; i <= steps; i++)
        {
            host.Execute(FormattableString.Invariant($"mouse {x0 + (x1 - x0) * i / steps} {y0 + (y1 - y0) * i / steps}"));
            afterFrame?.Invoke();
        }
        host.Execute("up");
        afterFrame?.Invoke();
    }

    protected void NoErrors() => Xunit.Assert.True(errors.Count == 0, string.Join("\n", errors));

    public void Dispose()
    {
        Engine.Reset();
        EventBus.ClearAllSubscriptions();
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }
}
