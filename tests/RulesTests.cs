/*
 * Checks the rules play rests on, below the level of the screen: refraction, inner reflection and
 * mirror bounces of the light, the lens shape constraints under drags, lens damage and
 * regeneration per tick, enemy light exposure, and spawner caps. The geometry helpers rebuild the
 * lens outline from its EdgeCollider2D in world space and give a point's distance to that outline
 * and the outward normal there, without using LensPhysics. The tests can therefore compare
 * LensPhysics' own normals against them, and PlayTests uses OnOutline and OutlineNormal too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 3: the rules play rests on (refraction, lens constraints, damage and regeneration, spawn cap).</summary>
public class RulesTests : GameTest
{
    /// <summary>
    /// The z component of the 2D cross product, |a||b| times the sine of the angle between them;
    /// with unit vectors, its absolute value is the sine Snell's law uses.
    /// </summary>
    private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

    /// <summary>
    /// Distance from p to segment ab. t projects p onto the line and is clamped to [0, 1], so a
    /// point past either end is measured to that end.
    /// </summary>
    private static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
        return (a + t * ab - p).magnitude;
    }

    /// <summary>The lens outline's segments in world space (the EdgeCollider2D the light meets).</summary>
    private static IEnumerable<(Vector2 a, Vector2 b)> Outline(LensPhysics lens)
    {
        // Collider points are in the lens's local space; TransformPoint maps each one to world
        // space.
        Vector2[] points = lens.GetComponent<EdgeCollider2D>().points;
        for (int i = 0; i + 1 < points.Length; i++)
        {
            Vector2 a = (Vector2)lens.transform.TransformPoint(points[i]), b = (Vector2)lens.transform.TransformPoint(points[i + 1]);
            // Segments shorter than 1e-6 are dropped, which keeps SegmentDistance from dividing by
            // zero.
            if ((b - a).sqrMagnitude > 1e-12f) yield return (a, b);
        }
    }

    /// <summary>
    /// A point counts as on the outline when it lies within 1e-3 of its nearest segment.
    /// </summary>
    internal static bool OnOutline(LensPhysics lens, Vector2 p) => Outline(lens).Min(s => SegmentDistance(p, s.a, s.b)) < 1e-3f;

    /// <summary>The outward normal of the outline segment nearest to P.</summary>
    internal static Vector2 OutlineNormal(LensPhysics lens, Vector2 p)
    {
        (Vector2 a, Vector2 b) = Outline(lens).OrderBy(s => SegmentDistance(p, s.a, s.b)).First();
        // (dy, -dx) is ab turned a quarter turn clockwise; for example, a = (0, 0) and b = (0, 1)
        // give (1, 0). A probe 0.01 along it that lands inside the lens means it pointed inward,
        // so it is flipped.
        Vector2 normal = new Vector2(b.y - a.y, a.x - b.x).normalized;
        return lens.IsPointInsideLens(p + normal * 0.01f) ? -normal : normal;
    }

    private static string ShapeText(LensShape shape) => string.Join(" ", shape.GetControlPoints().Select(v => $"({v.x:0.00}, {v.y:0.00})"));

    /// <summary>
    /// Asserts on |expected - actual| with a label naming the quantity and both numbers.
    /// </summary>
    private static void Near(float expected, float actual, float tolerance, string what) =>
        Assert.True(Math.Abs(expected - actual) <= tolerance, $"{what}: expected {expected}, got {actual}");

    [Fact]
    public void LightRay_RefractsByTheLensIndex_ReflectsInsideOnlyPastTheCriticalAngle_MirrorsAndStopsAtObstacles()
    {
        Start("Game");
        Run(0.1f);
        LensPhysics lens = GameObject.Find("Lens").GetComponent<LensPhysics>();
        float n = GameManager.Instance.config.lensRefractionIndex;
        LightRay ray = Engine.SceneObjects().Select(g => g.GetComponent<LightRay>()).First(r => r != null);
        LineRenderer line = ray.GetComponent<LineRenderer>();
        int refractions = 0, reflections = 0;
        // Rays start at x = -3, with y from -1.4 to 1.4 in 0.2 steps and angles from -40 to 40 in
        // 10° steps: 15 × 9 = 135 rays.
        for (float y = -1.4f; y < 1.5f; y += 0.2f)
        {
            for (float angle = -40f; angle <= 40f; angle += 10f)
            {
                // The path is read right after, with no frame run, so Initialize must lay out the
                // whole path itself.
                ray.Initialize(new Vector2(-3f, y), Quaternion.Euler(0f, 0f, angle) * Vector3.right);
                Vector2[] p = PlayTests.Path(line);
                // Only interior points have a segment on both sides; each one that lies on the
                // outline is a surface event.
                for (int i = 1; i + 1 < p.Length; i++)
                {
                    if (!OnOutline(lens, p[i])) continue;
                    Vector2 normal = lens.GetNormalAtPoint(p[i]);
                    float sinIn = Math.Abs(Cross((p[i] - p[i - 1]).normalized, normal));
                    float sinOut = Math.Abs(Cross((p[i + 1] - p[i]).normalized, normal));
                    // Segment midpoints tell which medium each side is in: inside on both sides
                    // means the ray bounced internally, otherwise it crossed the surface.
                    bool inBefore = lens.IsPointInsideLens((p[i - 1] + p[i]) / 2), inAfter = lens.IsPointInsideLens((p[i] + p[i + 1]) / 2);
                    string at = $"ray from (-3, {y:0.0}) at {angle} degrees, at {p[i]}";
                    if (inBefore && inAfter)
                    {
                        reflections++;
                        // Total internal reflection needs n·sinθ ≥ 1; for example, n = 1.5
                        // requires sinθ > 0.667, about 41.8°.
                        Assert.True(n * sinIn > 0.999f, $"reflected inside below the critical angle: {at}");
                        Vector2 surface = OutlineNormal(lens, p[i]);
                        // Mirror law: the incoming and outgoing components along the surface
                        // normal, per unit length, are equal and opposite.
                        Near(Vector2.Dot(p[i] - p[i - 1], surface) / (p[i] - p[i - 1]).magnitude,
                            -Vector2.Dot(p[i + 1] - p[i], surface) / (p[i + 1] - p[i]).magnitude, 0.01f, "mirror law inside " + at);
                    }
                    else
                    {
                        refractions++;
                        // Snell's law, n₁ sinθ₁ = n₂ sinθ₂, with index 1 outside and n inside, to
                        // within 0.002.
                        Near((inBefore ? n : 1f) * sinIn, (inAfter ? n : 1f) * sinOut, 0.002f, "Snell " + at);
                    }
                }
            }
        }
        // Both kinds of event must occur, so neither branch goes unchecked.
        Assert.True(refractions > 50 && reflections > 0, $"{refractions} refractions, {reflections} reflections");

        // A box on the obstacle layer without the Obstacle tag acts as a mirror; its left face is
        // at -4 - 0.1 = -4.1.
        GameObject mirror = new GameObject("Mirror") { layer = Scenes.ObstacleLayer };
        mirror.transform.position = new Vector3(-4f, 4f, 0f);
        mirror.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 2f);
        // On a vertical face only the x component flips, so the reflected direction must be (-dx,
        // dy).
        Vector2 direction = new Vector2(1f, 0.25f).normalized;
        ray.Initialize(new Vector2(-6f, 3.5f), direction);
        Vector2[] path = PlayTests.Path(line);
        // Three points: the start, the mirror hit and the end.
        Assert.Equal(3, path.Length);
        Near(-4.1f, path[1].x, 1e-3f, "mirror hit");
        Vector2 reflected = (path[2] - path[1]).normalized;
        Near(-direction.x, reflected.x, 1e-3f, "reflected x");
        Near(direction.y, reflected.y, 1e-3f, "reflected y");

        // With the Obstacle tag the same box stops the ray, leaving only the start and the hit.
        mirror.tag = "Obstacle";
        ray.Initialize(new Vector2(-6f, 3.5f), direction);
        Assert.Equal(2, line.positionCount);
        Near(-4.1f, line.GetPosition(1).x, 1e-3f, "obstacle hit");
        NoErrors();
    }

    [Fact]
    public void LensConstraints_HoldThePointsWithinReachAndInOrder_AfterEveryFrame_AndTheNormalsFollow()
    {
        // The limits the test expects the constraints to keep: points within 4 of the lens centre,
        // and at least 0.5 apart on each axis.
        const float maxDistanceFromCenter = 4f, minPointDistance = 0.5f;
        Start("Game");
        Run(0.2f);
        LensShape shape = GameObject.Find("Lens").GetComponent<LensShape>();
        List<string> faults = new List<string>();
        // Runs after frames during the drags and records each distinct fault with the shape, so a
        // breach after any frame is caught. Points 0 to 3 are read as top, right, bottom and left,
        // and a 0.01 slack allows for float error.
        void Within()
        {
            Vector2[] p = shape.GetControlPoints();
            string points = $"at {Time.time:0.00} s: " + ShapeText(shape);
            void Fault(string text) { if (!faults.Contains(text)) faults.Add(text); }
            if (p.Any(v => v.magnitude > maxDistanceFromCenter + 0.01f)) Fault("a point beyond reach " + points);
            if (p[0].y < p[2].y + minPointDistance - 0.01f) Fault("TOP not above BOTTOM " + points);
            if (p[1].x < p[3].x + minPointDistance - 0.01f) Fault("RIGHT not right of LEFT " + points);
        }

        // Pulls TOP from (0, 1) down to y = -3, past BOTTOM; then RIGHT is pulled out to x = 6 and
        // must stop at the reach of 4.
        Drag(0f, 1f, 0f, -3f, 4, Within);
        Drag(shape.GetControlPoints()[1].x, 0f, 6f, 0f, 4, Within);
        Near(maxDistanceFromCenter, shape.GetControlPoints()[1].x, 0.05f, "RIGHT dragged past reach");
        Assert.Empty(faults);

        // Bent wide: once released, the normals the light meets are those of the new outline; then TOP pulled up past reach.
        Fresh();
        Start("Game");
        Run(0.2f);
        shape = GameObject.Find("Lens").GetComponent<LensShape>();
        Drag(1f, 0f, 2.5f, 0f, 2, Within);
        Run(1f);
        LensPhysics physics = shape.GetComponent<LensPhysics>();
        // The normals used at the current hits are recorded before OnLensShapeChanged is called.
        // They must be unchanged afterwards, which shows they had already followed the bent
        // outline.
        Vector2[] hits = PlayTests.Rays().SelectMany(r => PlayTests.Path(r).Skip(1)).Where(p => OnOutline(physics, p)).ToArray();
        Vector2[] used = hits.Select(physics.GetNormalAtPoint).ToArray();
        physics.OnLensShapeChanged();
        Assert.NotEmpty(hits);
        Assert.All(hits.Zip(used), h => Assert.True(Vector2.Dot(physics.GetNormalAtPoint(h.First), h.Second) > 0.9999f, $"normal at {h.First}"));
        // The outline gains points before LensPhysics' Update sees them: a lookup still gives the outline's normal.
        EdgeCollider2D edge = physics.GetComponent<EdgeCollider2D>();
        Vector2[] was = edge.points;
        // Inserting each segment's midpoint doubles the points; through the modulo, the last point
        // also gets a midpoint with the first.
        edge.points = was.SelectMany((p, i) => new[] { p, (p + was[(i + 1) % was.Length]) / 2 }).ToArray();
        // A point of the refined outline that LensPhysics has not yet processed; its normal must
        // lie within about 18° (dot 0.95) of the outline's.
        Vector2 side = shape.transform.TransformPoint(edge.points[edge.points.Length / 4 + 1]);
        Assert.True(Vector2.Dot(physics.GetNormalAtPoint(side), OutlineNormal(physics, side)) > 0.95f, $"normal at {side}");
        // TOP is then dragged up to y = 7, past reach, and the constraints are checked for a
        // further second after release.
        Drag(0f, shape.GetControlPoints()[0].y, 0f, 7f, 2, Within);
        Run(1f, () => { Within(); return false; });
        Assert.Empty(faults);

        // LEFT dragged past the origin stops minPointDistance left of the centre between the side points.
        Fresh();
        Start("Game");
        Run(0.2f);
        shape = GameObject.Find("Lens").GetComponent<LensShape>();
        // LEFT is dragged from (-1, 0) to x = 0.7, past the centre. It must end at the midpoint of
        // the side points less 0.5; for example, RIGHT at 1.7 gives LEFT = (1.7 + LEFT)/2 - 0.5,
        // so LEFT = 0.7.
        Drag(-1f, 0f, 0.7f, 0f, 3, Within);
        Vector2[] sides = { shape.GetControlPoints()[1], shape.GetControlPoints()[3] };
        Assert.True(sides[1].x > 0f, ShapeText(shape));
        Near((sides[0].x + sides[1].x) / 2 - minPointDistance, sides[1].x, 0.05f, "LEFT pushed from the centre");
        Assert.Empty(faults);

        // A lens away from the origin: reach is measured from its own centre.
        Fresh();
        Start("Game");
        Run(0.2f);
        shape = GameObject.Find("Lens").GetComponent<LensShape>();
        // With the lens at x = 2, dragging RIGHT from world x 3 to 7.5 must stop within 4 of the
        // lens centre; the control points are local, so RIGHT's x stays at most 4.
        shape.transform.position = new Vector3(2f, 0f, 0f);
        Drag(3f, 0f, 7.5f, 0f, 4, Within);
        Assert.InRange(shape.GetControlPoints()[1].x, 3.5f, maxDistanceFromCenter + 0.01f);
        Assert.Empty(faults);

        // With the constraints switched off, a release leaves the point where it was dragged.
        shape.GetComponent<LensConstraints>().enabled = false;
        // The drag starts at the lens's world x of 2 plus RIGHT's local x. Released at world x 8,
        // the point stays at local x 6.
        Drag(2f + shape.GetControlPoints()[1].x, 0f, 8f, 0f);
        Near(6f, shape.GetControlPoints()[1].x, 0.01f, "RIGHT with the constraints off");
        NoErrors();
    }

    [Fact]
    public void LensDamage_AccumulatesFractionsPerTick_EnemyExposureToo_ThenRegeneratesWithThePassiveShare()
    {
        Start("Game");
        Run(0.1f);
        // All spawners are cleared and one enemy is placed at (0, 2.5), so it alone wears the
        // lens.
        foreach (EnemySpawner spawner in Engine.SceneComponents<EnemySpawner>()) spawner.ClearAll();
        GameObject prefab = GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>().config.enemyPrefab;
        Enemy enemy = UnityEngine.Object.Instantiate(prefab, new Vector3(0f, 2.5f, 0f), Quaternion.identity).GetComponent<Enemy>();
        enemy.damageToLens = 27.5f;
        GameDataConfig config = GameManager.Instance.originalConfig;

        // Health points changed and the damage or regeneration ticks that changed them.
        (int change, int ticks) Track(float seconds)
        {
            // Counts the frames whose slider changed as ticks, and sums health points by scaling
            // each slider change by maxLensHealth and rounding; for example, a drop of 0.0275 with
            // 100 maximum health counts as -3.
            int change = 0, ticks = 0;
            float before = SliderValue("Health");
            Run(seconds, () =>
            {
                float now = SliderValue("Health");
                if (now != before) ticks++;
                change += (int)Math.Round((now - before) * config.maxLensHealth);
                before = now;
                return false;
            });
            return (change, ticks);
        }

        Run(0.1f);
        (int loss, int hits) = Track(2f);
        // The average loss per tick must equal damageToLens times lensDamageInterval, within 0.1.
        Near(enemy.damageToLens * config.lensDamageInterval, -loss / (float)hits, 0.1f, "lens damage per tick");

        // Exposure counts as intensity squared times the interval; whole points only, the rest carried.
        float health = enemy.GetCurrentHealth();
        // Two doses of intensity 2 must leave health untouched, and the third must take exactly
        // one point, so the accumulated sum crosses 1 only with the third dose.
        enemy.AddLightExposure(2f);
        Run(0.3f);
        enemy.AddLightExposure(2f);
        Run(0.3f);
        Assert.Equal(health, enemy.GetCurrentHealth());
        enemy.AddLightExposure(2f);
        Run(0.3f);
        Assert.Equal(health - 1f, enemy.GetCurrentHealth());

        // A dose of 100 kills the enemy, so regeneration can then be measured with nothing on the
        // lens.
        enemy.AddLightExposure(100f);
        Run(0.2f);
        Assert.True(enemy == null, "the enemy outlived its exposure");
        (int gain, int regenerations) = Track(3f);
        // Each regeneration tick adds lensRegeneration × lensDamageInterval, raised by the passive
        // share to × (1 + passiveRegenCoef).
        Near(config.lensRegeneration * config.lensDamageInterval * (1f + config.passiveRegenCoef), gain / (float)regenerations, 0.05f,
            "regeneration per tick");
        NoErrors();
    }

    [Fact]
    public void Spawners_NeverPassTheirCap_AndRefillFreedSlots()
    {
        Start("Game");
        List<EnemySpawner> spawners = Engine.SceneComponents<EnemySpawner>().ToList();
        Dictionary<EnemySpawner, HashSet<GameObject>> spawned = spawners.ToDictionary(s => s, s => new HashSet<GameObject>());
        Dictionary<EnemySpawner, int> peak = spawners.ToDictionary(s => s, s => 0);
        Dictionary<EnemySpawner, int> cap = spawners.ToDictionary(s => s, s => s.config.maxActiveEnemies);
        // Each frame, every spawner's live clones are counted by its prefab's name and must not
        // exceed maxActiveEnemies; the peak count and all the objects seen are kept.
        Run(30, () =>
        {
            foreach (EnemySpawner spawner in spawners)
            {
                List<GameObject> live = Clones(spawner.config.enemyPrefab.name);
                Assert.True(live.Count <= spawner.config.maxActiveEnemies, $"{live.Count} from {spawner.name}");
                peak[spawner] = Math.Max(peak[spawner], live.Count);
                spawned[spawner].UnionWith(live);
            }
            return Time.timeScale == 0f;
        });
        EnemySpawner jellyfish = spawners.Single(s => s.name == "MeduseSpawner");
        // The jellyfish spawner must reach its cap and also produce more objects than the cap,
        // which shows slots are freed when jellyfish leave.
        Assert.Equal(cap[jellyfish], peak[jellyfish]);
        Assert.True(spawned[jellyfish].Count > cap[jellyfish], "a jellyfish removed at the Destroyer left its slot taken");
        NoErrors();

        // One enemy a point: the point is freed when its enemy dies, wherever the enemy swam to.
        Fresh();
        Start("Game");
        EnemySpawner leeches = GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>().Set("spawnOriginal", true);
        // A 0.3 s interval makes refills frequent within the 8 seconds.
        leeches.config.spawnInterval = 0.3f;
        Dictionary<GameObject, Vector2> born = new Dictionary<GameObject, Vector2>();
        Run(8, () =>
        {
            foreach (GameObject g in Clones("Enemy"))
            {
                // TryAdd records where each enemy first appeared; one that has moved more than 0.5
                // from there is killed by exposure, away from its point.
                if (born.TryAdd(g, g.transform.position)) continue;
                if (((Vector2)g.transform.position - born[g]).magnitude > 0.5f) g.GetComponent<Enemy>().AddLightExposure(100f);
            }
            return false;
        });
        // More enemies than spawn points can only come from points freed when their enemies died
        // elsewhere.
        Assert.True(born.Count > leeches.transform.childCount, $"{born.Count} enemies from {leeches.transform.childCount} points");
        NoErrors();
    }
}
