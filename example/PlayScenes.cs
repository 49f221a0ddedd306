// The Game and Tutorial scenes: the light, the lens, the spawners and their prefabs, the HUD and the pause menu.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public static partial class Scenes
{
    public const int EnemyLayer = 6, LensLayer = 7, ObstacleLayer = 8;

    /// <summary>The config asset of a game: values such that an untouched lens is lost within about two minutes.</summary>
    public static GameDataConfig GameData()
    {
        GameDataConfig config = ScriptableObject.CreateInstance<GameDataConfig>();
        config.start_time = 15f;
        config.maxLensHealth = 1000f;
        config.lensDamageInterval = 0.1f;
        config.lensRefractionIndex = 1.4f;
        config.lensRegeneration = 10f;
        config.lensSize = 4f;
        config.rayCount = 100;
        config.raySpreadAngle = 20f;
        config.rayIntensity = 1f;
        config.damageInterval = 0.1f;
        config.passiveRegenCoef = 0.2f;
        return config;
    }

    private static EnemyDataConfig EnemyData(GameObject prefab, float health, int score, float speed, float interval, int max,
        float damage, bool onStart = true, bool onTimer = true, bool onBoss = false)
    {
        EnemyDataConfig config = ScriptableObject.CreateInstance<EnemyDataConfig>();
        config.enemyPrefab = prefab;
        config.maxHealth = health;
        config.scoreValue = score;
        config.moveSpeed = speed;
        config.spawnInterval = interval;
        config.maxActiveEnemies = max;
        config.damageToLens = damage;
        config.spawnOnGameStart = onStart;
        config.spawnOnTimerPhase = onTimer;
        config.spawnOnBossPhase = onBoss;
        return config;
    }

    /// <summary>An enemy prefab: tag, layer, collider, body, sprite with its back sprite, and the script.</summary>
    private static T EnemyPrefab<T>(string name, string tag, int layer, Collider2D collider = null) where T : EnemyBase
    {
        GameObject prefab = Engine.Prefab(name);
        prefab.tag = tag;
        prefab.layer = layer;
        collider = collider != null ? collider : prefab.AddComponent<CircleCollider2D>();
        Rigidbody2D body = prefab.AddComponent<Rigidbody2D>();
        SpriteRenderer sprite = prefab.AddComponent<SpriteRenderer>();
        SpriteRenderer back = Make("Back", prefab).AddComponent<SpriteRenderer>();
        return prefab.AddComponent<T>()
            .Set("enemyCollider", collider)
            .Set("enemyRigidbody", body)
            .Set("spriteRenderer", sprite)
            .Set("backRenderer", back);
    }

    /// <summary>A spawner with its spawn points as children and the lens as target.</summary>
    private static EnemySpawner Spawner(string name, EnemyDataConfig config, Transform target, bool original, params Vector2[] points)
    {
        GameObject go = Make(name);
        foreach (Vector2 p in points) Make("SpawnPoint", go, p.x, p.y);
        return go.AddComponent<EnemySpawner>()
            .Set("originalConfig", config)
            .Set("targetPosition", target)
            .Set("spawnOriginal", original);
    }

    /// <summary>What both play scenes share: GameManager, light, lens and lens damage.</summary>
    private static (GameManager manager, Transform lens) Play(Transform canvas)
    {
        GameObject managerObject = Make("GameManager");
        GameManager manager = managerObject.AddComponent<GameManager>();
        manager.originalConfig = GameData();

        GameObject rayPrefab = Engine.Prefab("LightRay");
        rayPrefab.AddComponent<LineRenderer>();
        rayPrefab.AddComponent<LightRay>()
            .Set("enemyLayer", (LayerMask)(1 << EnemyLayer))
            .Set("lensLayer", (LayerMask)(1 << LensLayer))
            .Set("obstacleLayer", (LayerMask)(1 << ObstacleLayer));
        GameObject light = Make("Light", (Transform)null, -7f, 0f);
        light.AddComponent<LightRayPool>().lightRayPrefab = rayPrefab;
        light.AddComponent<LightSource>().Set("lightRayPrefab", rayPrefab);

        GameObject lens = Make("Lens");
        lens.tag = "Lens";
        lens.layer = LensLayer;
        lens.AddComponent<SpriteShapeController>();
        lens.AddComponent<EdgeCollider2D>();
        lens.AddComponent<LensShape>().enablePointRotationControl = false;
        lens.AddComponent<LensConstraints>().Set("areaConstraint", true);
        lens.AddComponent<LensPhysics>();
        lens.AddComponent<LensVisualizer>();
        Axis axis = lens.AddComponent<Axis>();
        foreach (string line in new[] { "upAxis", "downAxis", "leftAxis", "rightAxis" })
            axis.Set(line, Make(line, lens).AddComponent<LineRenderer>());

        Make("LensDamageSystem").AddComponent<LensDamageSystem>();
        return (manager, lens.transform);
    }

    private static void Game()
    {
        Kept();
        MainCamera();
        Transform canvas = Make("Canvas").transform;
        (GameManager manager, Transform lens) = Play(canvas);

        manager.Set("scoreSystem", manager.gameObject.AddComponent<ScoreSystem>()
            .Set("score_name", "Score")
            .Set("scoreText", Text("Score", canvas)));
        manager.Set("gameTimer", manager.gameObject.AddComponent<GameTimer>()
            .Set("timerText", Text("Timer", canvas)));
        Text("Iteration", canvas).gameObject.AddComponent<IterationText>();
        Slider health = Slider("Health", canvas, 1f);
        health.gameObject.AddComponent<HealthSlider>();

        Enemy enemy = EnemyPrefab<Enemy>("Enemy", "Enemy", EnemyLayer);
        EnemySpawner enemies = Spawner("EnemySpawner", EnemyData(enemy.gameObject, 10f, 2, 1f, 1.5f, 8, 2f), lens, false,
            new Vector2(9f, 0f), new Vector2(9f, 1.5f), new Vector2(9f, -1.5f), new Vector2(0f, 7f), new Vector2(0f, -7f), new Vector2(-3f, 7f), new Vector2(3f, -7f));
        enemies.gameObject.AddComponent<EnemyRuntimeUpgrade>();

        ObstacleFish fish = EnemyPrefab<ObstacleFish>("ObstacleFish", "Obstacle", ObstacleLayer);
        fish.gameObject.AddComponent<Animator>();
        EnemySpawner fishes = Spawner("ObstacleFishSpawner", EnemyData(fish.gameObject, 10f, 5, 1f, 4f, 2, 0f), lens, false,
            new Vector2(3f, -7f), new Vector2(-3f, -7f));

        Meduse meduse = EnemyPrefab<Meduse>("Meduse", "Obstacle", ObstacleLayer);
        Spawner("MeduseSpawner", EnemyData(meduse.gameObject, 10f, 1, 1f, 5f, 2, 0f), lens, false,
            new Vector2(-4f, -7f), new Vector2(4f, -7f));

        Torpeda torpeda = EnemyPrefab<Torpeda>("Torpeda", "Enemy", EnemyLayer);
        EnemySpawner torpedoes = Spawner("TorpedaSpawner", EnemyData(torpeda.gameObject, 3f, 1, 3f, 1.5f, 3, 50f, false, false, true), lens, false,
            new Vector2(6f, 2f), new Vector2(6f, -2f));

        GameObject destroyer = Make("Destroyer", (Transform)null, 0f, 7f);
        destroyer.tag = "Destroyer";
        BoxCollider2D top = destroyer.AddComponent<BoxCollider2D>();
        top.size = new Vector2(30f, 1f);
        top.isTrigger = true;

        SubmarineManager submarines = Submarine();
        UpgradeApplier applier = Make("UpgradeApplier").AddComponent<UpgradeApplier>()
            .Set("LeechSpawner", enemies)
            .Set("PuffishSpawner", fishes)
            .Set("TorpedaSpawner", torpedoes)
            .Set("submarineManager", submarines);
        UpgradeOffer(canvas, applier);

        PauseMenu(canvas, manager);
        SubmitPanel(canvas);
    }

    /// <summary>ScoreSubmitUI with its panel, hidden until the game is over.</summary>
    private static void SubmitPanel(Transform canvas)
    {
        GameObject submit = Make("ScoreSubmit", canvas);
        GameObject panel = Make("SubmitPanel", submit);
        panel.SetActive(false);
        Transform p = panel.transform;
        GameObject input = Make("NameInput", p);
        input.AddComponent<TMP_InputField>();
        submit.AddComponent<ScoreSubmitUI>()
            .Set("submitPanel", panel)
            .Set("nameInputField", input.GetComponent<TMP_InputField>())
            .Set("submitButton", Button("Submit", p))
            .Set("cancelButton", Button("Cancel", p))
            .Set("leaderboardButton", Button("ToLeaderboard", p))
            .Set("titleText", Text("Title", p))
            .Set("timeText", Text("Time", p))
            .Set("scoreText", Text("FinalScore", p))
            .Set("messageText", Text("Message", p));
    }

    /// <summary>The boss: starts off screen on the right, stops in the light beyond the lens.</summary>
    private static SubmarineManager Submarine()
    {
        GameObject go = Make("Submarine", (Transform)null, 12f, 0f);
        go.tag = "Enemy";
        go.layer = EnemyLayer;
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(3f, 1.2f);
        go.AddComponent<AudioSource>();
        go.AddComponent<Submarine>()
            .Set("enemyCollider", box)
            .Set("spriteRenderer", go.AddComponent<SpriteRenderer>())
            .Set("backRenderer", Make("Back", go).AddComponent<SpriteRenderer>())
            .Set("offScreenStartPosition", new Vector2(12f, 0f))
            .Set("onScreenTargetPosition", new Vector2(5f, 0f))
            .Set("appearSound", AudioClip.Create("SubmarineAppear"))
            .Set("deathSound", AudioClip.Create("SubmarineDeath"));
        return Make("SubmarineManager").AddComponent<SubmarineManager>()
            .Set("submarine", go)
            .Set("submarineConfig", EnemyData(null, 100f, 50, 5f, 1f, 1, 0f));
    }

    /// <summary>An asset for each upgrade type; the score upgrades are offered from the second boss on.</summary>
    private static List<UpgradeWeightPair> Upgrades()
    {
        var table = new (UpgradeType type, string name, string description, float value, int stage)[]
        {
            (UpgradeType.LightDamage, "Light damage", "More rays, brighter light", 10f, 1),
            (UpgradeType.LightSpreadAngle, "Spread", "A wider beam", 25f, 1),
            (UpgradeType.LensHealth, "Lens health", "A tougher lens", 20f, 1),
            (UpgradeType.LensRefraction, "Refraction", "The lens bends light more", 0.1f, 1),
            (UpgradeType.LensRegeneration, "Regeneration", "The lens heals faster", 5f, 1),
            (UpgradeType.LensSize, "Lens size", "A larger lens", 1f, 1),
            (UpgradeType.PuffuerScore, "Pufferfish score", "More points per pufferfish", 2f, 2),
            (UpgradeType.LeechScore, "Leech score", "More points per leech", 1f, 2),
            (UpgradeType.TorpedaScore, "Torpedo score", "More points per torpedo", 1f, 2),
            (UpgradeType.SubmarineScore, "Submarine score", "More points per submarine", 10f, 2),
        };
        List<UpgradeWeightPair> upgrades = new List<UpgradeWeightPair>();
        foreach (var row in table)
        {
            UpgradeConfig config = ScriptableObject.CreateInstance<UpgradeConfig>();
            config.type = row.type;
            config.upgradeName = row.name;
            config.description = row.description;
            config.value = row.value;
            upgrades.Add(new UpgradeWeightPair { upgrade = config, stage = row.stage });
        }
        return upgrades;
    }

    private static void UpgradeOffer(Transform canvas, UpgradeApplier applier)
    {
        GameObject panel = Make("UpgradePanel", canvas);
        panel.AddComponent<Image>();
        Button[] buttons = new Button[3];
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i] = Button($"Upgrade{i + 1}", panel.transform);
            Text($"Upgrade{i + 1}Label", buttons[i].transform);
        }
        Make("UpgradeOffer").AddComponent<UpgradeOfferUI>()
            .Set("upgradePanel", panel)
            .Set("upgradeButtons", buttons)
            .Set("upgradeApplier", applier)
            .Set("upgrades", Upgrades());
    }

    /// <summary>MenuManager as the pause menu: the Pause button opens it; Resume, Restart and Menu close it.</summary>
    private static void PauseMenu(Transform canvas, GameManager manager)
    {
        GameObject panel = Make("PausePanel", canvas);
        panel.AddComponent<Image>();
        MenuManager menu = Make("MenuManager").AddComponent<MenuManager>()
            .Set("activeOnStart", false)
            .Set("mainMenuPanel", panel);
        Button("Pause", canvas, menu.OpenMenu);
        Button("Resume", panel.transform, menu.Close);
        Button("Restart", panel.transform, manager.RestartGame);
        Button("Menu", panel.transform, manager.ExitMenu);
    }

    private static void Tutorial()
    {
        Kept();
        MainCamera();
        Transform canvas = Make("Canvas").transform;
        (GameManager manager, Transform lens) = Play(canvas);

        Target target = EnemyPrefab<Target>("Target", "Enemy", EnemyLayer);
        Image progress = Make("Progress", target.gameObject).AddComponent<Image>();
        target.Set("progressBar", progress);
        EnemyDataConfig config = EnemyData(target.gameObject, 10f, 1, 0f, 1f, 4, 0f);
        Spawner("TargetSpawner", config, lens, true,
            new Vector2(4f, 0f), new Vector2(5f, 1f), new Vector2(5f, -1f), new Vector2(-4f, 0f));

        Make("TutorialManager").AddComponent<TutorialManager>().Set("textPanel", Text("Hint", canvas));
        Button("Skip", canvas, manager.RestartGame);
    }
}
