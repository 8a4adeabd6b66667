/*
 * Applies a fullscreen material effect in the Universal Render Pipeline render graph through two
 * raster passes. The first blits the camera's active color into an intermediate texture with
 * material pass 0. The second reads that texture as an input attachment and writes back into the
 * active color with material pass 1. Before recording, dithering, color level and quantization
 * values are copied from a shared settings object into the material, and the dither texture is
 * regenerated only when the dither type changes.
 */
using FullscreenPostEffect;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

public class FullscreenPostRenderPass : ScriptableRenderPass
{
    /// <summary>
    /// Property IDs are cached once so that setting uniforms each frame avoids string lookups.
    /// </summary>
    private static readonly int ditheringId = Shader.PropertyToID("_Dithering");
    private static readonly int downsamplingId = Shader.PropertyToID("_Downsampling");
    private static readonly int ditherTextureId = Shader.PropertyToID("_DitherTexture");
    private static readonly int colorLevelsId = Shader.PropertyToID("_Levels");
    private static readonly int quantizationMethodId = Shader.PropertyToID("_QuantizationMethod");

    const string k_IntermediateTextureName = "_IntermediateTexture";
    const string k_EffectPassName = "FullscreenPostEffectRenderPass";
    const string k_FinalPassName = "FullscreenPostFetchFrameBufferRenderPass";

    /// <summary>
    /// Holds the dither type the current dither texture was built for; comparing it with the
    /// settings detects a change.
    /// </summary>
    private FullscreenPostSettings.DitherType _ditherType;

    private Texture2D _ditherTexture;

    private readonly FullscreenPostSettings defaultSettings;
    private readonly Material material;

    /// <summary>
    /// A scale of (1,1) and an offset of (0,0) make the blit sample the whole source.
    /// </summary>
    private Vector4 m_ScaleBias = new Vector4(1, 1, 0, 0);

    public float DownsamplingFactor = 1;
    private RenderTextureDescriptor intermediateTextureDescriptor;

    public FullscreenPostRenderPass(Material material, FullscreenPostSettings defaultSettings)
    {
        this.material = material;
        this.defaultSettings = defaultSettings;

        // Screen size is only a starting value; each recorded frame overwrites width and height
        // with the camera target's size.
        intermediateTextureDescriptor = new RenderTextureDescriptor(
            Screen.width, Screen.height, RenderTextureFormat.Default, 0
        );
    }

    private void UpdateUniforms()
    {
        // Dither texture
        if (_ditherType != defaultSettings.ditherType)
        {
            CoreUtils.Destroy(_ditherTexture); //? Shouldn't be needed but this disables a Unity warning to auto cleanup it seems

            _ditherType = defaultSettings.ditherType;
            _ditherTexture = DitherPatterns.GenerateDitherTexture(_ditherType);
        }

        // The dither texture is still kept up to date when there is no material; only the uniform
        // writes are skipped.
        if (material == null)
            return;
        
        material.SetFloat(downsamplingId, 1);
        material.SetFloat(ditheringId, defaultSettings.dithering);
        material.SetFloat(colorLevelsId, defaultSettings.colorLevels);
        // The shader receives the quantization method as its integer enum value.
        material.SetInt(quantizationMethodId, (int)defaultSettings.quantizationMethod);
        material.SetTexture(ditherTextureId, _ditherTexture);
    }

    private static int GetDPIDownsamplingFactor(float targetDPI)
    {
        // 1. Get resolution
        var resolution = new Vector2(Screen.width, Screen.height);

        // 2. Calculate cm/px
        Vector2 cmPx = resolution / Screen.dpi;

        // Get DPCM from DPI
        var targetDPCM = 1 / targetDPI;

        // 3. Convert cm/px to cm/blk
        Vector2 cmBlk = cmPx / targetDPCM;

        // 4. Convert blk/cm to px/blk
        Vector2 pxBlk = resolution / cmBlk;

        // 5. Get pixel downsampling factor
        var downsamplingFactor = Mathf.Min(pxBlk.x, pxBlk.y);

        // 6.1 Floor downsampling factor
        var downsamplingFactorFloor = Mathf.FloorToInt(downsamplingFactor);

        // 6.2 Resize blok
        Vector2 resizedBlk = resolution / downsamplingFactorFloor;

        // 6.3 Clamp block size
        // NOTE: The usual clamp function breaks with this blk size
        var clampedBlk = new Vector2(Mathf.Clamp(resizedBlk.x, 16, 1920), Mathf.Clamp(resizedBlk.y, 9, 1080));

        // 6.4 Calculate final downsampling factor
        return Mathf.FloorToInt(Mathf.Min(resolution.x / clampedBlk.x, resolution.y / clampedBlk.y));
    }


