// Stand-in for UnityEngine's camera, renderers, materials, Animator and audio: only the members the game's scripts call; nothing is drawn, animated or heard beyond keeping the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An orthographic camera over the fixed 1920x1080 screen; nothing is drawn.</summary>
    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The first enabled camera on an active in-scene object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.SceneComponents<Camera>())
                {
                    if (camera != null && camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>Screen pixels to world units: the screen's half height spans orthographicSize; z adds the camera's z.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float halfHeight = Screen.height * 0.5f;
            float halfWidth = Screen.width * 0.5f;
            return new Vector3(
                cam.x + (position.x - halfWidth) / halfHeight * orthographicSize,
                cam.y + (position.y - halfHeight) / halfHeight * orthographicSize,
                position.z + cam.z);
        }

        /// <summary>The inverse of <see cref="ScreenToWorldPoint"/> (used by the host to place the mouse).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float halfHeight = Screen.height * 0.5f;
            float halfWidth = Screen.width * 0.5f;
            return new Vector3(
                (position.x - cam.x) / orthographicSize * halfHeight + halfWidth,
                (position.y - cam.y) / orthographicSize * halfHeight + halfHeight,
                position.z - cam.z);
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>Every name is found; the same name gives the same shader.</summary>
        public static Shader Find(string name)
        {
            string key = name ?? "";
            lock (shaders)
            {
                if (!shaders.TryGetValue(key, out Shader shader))
                {
                    shader = new Shader();
                    shader.name = key;
                    shaders[key] = shader;
                }
                return shader;
            }
        }
    }

    public class Material : Object
    {
        internal Shader shader;

        public Color color { get; set; } = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy with the same shader, colour and name (a per-renderer instance).</summary>
        internal Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
        }
    }

    /// <summary>Keeps its material; nothing is drawn.</summary>
    public class Renderer : Component
    {
        private Material materialValue;
        private bool materialOwned;

        /// <summary>
        /// Reading gives this renderer's own material: the first read copies a shared one (or makes a default one),
        /// as the engine instantiates it. Setting stores the given material as this renderer's own.
        /// </summary>
        public Material material
        {
            get
            {
                if (!materialOwned || materialValue == null)
                {
                    materialValue = materialValue == null
                        ? new Material(Shader.Find("Standard"))
                        : new Material(materialValue);
                    materialOwned = true;
                }
                return materialValue;
            }
            set
            {
                materialValue = value;
                materialOwned = true;
            }
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            // A copy shares the original's material until it reads its own.
            materialOwned = false;
        }
    }

    /// <summary>The renderer a primitive gets.</summary>
    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>Keeps its positions, widths and colours; nothing is drawn.</summary>
    public class LineRenderer : Renderer
    {
        private Vector3[] positions = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCornerVertices { get; set; }

        /// <summary>Resizing keeps the first positions; new ones are zero.</summary>
        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                int count = Math.Max(0, value);
                if (count != positions.Length)
                {
                    Array.Resize(ref positions, count);
                }
            }
        }

        /// <summary>Sets the first positionCount positions (or fewer, if the array is shorter).</summary>
        public void SetPositions(Vector3[] newPositions)
        {
            if (newPositions == null)
            {
                return;
            }
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition: index {index} out of bounds (positionCount {positions.Length}).");
                return;
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError($"LineRenderer.GetPosition: index {index} out of bounds (positionCount {positions.Length}).");
                return new Vector3(0f, 0f, 0f);
            }
            return positions[index];
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            positions = (Vector3[])positions.Clone();
        }
    }

    /// <summary>There are no animations: the values set are kept, and every state lasts 0 seconds.</summary>
    public class Animator : Behaviour
    {
        internal Dictionary<string, float> floats = new Dictionary<string, float>();
        internal List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(0f);
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            floats = new Dictionary<string, float>(floats);
            triggers = new List<string>(triggers);
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly float stateLength;

        internal AnimatorStateInfo(float length)
        {
            stateLength = length;
        }

        public float length => stateLength;
    }

    /// <summary>A named placeholder sound; there is no audio data.</summary>
    public sealed class AudioClip : Object
    {
        internal static AudioClip Create(string name)
        {
            AudioClip clip = new AudioClip();
            clip.name = name ?? "";
            return clip;
        }
    }

    /// <summary>Nothing is heard: it remembers what it was asked to play.</summary>
    public class AudioSource : Behaviour
    {
        /// <summary>The clip of the last Play or PlayOneShot.</summary>
        internal AudioClip lastPlayed;
        /// <summary>How many Play and PlayOneShot calls played a clip.</summary>
        internal int playCount;

        public AudioClip clip { get; set; }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            lastPlayed = clip;
            playCount++;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null)
            {
                return;
            }
            lastPlayed = oneShot;
            playCount++;
        }
    }

    public enum PrimitiveType
    {
        Sphere,
    }

    /// <summary>The 3D collider a sphere primitive gets; only a type here.</summary>
    public class SphereCollider : Collider
    {
    }
}
