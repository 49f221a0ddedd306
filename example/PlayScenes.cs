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
        EnemySpawner enemies = Spawner("EnemySpawner", EnemyData(enemy.gameObject, 10f, 2, 1f, 1.5f, 5, 3f), lens, false,
            new Vector2(9f, 0f), new Vector2(9f, 3f), new Vector2(0f, 7f), new Vector2(0f, -7f), new Vector2(-3f, 7f));
        enemies.gameObject.AddComponent<EnemyRuntimeUpgrade>();

        ObstacleFish fish = EnemyPrefab<ObstacleFish>("ObstacleFish", "Obstacle", ObstacleLayer);
        fish.gameObject.AddComponent<Animator>();
        Spawner("ObstacleFishSpawner", EnemyData(fish.gameObject, 10f, 5, 1f, 4f, 2, 0f), lens, false,
            new Vector2(3f, -7f), new Vector2(-3f, -7f));

        Meduse meduse = EnemyPrefab<Meduse>("Meduse", "Obstacle", ObstacleLayer);
        Spawner("MeduseSpawner", EnemyData(meduse.gameObject, 10f, 1, 1f, 5f, 2, 0f), lens, false,
            new Vector2(-4f, -7f), new Vector2(4f, -7f));

        Torpeda torpeda = EnemyPrefab<Torpeda>("Torpeda", "Enemy", EnemyLayer);
        Spawner("TorpedaSpawner", EnemyData(torpeda.gameObject, 3f, 1, 3f, 1.5f, 3, 50f, false, false, true), lens, false,
            new Vector2(6f, 2f), new Vector2(6f, -2f));

        GameObject destroyer = Make("Destroyer", (Transform)null, 0f, 7f);
        destroyer.tag = "Destroyer";
        BoxCollider2D top = destroyer.AddComponent<BoxCollider2D>();
        top.size = new Vector2(30f, 1f);
        top.isTrigger = true;

        PauseMenu(canvas, manager);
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
