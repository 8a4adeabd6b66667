/*
 * Adds a full-screen effect pass to the renderer. The pass is built once in Create from the
 * material and the dither and colour settings, and it is queued for every camera render to run
 * before post-processing.
 */
using FullscreenPostEffect;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class FullscreenPostRendererFeature : ScriptableRendererFeature
{
    [SerializeField] private Material material;
    [SerializeField] private FullscreenPostSettings settings = new();

    private FullscreenPostRenderPass renderPass;

    public override void Create()
    {
        renderPass = new FullscreenPostRenderPass(material, settings)
        {
            renderPassEvent = RenderPassEvent.BeforeRenderingPostProcessing,
        };
    }

    public override void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData)
    {
        renderer.EnqueuePass(renderPass);
    }
}
