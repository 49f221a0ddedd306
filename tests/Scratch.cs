using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Scratch : GameTest
{
    private readonly ITestOutputHelper log;
    public Scratch(ITestOutputHelper log) { this.log = log; }

    [Fact]
    public void Explore()
    {
        Start("Game");
        host.Wait(0.5f);
        var rays = Engine.SceneObjects().Where(g => g.activeInHierarchy && g.GetComponent<LightRay>() != null).ToList();
        log.WriteLine("rays " + rays.Count);
        foreach (var r in rays.Take(100).Where((_, i) => i % 10 == 0))
        {
            var lr = r.GetComponent<LineRenderer>();
            log.WriteLine(string.Join(" ", Enumerable.Range(0, lr.positionCount).Select(i => $"({lr.GetPosition(i).x:0.00},{lr.GetPosition(i).y:0.00})")));
        }
        var edge = GameObject.Find("Lens").GetComponent<EdgeCollider2D>();
        log.WriteLine("edge " + edge.points.Length);
        for (int s = 0; s < 12; s++)
        {
            host.Wait(0.5f);
            foreach (var e in Engine.SceneObjects().Where(g => g.GetComponent<EnemyBase>() != null))
                log.WriteLine($"{s} {e.name} {e.transform.position} hp {e.GetComponent<EnemyBase>().GetCurrentHealth()}");
        }
        log.WriteLine(Show());
        log.WriteLine(string.Join("\n", errors));
    }
}
