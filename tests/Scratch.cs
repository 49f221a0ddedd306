using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Scratch : GameTest
{
    private readonly ITestOutputHelper log;
    public Scratch(ITestOutputHelper log) { this.log = log; }

    string State(string n) { output.GetStringBuilder().Clear(); host.Execute("state " + n); return output.ToString().Trim(); }

    [Fact]
    public void Explore()
    {
        Start("Game");
        host.Wait(0.2f);
        foreach (var cmd in new[] { "mouse 1 0", "down", "mouse 2 0", "mouse 2.5 0", "up", "wait 0.5", "mouse 0 0.67", "down", "mouse 0 6", "mouse 0 7" }) { host.Execute(cmd); log.WriteLine(cmd + " " + State("Lens")); }
        host.Execute("up");
        for (int i = 0; i < 8; i++) { log.WriteLine(State("Lens")); host.Frame(); }
        host.Wait(2);
        log.WriteLine(State("Lens"));
        log.WriteLine(string.Join("\n", errors));
    }
}
