// Stand-in for Unity's rendering types (Material, Shader, renderers, Camera, Canvas, ParticleSystem, Gizmos, ...): they keep values only.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private List<int> _colorIds = new List<int>();
        [SerializeField] private List<Color> _colors = new List<Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        private Material()
        {
        }

        public Shader shader { get; set; }

        public void SetColor(int nameID, Color value)
        {
            int i = _colorIds.IndexOf(nameID);
            if (i < 0)
            {
                _colorIds.Add(nameID);
                _colors.Add(value);
            }
            else
            {
                _colors[i] = value;
            }
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] _sharedMaterials = new Material[0];

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set => _sharedMaterials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
        /// <summary>
        /// Unity's bytes gives the asset's raw file contents. This stub re-encodes text as UTF-8,
        /// so binary data does not survive.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
        public override string ToString() => text;
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (var camera in FindObjectsByType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    // Unity returns null when no enabled camera is tagged MainCamera. This stub
                    // falls back to the first enabled camera found.
                    any ??= camera.enabled ? camera : null;
                }
                return any;
            }
        }
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private bool _playOnAwake = true;
        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _started;

        public bool isPlaying => _playing || (!_started && _playOnAwake && gameObject.activeInHierarchy);
        public bool isStopped => !isPlaying;
        public MainModule main => new MainModule(this);

        public void Play()
        {
            _started = true;
            _playing = true;
        }

        public void Stop()
        {
            _started = true;
            _playing = false;
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value.color;
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// These Gizmos methods draw nothing in this stub, unlike Unity, which draws in the Scene
        /// view. Only the color is kept.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            var c = Sample(colorKeys, k => k.time, k => k.color, time, Color.white, Color.Lerp);
            c.a = Sample(alphaKeys, k => k.time, k => k.alpha, time, 1f, Mathf.Lerp);
            return c;
        }

        internal static TV Sample<TK, TV>(TK[] keys, Func<TK, float> time, Func<TK, TV> value, float t, TV fallback, Func<TV, TV, float, TV> lerp)
        {
            if (keys == null || keys.Length == 0)
            {
                return fallback;
            }
            if (t <= time(keys[0]))
            {
                return value(keys[0]);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= time(keys[i]))
                {
                    float span = time(keys[i]) - time(keys[i - 1]);
                    return lerp(value(keys[i - 1]), value(keys[i]), span > 0f ? (t - time(keys[i - 1])) / span : 1f);
                }
            }
            return value(keys[keys.Length - 1]);
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>
        /// Unity evaluates curves with the keys' tangents. This stub interpolates linearly between
        /// neighbouring keys, so only straight segments such as Linear and Constant match Unity.
        /// </summary>
        public float Evaluate(float time) => Gradient.Sample(keys, k => k.time, k => k.value, time, 0f, Mathf.LerpUnclamped);
    }

    public sealed class Screen
    {
        /// <summary>
        /// These are fixed values in this stub, unlike Unity, which reports the current window or
        /// display size.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }
}

namespace UnityEngine.Pool
{
    public static class ListPool<T>
    {
        /// <summary>
        /// Nothing is pooled in this stub: Get always allocates a new list and Release ignores its
        /// argument.
        /// </summary>
        public static List<T> Get() => new List<T>();

        public static void Release(List<T> toRelease)
        {
        }
    }
}
