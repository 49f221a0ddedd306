// The host's part of the engine: runs frames of 1/60 s and turns typed commands into input, clicks and reports.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class Host
{
    public const float FrameTime = 1f / 60f;
    private readonly TextWriter output;
    private bool quit;

    public Host(TextWriter output)
    {
        this.output = output;
    }

    public bool Ended => quit || Application.quitRequested;

    /// <summary>Registers the scenes, loads the Menu and runs its first frame.</summary>
    public void Start(string scene = "Menu")
    {
        Scenes.Register();
        Engine.LoadScene(scene);
        Frame();
    }

    /// <summary>Saves what the engine saves when the program ends.</summary>
    public void Stop() => PlayerPrefs.Save();

    public void Frame()
    {
        if (!Ended) Engine.Frame(FrameTime);
    }

    public void Wait(float seconds)
    {
        int frames = (int)Math.Round(seconds / FrameTime);
        for (int i = 0; i < frames && !Ended; i++) Frame();
    }

    public void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = words.Length > 1 ? string.Join(" ", words.Skip(1)) : "";
        switch (words[0])
        {
            case "show": Show(); break;
            case "click": Click(rest); Frame(); break;
            case "type": Type(words.Length > 1 ? words[1] : "", words.Length > 2 ? string.Join(" ", words.Skip(2)) : ""); break;
            case "enter": Enter(rest); Frame(); break;
            case "wait": Wait(Number(words, 1, 0f)); break;
            case "mouse":
                Vector3 world = new Vector3(Number(words, 1, 0f), Number(words, 2, 0f), 0f);
                Input.mousePosition = Camera.main != null ? Camera.main.WorldToScreenPoint(world) : world;
                Frame();
                break;
            case "down": Input.SetMouseButton(true); Frame(); break;
            case "up": Input.SetMouseButton(false); Frame(); break;
            case "key": Key(words.Length > 1 ? words[1] : "", words.Length > 2 ? Number(words, 2, 0f) : 0f); break;
            case "state": State(rest); break;
            case "quit": quit = true; break;
            default: output.WriteLine($"unknown command: {words[0]}"); break;
        }
    }

    private static float Number(string[] words, int index, float fallback) =>
        words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : fallback;

    private static GameObject FindActive(string name) => GameObject.Find(name);

    private static GameObject FindAny(string name) => Engine.SceneObjects().FirstOrDefault(go => go.name == name);

    public void Show()
    {
        output.WriteLine($"scene: {Engine.ActiveScene}");
        foreach (GameObject go in Engine.SceneObjects())
        {
            if (!go.activeInHierarchy) continue;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is TMP_Text text)
                    output.WriteLine($"{go.name}: {text.text.Replace("\r\n", "\n").Replace("\n", " / ")}");
                else if (c is Slider slider)
                    output.WriteLine($"{go.name}: {slider.value.ToString("0.00", CultureInfo.InvariantCulture)}");
                else if (c is Toggle toggle)
                    output.WriteLine($"{go.name}: {(toggle.isOn ? "on" : "off")}");
            }
        }
    }

    private void Click(string name)
    {
        GameObject go = FindActive(name);
        if (go == null)
        {
            output.WriteLine($"no active object: {name}");
            return;
        }
        PointerEventData data = new PointerEventData();
        foreach (IPointerEnterHandler handler in go.GetComponents<IPointerEnterHandler>()) Guard(() => handler.OnPointerEnter(data));
        foreach (IPointerClickHandler handler in go.GetComponents<IPointerClickHandler>()) Guard(() => handler.OnPointerClick(data));
    }

    private static void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void Type(string name, string text)
    {
        TMP_InputField field = FindActive(name)?.GetComponent<TMP_InputField>();
        if (field == null) output.WriteLine($"no input field: {name}");
        else field.text = text;
    }

    private void Enter(string name)
    {
        TMP_InputField field = FindActive(name)?.GetComponent<TMP_InputField>();
        if (field == null) output.WriteLine($"no input field: {name}");
        else Guard(() => field.onSubmit.Invoke(field.text));
    }

    private void Key(string name, float seconds)
    {
        if (!Enum.TryParse(name, out KeyCode key))
        {
            output.WriteLine($"unknown key: {name}");
            return;
        }
        Input.SetKey(key, true);
        if (seconds > 0f) Wait(seconds);
        else Frame();
        Input.SetKey(key, false);
        Frame();
    }

    private void State(string name)
    {
        GameObject go = FindAny(name);
        if (go == null)
        {
            output.WriteLine($"no object: {name}");
            return;
        }
        Transform t = go.transform;
        string line = $"{name}: {(go.activeInHierarchy ? "active" : "inactive")} {Format(t.position)} rot {t.eulerAngles.z.ToString("0.0", CultureInfo.InvariantCulture)}";
        LensShape lens = go.GetComponent<LensShape>();
        if (lens != null) line += " points " + string.Join(" ", lens.GetControlPoints().Select(p => Format(p)));
        EnemyBase enemy = go.GetComponent<EnemyBase>();
        if (enemy != null)
            line += $" health {enemy.GetCurrentHealth().ToString("0.0", CultureInfo.InvariantCulture)}/{enemy.maxHealth.ToString("0.0", CultureInfo.InvariantCulture)}";
        output.WriteLine(line);
    }

    private static string Format(Vector2 v) =>
        $"({v.x.ToString("0.00", CultureInfo.InvariantCulture)}, {v.y.ToString("0.00", CultureInfo.InvariantCulture)})";
}
