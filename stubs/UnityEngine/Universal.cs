// Stand-in for the Universal Render Pipeline and its render graph (UnityEngine.Rendering, .RenderGraphModule,
// .Universal): each frame the renderer runs its features for the active camera, records the queued passes and runs
// their render functions, whose blits are kept; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering
{
    public static class CoreUtils
    {
        public static void Destroy(Object obj) => Object.Destroy(obj);
    }

    public class RasterCommandBuffer
    {
        public readonly List<(TextureHandle source, Material material, int pass)> blits = new();
    }

    public static class Blitter
    {
        public static void BlitTexture(RasterCommandBuffer cmd, TextureHandle source, Vector4 scaleBias, Material material, int pass)
            => cmd.blits.Add((source, material, pass));

        public static void BlitTexture(RasterCommandBuffer cmd, Vector4 scaleBias, Material material, int pass)
            => cmd.blits.Add((TextureHandle.nullHandle, material, pass));
    }

    public class ContextContainer
    {
        private readonly Dictionary<Type, object> items = new();

        public T Get<T>() where T : class, new() => (T)(items.TryGetValue(typeof(T), out object item) ? item : items[typeof(T)] = new T());
    }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    public enum AccessFlags { None, Read, Write }

    public struct TextureHandle
    {
        internal int id;

        public static TextureHandle nullHandle => default;
        public bool IsValid() => id != 0;
    }

    public struct RasterGraphContext
    {
        public RasterCommandBuffer cmd;
    }

    public class RenderGraph
    {
        public readonly List<RasterRenderGraphBuilder> passes = new();
        private int textureCount;

        internal TextureHandle CreateTexture() => new() { id = ++textureCount };

        public RasterRenderGraphBuilder AddRasterRenderPass<T>(string passName, out T passData) where T : class, new()
        {
            passData = new T();
            var pass = new RasterRenderGraphBuilder(passName, passData);
            passes.Add(pass);
            return pass;
        }

        internal void Execute()
        {
            // Every pass runs in recorded order. allowPassCulling is kept, but no pass is ever
            // culled, whereas Unity's render graph may drop a pass whose output nothing uses
            // unless culling is disallowed.
            foreach (RasterRenderGraphBuilder pass in passes) pass.render?.Invoke(new RasterGraphContext { cmd = pass.cmd });
        }
    }

    public class RasterRenderGraphBuilder : IDisposable
    {
        public readonly string name;
        public readonly RasterCommandBuffer cmd = new();
        public readonly List<(TextureHandle texture, AccessFlags flags)> textures = new(), attachments = new(), inputAttachments = new();
        public bool allowPassCulling = true;
        private readonly object data;
        internal Action<RasterGraphContext> render;

        internal RasterRenderGraphBuilder(string name, object data)
        {
            this.name = name;
            this.data = data;
        }

        public void UseTexture(TextureHandle input, AccessFlags flags) => textures.Add((input, flags));
        public void SetRenderAttachment(TextureHandle texture, int index, AccessFlags flags) => attachments.Add((texture, flags));
        public void SetInputAttachment(TextureHandle texture, int index, AccessFlags flags) => inputAttachments.Add((texture, flags));
        public void AllowPassCulling(bool value) => allowPassCulling = value;
        public void SetRenderFunc<T>(Action<T, RasterGraphContext> renderFunc) where T : class => render = context => renderFunc((T)data, context);
        public void Dispose() { }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent { BeforeRenderingPostProcessing = 550 }

    public struct RenderingData { }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent;

        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
    }

    public abstract class ScriptableRendererFeature : Object
    {
        internal bool created;

        public abstract void Create();
        public abstract void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData);
    }

    public class UniversalResourceData
    {
        public bool isActiveTargetBackBuffer;
        public TextureHandle activeColorTexture;
    }

    public class UniversalCameraData
    {
        public RenderTextureDescriptor cameraTargetDescriptor;
    }

    public class ScriptableRenderer
    {
        public readonly List<ScriptableRendererFeature> rendererFeatures = new();
        private readonly List<ScriptableRenderPass> queue = new();

        public RenderGraph renderGraph { get; private set; }

        public void EnqueuePass(ScriptableRenderPass pass) => queue.Add(pass);

        // A camera without a target texture draws straight to the back buffer.
        internal void Render()
        {
            // Only the first enabled camera is rendered, whereas Unity renders every active camera
            // each frame.
            Camera camera = Host.Live().OfType<Camera>().FirstOrDefault(c => c.enabled);
            if (camera == null) return;
            var renderingData = new RenderingData();
            foreach (ScriptableRendererFeature feature in rendererFeatures)
            {
                if (!feature.created) feature.Create();
                feature.created = true;
                feature.AddRenderPasses(this, ref renderingData);
            }

            renderGraph = new RenderGraph();
            var frameData = new ContextContainer();
            UniversalResourceData resourceData = frameData.Get<UniversalResourceData>();
            resourceData.isActiveTargetBackBuffer = camera.targetTexture == null;
            resourceData.activeColorTexture = renderGraph.CreateTexture();
            RenderTexture target = camera.targetTexture;
            frameData.Get<UniversalCameraData>().cameraTargetDescriptor = new RenderTextureDescriptor(
                target?.width ?? Screen.width, target?.height ?? Screen.height, target?.format ?? RenderTextureFormat.Default, 24);
            foreach (ScriptableRenderPass pass in queue) pass.RecordRenderGraph(renderGraph, frameData);
            queue.Clear();
            renderGraph.Execute();
        }
    }

    public class UniversalRenderer : ScriptableRenderer
    {
        /// <summary>
        /// The descriptor, name and clear flag are ignored, and only a fresh handle id comes back.
        /// Unity instead creates a texture of that size and format.
        /// </summary>
        public static TextureHandle CreateRenderGraphTexture(RenderGraph renderGraph, RenderTextureDescriptor desc, string name, bool clear)
            => renderGraph.CreateTexture();
    }
}
