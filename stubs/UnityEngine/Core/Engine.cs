// Stand-in for the engine's player loop: scenes, messages, Instantiate, Destroy, coroutines, Invoke and the
// game-thread queue for awaited calls. The host (example/) and the tests drive it; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Engine
    {
        private sealed class Pending
        {
            public MonoBehaviour owner;
            public MethodInfo method;
            public float due;
            public float repeat;
        }

        private sealed class FrameContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Engine.Post(() => d(state));
            /// <summary>
            /// Send runs the callback at once on whichever thread calls it; Unity's context does
            /// that only on the main thread, and from any other thread it queues the callback and
            /// waits for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<GameObject> built = new List<GameObject>();
        private static readonly List<(Object target, float due)> destroyQueue = new List<(Object, float)>();
        private static readonly List<Pending> invokes = new List<Pending>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly FrameContext context = new FrameContext();
        private static bool building;
        private static string pendingScene;

        internal static string ActiveScene { get; private set; } = "";

        internal static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lens-game");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Registers the code that builds a scene, as a scene file would.</summary>
        internal static void RegisterScene(string name, Action build) => builders[name] = build;

        internal static void LoadScene(string name)
        {
            UseContext();
            pendingScene = name;
        }

        /// <summary>A root object outside every scene: it and its children get no messages until copied.</summary>
        internal static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.prefab = true;
            objects.Remove(go);
            return go;
        }

        /// <summary>Forgets every object, queue, time and saved-data cache, for a clean start (tests).</summary>
        internal static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            built.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            while (posted.TryDequeue(out _)) { }
            builders.Clear();
            pendingScene = null;
            ActiveScene = "";
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            Application.Reset();
            UseContext();
        }

        internal static void UseContext()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        internal static void Post(Action action) => posted.Enqueue(action);

        internal static IEnumerable<GameObject> SceneObjects()
        {
            List<GameObject> live = new List<GameObject>();
            foreach (GameObject go in objects)
                if (go.InScene) live.Add(go);
            return live;
        }

        internal static IEnumerable<T> SceneComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects)
            {
                if (!go.InScene || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (!c.destroyed && c is T t) found.Add(t);
            }
            return found;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (building) built.Add(go);
        }

        private static bool Live(GameObject go) => go.InScene && !building;

        internal static void Added(Component c)
        {
            if (Live(c.gameObject) && c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || !Live(go)) return;
            foreach (GameObject each in Tree(go))
            {
                if (now && each.activeInHierarchy) WakeAll(each);
                else if (!now) SleepAll(each);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!Live(b.gameObject) || !b.gameObject.activeInHierarchy || !b.awoken) return;
            if (b.enabled && !b.enableSent)
            {
                b.enableSent = true;
                Send(b, "OnEnable");
            }
            else if (!b.enabled && b.enableSent)
            {
                b.enableSent = false;
                Send(b, "OnDisable");
            }
        }

        private static List<GameObject> Tree(GameObject go)
        {
            List<GameObject> list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform.children) list.Add(child.gameObject);
            return list;
        }

        private static void WakeAll(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy || go.destroyed) return;
                Wake(c);
            }
        }

        private static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.enableSent && c.gameObject.activeInHierarchy && !c.destroyed)
            {
                b.enableSent = true;
                Send(c, "OnEnable");
            }
        }

        private static void SleepAll(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour m) m.StopAllCoroutines();
                if (c is Behaviour b && b.enableSent)
                {
                    b.enableSent = false;
                    Send(c, "OnDisable");
                }
            }
        }

        // ---- messages ----

        private static MethodInfo Find(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == args)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[(type, name, args)] = found;
            return found;
        }

        private static void Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo m = Find(c.GetType(), message, args.Length);
            // A message written as a coroutine (IEnumerator Start) runs as one.
            if (m != null && Call(c, m, args) is IEnumerator routine) ((MonoBehaviour)c).StartCoroutine(routine);
        }

        private static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void SendMessage(GameObject go, string method, object arg)
        {
            // Disabled behaviours are skipped, and a message that nothing receives passes
            // silently; Unity's SendMessage also reaches disabled scripts, and by default it logs
            // an error when no receiver is found.
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.enabled && !b.destroyed) Send(b, method, arg);
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat)
        {
            MethodInfo m = Find(owner.GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{methodName} couldn't be called.");
                return;
            }
            invokes.Add(new Pending { owner = owner, method = m, due = Time.time + time, repeat = repeat });
        }

        // ---- Instantiate and Destroy ----

        internal static GameObject Clone(GameObject source, Transform parent, Vector3? position, Quaternion? rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> sources = Tree(source);
            foreach (GameObject original in sources)
            {
                GameObject copy = new GameObject(original == source ? original.name + "(Clone)" : original.name) { tag = original.tag, layer = original.layer };
                copy.SetActiveQuiet(original.activeSelf);
                map[original] = copy;
                map[original.transform] = copy.transform;
                foreach (Component c in original.components)
                {
                    if (c is Transform || c.destroyed) continue;
                    Component clone = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(clone);
                    map[c] = clone;
                }
            }
            foreach (GameObject original in sources)
            {
                GameObject copy = (GameObject)map[original];
                Transform t = original.transform;
                if (original != source) copy.transform.SetParentQuiet((Transform)map[t.parent]);
                copy.transform.localPosition = t.localPosition;
                copy.transform.localRotation = t.localRotation;
                copy.transform.localScale = t.localScale;
                foreach (Component c in original.components)
                    if (map.TryGetValue(c, out Object clone) && !(c is Transform)) CopyFields(c, (Component)clone, map);
            }
            GameObject root = (GameObject)map[source];
            root.transform.SetParentQuiet(parent);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (GameObject original in sources)
                foreach (Component c in ((GameObject)map[original]).components) c.OnCloned();
            if (!building && root.InScene && root.activeInHierarchy)
                foreach (GameObject each in Tree(root))
                    if (each.activeInHierarchy) WakeAll(each);
            return root;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).SetEnabledQuiet(fb.enabled);
            bool engineType;
            for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly && !engineType) continue;
                    bool serialized = f.IsPublic && f.GetCustomAttribute<NonSerializedAttribute>() == null || f.GetCustomAttribute<SerializeField>() != null;
                    if (!engineType && !serialized) continue;
                    // Values are shared by reference, except Object references and arrays or
                    // generic lists of Objects, which are remapped to the copies; a serialized
                    // list of plain values or a [Serializable] class therefore stays shared with
                    // the source, whereas Unity's Instantiate gives the copy its own. Field types
                    // Unity does not serialize, such as dictionaries, are copied here too.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array result = (Array)array.Clone();
                for (int i = 0; i < result.Length; i++) result.SetValue(Remap(result.GetValue(i), map), i);
                return result;
            }
            if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                IList result = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) result.Add(Remap(item, map));
                return result;
            }
            return value;
        }

        internal static void Destroy(Object target, float delay)
        {
            if (Object.IsNull(target)) return;
            destroyQueue.Add((target, Time.time + delay));
        }

        /// <summary>Destroys objects together: every one gets its messages before any is gone, as a scene unload does.</summary>
        private static void DestroyNow(params GameObject[] roots)
        {
            List<GameObject> tree = new List<GameObject>();
            foreach (GameObject go in roots)
                if (!Object.IsNull(go)) tree.AddRange(Tree(go));
            foreach (GameObject each in tree)
                if (each.InScene && each.activeInHierarchy) SleepAll(each);
            foreach (GameObject each in tree)
            {
                foreach (Component c in each.components.ToArray())
                    if (each.InScene && c.awoken && !c.destroyed) Send(c, "OnDestroy");
            }
            foreach (GameObject go in roots) go.transform.SetParentQuiet(null);
            foreach (GameObject each in tree)
            {
                each.destroyed = true;
                foreach (Component c in each.components) c.destroyed = true;
                objects.Remove(each);
            }
            invokes.RemoveAll(p => p.owner.gameObject.destroyed);
        }

        private static void DestroyNow(Object target)
        {
            if (Object.IsNull(target)) return;
            if (target is GameObject go)
            {
                DestroyNow(new[] { go });
            }
            else if (target is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour m) m.StopAllCoroutines();
                bool live = c.gameObject.InScene;
                if (live && c is Behaviour b && b.enableSent)
                {
                    b.enableSent = false;
                    Send(c, "OnDisable");
                }
                if (live && c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                invokes.RemoveAll(p => p.owner == (object)c);
            }
            else
            {
                target.destroyed = true;
            }
        }

        // ---- the frame ----

        private static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            // The old scene's objects are destroyed before the name is checked, so an unknown
            // scene name still empties the current scene; Unity leaves the current scene in place
            // when a load fails.
            DestroyNow(SceneObjects().Where(go => go.transform.parent == null && !go.persistent).ToArray());
            if (!builders.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            ActiveScene = name;
            built.Clear();
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in built.ToArray())
                if (go.InScene && go.activeInHierarchy) WakeAll(go);
            built.Clear();
        }

        /// <summary>Runs one frame of deltaTime real seconds.</summary>
        internal static void Frame(float deltaTime)
        {
            UseContext();
            int count = posted.Count;
            for (int i = 0; i < count && posted.TryDequeue(out Action action); i++)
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
            if (pendingScene != null) LoadPendingScene();
            Time.Advance(deltaTime);

            foreach (MonoBehaviour b in SceneComponents<MonoBehaviour>())
            {
                if (b.started || !b.awoken || !b.isActiveAndEnabled) continue;
                b.started = true;
                Send(b, "Start");
            }
            foreach (Component c in SceneComponents<Component>())
                if (!c.destroyed && c.gameObject.activeInHierarchy) c.EngineUpdate(Time.deltaTime);
            // 2D physics advances once per rendered frame by the frame's deltaTime; by default,
            // Unity simulates 2D physics in fixed-timestep steps instead.
            Physics2D.Simulate(Time.deltaTime);
            foreach (MonoBehaviour b in SceneComponents<MonoBehaviour>())
                if (b.started && b.isActiveAndEnabled) Send(b, "Update");

            foreach (Pending p in invokes.ToArray())
            {
                if (Time.time < p.due || p.owner.destroyed || !invokes.Contains(p)) continue;
                if (p.repeat > 0f) p.due += p.repeat;
                else invokes.Remove(p);
                Call(p.owner, p.method, Array.Empty<object>());
            }
            foreach (MonoBehaviour b in SceneComponents<MonoBehaviour>())
            {
                foreach (Coroutine c in b.coroutines.ToArray())
                {
                    if (!c.Ready) continue;
                    c.Step();
                    if (c.done) b.coroutines.Remove(c);
                }
            }
            foreach (MonoBehaviour b in SceneComponents<MonoBehaviour>())
                if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");

            foreach (var entry in destroyQueue.ToArray())
            {
                if (Time.time < entry.due) continue;
                destroyQueue.Remove(entry);
                DestroyNow(entry.target);
            }
            Input.EndFrame();
        }
    }
}
