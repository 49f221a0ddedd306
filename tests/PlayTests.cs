/*
 * Drives the Game, Menu and Tutorial scenes through the test host and checks play as the player
 * sees it: the light's rays and their spread, enemies lit to death for score, lens dragging and
 * turning, spawning and lens wear until game over, tapped obstacles, the timer, pausing and the
 * tutorial's hints. The static helpers read the score label, collect the active rays'
 * LineRenderers and turn a line into its 2D points. Rays and Path are internal so RulesTests can
 * reuse them, and this class in turn borrows RulesTests' outline geometry. Each test starts a
 * scene, advances time with Run, asserts on scene objects and ends with NoErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Issue 3: play in the Game and Tutorial scenes.</summary>
public class PlayTests : GameTest
{
    /// <summary>
    /// Takes the last space-separated word of the Score label as the number, so a label such as
    /// "Score: 40" reads 40; int.Parse throws if that word is not an integer.
    /// </summary>
    private static int Score() => int.Parse(GameObject.Find("Score").GetComponent<TMP_Text>().text.Split(' ').Last());

    /// <summary>
    /// Only active objects that carry a LightRay count, so inactive ray objects are left out; each
    /// one yields its LineRenderer, which holds the drawn path.
    /// </summary>
    internal static List<LineRenderer> Rays() => Engine.SceneObjects()
        .Where(g => g.activeInHierarchy && g.GetComponent<LightRay>() != null).Select(g => g.GetComponent<LineRenderer>()).ToList();

    /// <summary>
    /// Reads every position of the line in order and drops z, giving the ray's polyline as a list
    /// of 2D points.
    /// </summary>
    internal static Vector2[] Path(LineRenderer line) =>
        Enumerable.Range(0, line.positionCount).Select(i => (Vector2)line.GetPosition(i)).ToArray();

    /// <summary>
    /// Angle of a vector in degrees from the +x axis, in the range (-180, 180]; for example (1, 1)
    /// gives 45.
    /// </summary>
    private static float Degrees(Vector2 v) => (float)(Math.Atan2(v.y, v.x) * 180 / Math.PI);

    [Fact]
    public void Light_CastsItsSpread_AndKillsTheEnemyItMeetsForScore_WithSounds()
    {
        Start("Game");
        Run(1);
        RuntimeGameData config = GameManager.Instance.config;
        List<LineRenderer> rays = Rays();
        // There must be one active ray for each configured ray.
        Assert.Equal(config.rayCount, rays.Count);
        // Each ray's first segment gives its start direction. The widest angle minus the narrowest
        // must equal raySpreadAngle, and the two must cancel out, so the fan is centred on +x; for
        // example, a 30° spread runs from -15 to 15.
        float[] angles = rays.Select(r => Path(r)).Select(p => Degrees(p[1] - p[0])).ToArray();
        Assert.Equal(config.raySpreadAngle, angles.Max() - angles.Min(), 1);
        Assert.Equal(0f, angles.Max() + angles.Min(), 1);

        // An enemy put on the beam's axis beyond the lens swims back into the light; tougher, so it is hit a while.
        EnemyBase enemy = Clones("Enemy").First().GetComponent<EnemyBase>();
        enemy.transform.position = new Vector3(6f, 0f, 0f);
        // Raising maxHealth keeps the enemy alive long enough for the first check to see its
        // health drop before it dies.
        enemy.maxHealth = 100f;
        enemy.Initialize(GameObject.Find("Lens").transform.position);
        // The score is read before the kill, so the gain can be compared with the spawner's
        // scoreValue.
        int score = Score();
        // Both assertions need Run's condition to come true within five seconds: first some
        // damage, then the enemy destroyed (a destroyed Unity object compares equal to null).
        Assert.True(Run(5, () => enemy.GetCurrentHealth() < enemy.maxHealth), "the enemy in the beam was not lit");
        Assert.True(Run(5, () => enemy == null), "the lit enemy did not die");
        Run(0.1f);
        Assert.Equal(score + GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>().config.scoreValue, Score());
        // heard collects the names of sounds played during the test; both of these must be among
        // them.
        Assert.Superset(new HashSet<string> { "PlayerHit", "EnemyDeath" }, heard);
        NoErrors();
    }

    [Fact]
    public void Lens_BendsWithinLimits_TurnsByRingAndKeys_AndTheLightFollows()
    {
        // The handles and the ring are drawn in the palette's colours.
        Start();
        // The palette is changed before Play is clicked, so the handles built in the game scene
        // must pick up these values.
        ColorPaletteManager.ColorPalette palette = ColorPaletteManager.Instance.CurrentPalette;
        palette.verticalDragAreaColor = new Color(0.1f, 0.9f, 0.3f, 0.4f);
        palette.horizontalDragAreaColor = new Color(0.9f, 0.6f, 0.1f, 0.4f);
        host.Execute("click Play");
        Run(0.2f);
        Assert.Equal(palette.verticalDragAreaColor, GameObject.Find("DragArea_0").GetComponent<Renderer>().material.color);
        Assert.Equal(palette.horizontalDragAreaColor, GameObject.Find("DragArea_1").GetComponent<Renderer>().material.color);
        // Hovering at (2.2, 0), on the ring, should switch it to the hover colour. The check
        // multiplies the line's start colour by its material tint, so the hover colour may be
        // split between the two.
        host.Execute("mouse 2.2 0");
        LineRenderer ring = GameObject.Find("RotationHandle").GetComponent<LineRenderer>();
        Color tint = ring.material.color, hover = palette.rotationHandleHoverColor;
        Assert.Equal((hover.r, hover.g, hover.b, hover.a),
            (ring.startColor.r * tint.r, ring.startColor.g * tint.g, ring.startColor.b * tint.b, ring.startColor.a * tint.a));

        Transform lens = GameObject.Find("Lens").transform;
        LensShape shape = lens.GetComponent<LensShape>();
        // Pulls the right control point from (1, 0) toward x = 2.3; it only has to land between 2
        // and 4, which leaves room for the constraints.
        Drag(1, 0, 2.3f, 0);
        Vector2 right = shape.GetControlPoints()[1];
        Assert.InRange(right.x, 2f, 4f);

        // Dragging on the ring from the top at (0, 2.25) round to the left at (-2.25, 0), in six
        // steps, turns the lens a quarter turn to 90°.
        Drag(0, 2.25f, -2.25f, 0, 6);
        Assert.Equal(90f, lens.eulerAngles.z, 0);
        // From 90°, one second of D must reach 185–200 and half a second of A must come back to
        // 135–150. The keys therefore turn at roughly 100° a second, in opposite senses.
        host.Execute("key D 1");
        Assert.InRange(lens.eulerAngles.z, 185f, 200f);
        host.Execute("key A 0.5");
        Assert.InRange(lens.eulerAngles.z, 135f, 150f);

        // The normals the rays refract by are the bent, turned outline's.
        Run(0.2f);
        LensPhysics physics = lens.GetComponent<LensPhysics>();
        int hits = 0;
        // The outline's ends at control points 0 and 2 are excluded within 0.15, since near a
        // corner the nearest segment, and so its normal, is ambiguous.
        Vector2[] corners = { lens.TransformPoint(shape.GetControlPoints()[0]), lens.TransformPoint(shape.GetControlPoints()[2]) };
        // Skip(1) drops each ray's origin; the remaining points that lie on the outline are where
        // the rays met the lens.
        foreach (Vector2 p in Rays().SelectMany(r => Path(r).Skip(1))
                     .Where(p => RulesTests.OnOutline(physics, p) && corners.All(c => (c - p).magnitude > 0.15f)))
        {
            hits++;
            Vector2 outline = RulesTests.OutlineNormal(physics, p);
            // The lens's own normal must be within 10° of the outline segment's outward normal,
            // which means a dot product above cos 10° ≈ 0.985.
            Assert.True(Vector2.Dot(physics.GetNormalAtPoint(p), outline) > Math.Cos(10 * Math.PI / 180), $"normal off the outline at {p}");
        }
        // More than 20 hits are required, so a pass cannot rest on almost nothing checked.
        Assert.True(hits > 20);
        NoErrors();
    }

    [Fact]
    public void Enemies_SpawnAtTheirPoints_StopAtTheLens_WearItDown_UntilGameOver()
    {
        Start("Game");
        EnemySpawner spawner = GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>();
        // The spawn points are the spawner's child transforms, taken in world space.
        List<Vector2> points = spawner.transform.Cast<Transform>().Select(t => (Vector2)t.position).ToList();
        Vector2 lens = GameObject.Find("Lens").transform.position;
        HashSet<GameObject> seen = new HashSet<GameObject>();
        // seen.Add is true only for a new enemy, so each enemy's position is checked once, on the
        // first frame it appears, and must lie within 0.01 of a spawn point. The lambda returns
        // false, so the run lasts the full 12 seconds.
        Run(12, () =>
        {
            foreach (GameObject enemy in Clones("Enemy").Where(seen.Add))
                Assert.Contains(points, p => (p - (Vector2)enemy.transform.position).magnitude < 0.01f);
            return false;
        });
        Assert.True(seen.Count > 1);
        // Enemies halt at 1.3 times the rotation handle's radius from the lens; the extra 0.1
        // allows for where exactly they stopped.
        float stop = UnityEngine.Object.FindAnyObjectByType<LensShape>().rotationHandleRadius * 1.3f;
        List<Enemy> atLens = Clones("Enemy").Select(e => e.GetComponent<Enemy>())
            .Where(e => ((Vector2)e.transform.position - lens).magnitude < stop + 0.1f).ToList();
        Assert.NotEmpty(atLens);
        // Halted enemies must have zero velocity, and health below full shows they are wearing the
        // lens down.
        Assert.All(atLens, e => Assert.Equal(Vector2.zero, e.GetComponent<Rigidbody2D>().linearVelocity));
        Assert.True(SliderValue("Health") < 1f);

        // A huge damageToLens must end the game within a second; game over then shows zero health
        // and freezes time.
        foreach (Enemy enemy in atLens) enemy.damageToLens = 1e5f;
        Assert.True(Run(1, () => !GameManager.Instance.IsActive), "the game went on at zero health");
        Assert.Equal(0f, SliderValue("Health"));
        Assert.Equal(0f, Time.timeScale);
        NoErrors();
    }

    [Fact]
    public void PufferfishDieOfTaps_ObstaclesLeaveAtTheDestroyer_TorpedoesDieAtTheLens_WithSounds()
    {
        Start("Game");
        Run(0.5f);
        EnemyBase fish = Clones("ObstacleFish").Single().GetComponent<EnemyBase>();
        // Casting maxHealth to int gives the number of taps. The fish must still exist before
        // every tap and be gone after the last one.
        int score = Score(), taps = (int)fish.maxHealth;
        for (int i = 0; i < taps; i++)
        {
            Assert.True(fish != null, $"dead after {i} taps of {taps}");
            Vector3 at = fish.transform.position;
            // Invariant formatting keeps the decimal point a dot whatever the culture, so the
            // coordinates in the command read the same everywhere.
            host.Execute(FormattableString.Invariant($"mouse {at.x} {at.y}"));
            host.Execute("down");
            Listen();
            host.Execute("up");
        }
        Run(0.1f);
        Assert.True(fish == null, "alive after its taps");
        Assert.True(Score() > score);

        // Where each obstacle and torpedo was last seen before it was removed.
        Dictionary<GameObject, Vector2> last = new Dictionary<GameObject, Vector2>();
        // removed holds the name and last position of each object once it has been destroyed.
        List<(string name, Vector2 at)> removed = new List<(string, Vector2)>();
        // Each frame, every tracked object that now compares equal to null moves to removed with
        // its last recorded position, and then the live objects' positions are updated. The run
        // ends when time freezes at game over, or after 25 seconds.
        Run(25, () =>
        {
            foreach (GameObject gone in last.Keys.Where(g => g == null).ToList())
            {
                removed.Add((gone.name, last[gone]));
                last.Remove(gone);
            }
            // The light is turned away once torpedoes come, so that they reach the lens.
            if (Clones("Torpeda").Count > 0) GameObject.Find("Light").transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            foreach (GameObject g in Clones("ObstacleFish").Concat(Clones("Meduse")).Concat(Clones("Torpeda")))
            {
                // Obstacles and jellyfish must never move down between frames, within a 1e-4
                // tolerance; torpedoes are exempt, since they head for the lens.
                if (last.TryGetValue(g, out Vector2 before) && !g.name.StartsWith("Torpeda"))
                    Assert.True(g.transform.position.y >= before.y - 1e-4f, $"{g.name} sank");
                last[g] = g.transform.position;
            }
            return Time.timeScale == 0f;
        });
        // Obstacles must vanish within 2 units below the Destroyer and jellyfish within 1.1.
        // Torpedoes must vanish within the stop radius of the origin, a check that takes the lens
        // to sit there.
        float destroyer = GameObject.Find("Destroyer").transform.position.y;
        Assert.Contains(removed, r => r.name == "ObstacleFish(Clone)" && r.at.y > destroyer - 2f);
        Assert.Contains(removed, r => r.name == "Meduse(Clone)" && r.at.y > destroyer - 1.1f);
        float stop = UnityEngine.Object.FindAnyObjectByType<LensShape>().rotationHandleRadius * 1.3f;
        Assert.Contains(removed, r => r.name == "Torpeda(Clone)" && r.at.magnitude < stop + 0.1f);
        Assert.Superset(new HashSet<string> { "FishHit", "EnemyDeath", "TorpedaDeath" }, heard);
        NoErrors();
    }

    [Fact]
    public void Timer_CountsDownFromStartTime_ToSubTime()
    {
        Start("Game");
        float start = GameManager.Instance.config.start_time;
        Run(1.5f);
        // Whole seconds left after 1.5 s are start minus 1.5, truncated; for example, a start of
        // 90 gives 88, shown as 1:28.
        int left = (int)(start - 1.5f);
        Assert.Equal($"{left / 60}:{left % 60:00}", Value("Timer"));
        // Time.time must be within 0.1 s of start_time, which shows SUB TIME appears when the
        // countdown ends and not before.
        Assert.True(Run(start, () => Value("Timer") == "SUB TIME"));
        Assert.InRange(Time.time, start - 0.1f, start + 0.1f);
        NoErrors();
    }

    [Fact]
    public void Pause_ByEscapeAndMenu_Resumes_Restarts_AndGoesToTheMenu()
    {
        Start("Game");
        Run(1);
        // Escape toggles the pause: time scale 0 with the timer frozen over two seconds, then a
        // second Escape restores a scale of 1.
        host.Execute("key Escape");
        Assert.Equal(0f, Time.timeScale);
        string timer = Value("Timer");
        Run(2);
        Assert.Equal(timer, Value("Timer"));
        host.Execute("key Escape");
        Assert.Equal(1f, Time.timeScale);

        host.Execute("click Pause");
        Assert.Equal(0f, Time.timeScale);
        host.Execute("click Resume");
        // Resume must hide the pause menu as well as restoring time.
        Assert.True(GameObject.Find("Resume") == null);
        Assert.Equal(1f, Time.timeScale);

        Run(1);
        // After Restart reloads the scene, the old GameManager compares equal to null and a new,
        // active instance has taken its place.
        GameManager before = GameManager.Instance;
        host.Execute("click Pause");
        host.Execute("click Restart");
        Run(1.5f);
        Assert.Equal("Game", Engine.ActiveScene);
        Assert.True(before == null && GameManager.Instance.IsActive);
        int left = (int)(GameManager.Instance.config.start_time - 1.5f);
        // This format takes the minutes to be 0, so it holds only while start_time is under 61.5
        // seconds.
        Assert.Equal($"0:{left:00}", Value("Timer"));

        host.Execute("click Pause");
        host.Execute("click Menu");
        Assert.Equal("Menu", Engine.ActiveScene);
        NoErrors();
    }

    [Fact]
    public void Tutorial_HintsFollowTheScore_TargetsRegenerateFromSixPoints_SkipStartsTheGame()
    {
        Start();
        host.Execute("click Tutorial");
        TMP_Text hint = GameObject.Find("Hint").GetComponent<TMP_Text>();
        int points = 0;
        // Adds up every amount reported through OnEnemyScored, so points is the tutorial's score.
        EventBus.OnEnemyScored += p => points += p;
        List<string> hints = new List<string> { hint.text };
        Dictionary<GameObject, float> health = new Dictionary<GameObject, float>();
        int pointsAtFirstRegen = -1;
        // Each frame, a changed hint text is appended. The points total is captured the first time
        // any target's health rises. The run stops once a regeneration has been seen and more than
        // four hints have been collected.
        Run(30, () =>
        {
            if (hint.text != hints.Last()) hints.Add(hint.text);
            foreach (GameObject t in Clones("Target"))
            {
                float now = t.GetComponent<EnemyBase>().GetCurrentHealth();
                if (health.TryGetValue(t, out float was) && now > was && pointsAtFirstRegen < 0) pointsAtFirstRegen = points;
                health[t] = now;
            }
            return pointsAtFirstRegen >= 0 && hints.Count > 4;
        });
        Assert.True(hints.Count > 4, string.Join(" | ", hints));
        Assert.Contains("Try focusing the beam with the lens", hints);
        // The first regeneration must come at six points or more.
        Assert.True(pointsAtFirstRegen >= 6, $"a target regenerated at {pointsAtFirstRegen} points");

        host.Execute("click Skip");
        Run(0.5f);
        Assert.Equal("Game", Engine.ActiveScene);
        Assert.True(GameManager.Instance.IsActive);
        NoErrors();
    }
}
