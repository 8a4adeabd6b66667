// Stand-in for the Unity engine's rendering, display, time and diagnostics types (UnityEngine): lights, renderers,
// cameras, materials and textures keep what is set on them; nothing is drawn. Screen is the host's display.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Light : Behaviour { }

    public class Animator : Behaviour { }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[1];
        public uint renderingLayerMask = 1;

        /// <summary>
        /// The stored material itself is returned, whereas Unity's getter gives the renderer its
        /// own copy of the shared material on first use.
        /// </summary>
        public Material material { get => materials[0]; set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] positions = new Vector3[0];

        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPositions(Vector3[] values) => Array.Copy(values, positions, Math.Min(values.Length, positions.Length));
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            // The Screen size is used even when a target texture is set, whereas Unity maps to the
            // camera's pixel rectangle, which follows its target texture.
            float scale = Screen.height / 2f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f) / local.z;
            return new Vector3(Screen.width / 2f + local.x * scale, Screen.height / 2f + local.y * scale, local.z);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new();

        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetInt(int nameID, int value) => values[nameID] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;

        /// <summary>
        /// Reading a property that was never set throws KeyNotFoundException here, where Unity
        /// returns a default value instead of throwing.
        /// </summary>
        public float GetFloat(int nameID) => (float)values[nameID];
        public Texture GetTexture(int nameID) => (Texture)values[nameID];
        public Vector4 GetVector(string name) => (Vector4)values[Shader.PropertyToID(name)];
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> ids = new();

        public static int PropertyToID(string name) => ids.TryGetValue(name, out int id) ? id : ids[name] = ids.Count + 1;
    }

    public class ShaderVariantCollection : Object { }

    public enum FilterMode { Point, Bilinear }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum RenderTextureFormat { Default, DefaultHDR }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Clamp;
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// This does nothing here, while Unity uploads the set pixels to the GPU. GetPixel reads
        /// the array directly either way.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public readonly RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, depthBufferBits;
        public RenderTextureFormat colorFormat;

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
        }
    }

    public static class RenderingLayerMask
    {
        public static uint GetMask(params string[] layerNames)
            => (uint)layerNames.Sum(name => 1 << Enumerable.Range(0, 32).First(i => (i == 0 ? "Default" : "Light Layer " + i) == name));
    }

    public struct RefreshRate
    {
        public double value;
    }

    public struct Resolution
    {
        public RefreshRate refreshRateRatio;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static float dpi = 96f;
        public static Resolution currentResolution = new() { refreshRateRatio = new RefreshRate { value = 60.0 } };
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Every frame counts as one fixed step of 0.02 s here, while Unity measures deltaTime from
        /// real frame time and lets fixedDeltaTime be changed.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float deltaTime => fixedDeltaTime;
        public static float unscaledDeltaTime => fixedDeltaTime;
        public static float time => frameCount * fixedDeltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}

// Namespaces that scripts only import: one exists in another assembly only through a type, hence the markers.
namespace UnityEngine.Serialization { internal static class Marker { } }

namespace UnityEngine.SceneManagement { internal static class Marker { } }

namespace UnityEngine.Experimental.Rendering { internal static class Marker { } }
