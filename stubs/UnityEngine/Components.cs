// Stand-in for Unity (no rendering, physics or audio output): renderers, materials, meshes, cameras, audio,
// curves and gradients. Nothing is drawn or played: draw calls are no-ops and audio cues are printed.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader carrying the name, even for a name no shader has, whereas
        /// Unity returns null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? "Material"; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    }

    public class Texture : Object { public int width, height; }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public class RenderTexture : Texture
    {
        public bool created;
        /// <summary>
        /// Depth and format are ignored here; only width and height are kept.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public bool Create() => created = true;
        public void Release() => created = false;
    }
    public class Sprite : Object { }
    public class Font : Object { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        /// <summary>
        /// Plain fields here. Unity's mesh properties hand out copies and reject triangle indices
        /// beyond the vertex count; this stub does neither.
        /// </summary>
        public int[] triangles = new int[0];
        public int vertexCount => vertices.Length;
    }

    public sealed class MaterialPropertyBlock
    {
        internal Vector4[] colors;
        /// <summary>
        /// Only the "_Color" name is stored; any other property name is dropped, unlike Unity,
        /// which stores every named array.
        /// </summary>
        public void SetVectorArray(string name, Vector4[] values) { if (name == "_Color") colors = (Vector4[])values.Clone(); }
    }

    /// <summary>Draw calls are not rendered; the instances drawn this frame are kept for the host to inspect.</summary>
    public static class Graphics
    {
        public static readonly System.Collections.Generic.List<(Matrix4x4 matrix, Color color)> InstancesThisFrame =
            new System.Collections.Generic.List<(Matrix4x4, Color)>();

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count,
            MaterialPropertyBlock properties)
        {
            for (int i = 0; i < count; i++)
                InstancesThisFrame.Add((matrices[i], properties?.colors != null && i < properties.colors.Length ? properties.colors[i] : material.color));
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class Renderer : Component
    {
        [SerializeField] Material _material;
        [NonSerialized] bool _instanced;
        public bool enabled = true;

        /// <summary>The renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!_instanced) { _material = _material != null ? new Material(_material) : new Material(Shader.Find("Standard")); _instanced = true; }
                return _material;
            }
            set { _material = value; _instanced = true; }
        }
        public Material sharedMaterial { get => _material; set { _material = value; _instanced = false; } }
    }

    public class MeshRenderer : Renderer { }
    public class Collider : Component { public bool enabled = true; }
    public class BoxCollider : Collider { }

    public class Animator : Behaviour
    {
        public string currentState;
        /// <summary>
        /// Only the state name is recorded; layer and normalizedTime are ignored, and no animation
        /// runs.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => currentState = stateName;
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Only the name is kept; the sample count, channels, frequency and stream flag are
        /// ignored, so the clip holds no audio data.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        /// <summary>Prints the cue instead of playing it.</summary>
        public void PlayOneShot(AudioClip clip) { if (clip != null) UnityHost.Record("[audio] " + clip.name, false); }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        public static Camera main => UnityHost.SceneObjects.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public float aspect => (float)Screen.width / Screen.height;
        float HalfHeightAt(float depth) => orthographic ? orthographicSize : depth * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeightAt(local.z);
            if (h == 0) return new Vector3(0, 0, local.z);
            return new Vector3((local.x / (h * aspect) * 0.5f + 0.5f) * Screen.width,
                               (local.y / h * 0.5f + 0.5f) * Screen.height, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeightAt(v.z);
            var local = new Vector3((v.x * 2f - 1f) * h * aspect, (v.y * 2f - 1f) * h, v.z);
            return transform.position + transform.rotation * local;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public Camera worldCamera;
    }

    public sealed class CanvasGroup : Behaviour { public float alpha = 1f; }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Keys evaluated as cubic Hermite segments, clamped outside the key range.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length => keys.Length;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));

        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            if (t >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (t > keys[i + 1].time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys blended linearly; a new gradient is white.</summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        public Color Evaluate(float t)
        {
            Color c = Blend(colorKeys, k => k.time, k => k.color, t, Color.Lerp);
            c.a = Blend(alphaKeys, k => k.time, k => k.alpha, t, (x, y, s) => x + (y - x) * s);
            return c;
        }

        static TV Blend<TK, TV>(TK[] keys, Func<TK, float> time, Func<TK, TV> val, float t, Func<TV, TV, float, TV> lerp)
        {
            if (t <= time(keys[0])) return val(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (t <= time(keys[i]))
                    return lerp(val(keys[i - 1]), val(keys[i]), (t - time(keys[i - 1])) / Math.Max(1e-6f, time(keys[i]) - time(keys[i - 1])));
            return val(keys[keys.Length - 1]);
        }
    }
}