    public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
    {
        UniversalResourceData resourceData = frameData.Get<UniversalResourceData>();
        UniversalCameraData cameraData = frameData.Get<UniversalCameraData>();

        // The effect needs a color texture it can read, which the back buffer cannot provide, so
        // nothing is recorded in that case.
        if (resourceData.isActiveTargetBackBuffer)
            return;

        intermediateTextureDescriptor.width = cameraData.cameraTargetDescriptor.width;
        intermediateTextureDescriptor.height = cameraData.cameraTargetDescriptor.height;
        // Only color is blitted, so the intermediate texture needs no depth buffer.
        intermediateTextureDescriptor.depthBufferBits = 0;

        TextureHandle source = resourceData.activeColorTexture;
        // The last argument is false, so the intermediate texture is not cleared before pass 0
        // overwrites it.
        TextureHandle destination = UniversalRenderer.CreateRenderGraphTexture(
            renderGraph, intermediateTextureDescriptor, k_IntermediateTextureName, false
        );

        // Uniforms are updated before the validity check, so settings changes reach the material
        // even in frames where no pass is recorded.
        UpdateUniforms();

        // Based on Unity tutorial: https://learn.unity.com/tutorial/creating-post-processing-effects-in-urp-with-the-render-graph-system#5e981288edbc2a5c31aa05b3
        if (!source.IsValid() || !destination.IsValid()) return;

        // The RenderGraph API sets the viewport to the size of the render target by default.
        // If you only render into a partial size of a render target, you must use SetRenderAttachment and pass in an AccessFlags parameter
        using (var builder = renderGraph.AddRasterRenderPass<PassData>(k_EffectPassName, out var effectPassData))
        {
            // setup data
            effectPassData.src = source;
            effectPassData.material = material;

            // Declaring the read and write lets the render graph order this pass after whatever
            // produced the active color.
            builder.UseTexture(effectPassData.src, AccessFlags.Read);
            builder.SetRenderAttachment(destination, 0, AccessFlags.Write);

            // Culling stays off so the graph keeps both passes even when it cannot trace a later
            // consumer of their output.
            builder.AllowPassCulling(false);

            builder.SetRenderFunc((PassData data, RasterGraphContext context) =>
            {
                if (data.material == null)
                    return;

                // The render function runs later, during graph execution, so it reads only what
                // was stored in PassData.
                Blitter.BlitTexture(context.cmd, data.src, m_ScaleBias, data.material, 0);
            });
        }

        using (var builder = renderGraph.AddRasterRenderPass<PassData>(k_FinalPassName, out var finalPassData))
        {
            // setup data
            finalPassData.src = TextureHandle.nullHandle;
            finalPassData.material = material;

            // An input attachment lets the shader fetch the pixel at the same location, which
            // allows the result to be written back into the texture pass 0 read from.
            builder.SetInputAttachment(destination, 0, AccessFlags.Read);
            builder.SetRenderAttachment(source, 0, AccessFlags.Write);

            builder.AllowPassCulling(false);

            builder.SetRenderFunc((PassData data, RasterGraphContext context) =>
            {
                if (data.material == null)
                    return;

                // This overload draws a fullscreen triangle with material pass 1 and no source
                // texture.
                Blitter.BlitTexture(context.cmd, m_ScaleBias, data.material, 1);
            });
        }
    }

    /// <summary>
    /// Carries the values each render function needs from recording time to execution time.
    /// </summary>
    private class PassData
    {
        internal TextureHandle src;
        internal Material material;
    }
}
