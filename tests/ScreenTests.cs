/*
 * Exercises the screen-side behaviour through the Game and Host helpers: debug panel text, the
 * property wrapper behind it, the downsampled camera render texture, the two-pass fullscreen post
 * effect with its dither textures, a flickering light and the root-motion reset behaviour. Most
 * tests start a game or match and then advance frames, so assertions read state after the scene
 * has run. The render-texture test overrides Screen values and puts them back before asserting, so
 * later code sees the usual 1920 by 1080 at 96 dpi.
 */
using System.Linq;
using FullscreenPostEffect;
using GalriDex;
using UnityEngine;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;
using Xunit;

public class ScreenTests
{
    [Fact]
    public void TheDebugPanelSortsAndPadsAndClampsTheLatency()
    {
        Game.Start();
        Host.Run(1.1f);
        string panel = Game.Text("Debug (TMP)");
        // Sections must be ordered by name, so Network comes before System.
        Assert.True(panel.IndexOf("[Network]") < panel.IndexOf("[System]"));
        // Keys are padded to the longest key, RoundTripTime at 13 characters, so Latency gets
        // seven spaces. Removing carriage returns makes the check independent of line endings.
        Assert.Contains("  Latency       : 0 ms\n  RoundTripTime : 0 ms", panel.Replace("\r", ""));
        Assert.Matches(@"FPS +: 50\s", panel);
        Assert.Matches(@"ScreenRefreshRate +: 60\.000", panel);
    }

    [Fact]
    public void ADebugPropertyReportsEveryAssignmentButNotItsConstruction()
    {
        int calls = 0;
        // The callback must not fire for the initial value given to the constructor.
        var property = new DebugUIProperty<int>(5, value => calls++);
        Assert.Equal(0, calls);
        // Assigning the same value twice still counts twice, so there is no equality check before
        // notifying.
        property.Value = 5;
        property.Value = 5;
        Assert.Equal(2, calls);
    }

    [Fact]
    public void TheRenderTextureIsTheScreenDownsampledForTheTargetDpiWithinItsClamp()
    {
        Camera camera = Game.Match().playerCamera;
        RenderTexture texture = camera.targetTexture;
        // At the default 96 dpi the texture is 480 by 270, uses point filtering and is HDR, and
        // the debug panel reports the same size.
        Assert.Equal((480, 270, RenderTextureFormat.DefaultHDR, FilterMode.Point), (texture.width, texture.height, texture.format, texture.filterMode));
        Assert.Matches(@"ResRender +: \(480, 270\)", Game.Text("Debug (TMP)"));

        // A very high dpi asks for a tiny texture; the expected 16 by 9 is the lower bound the
        // size stops at.
        Screen.dpi = 96f * 200f;
        camera.GetComponent<DynamicRenderTexture>().Initialize();
        Screen.dpi = 96f;
        Assert.Equal((16, 9), (camera.targetTexture.width, camera.targetTexture.height));

        (Screen.width, Screen.height, Screen.dpi) = (1280, 720, 20f);
        camera.GetComponent<DynamicRenderTexture>().Initialize();
        (Screen.width, Screen.height, Screen.dpi) = (1920, 1080, 96f);
        Assert.Equal((1280, 720), (camera.targetTexture.width, camera.targetTexture.height));
    }

    [Fact]
    public void ThePostEffectRecordsTwoPassesAndSetsItsUniforms()
    {
        Game.Match();
        ScriptableRendererFeature feature = Host.Renderer.rendererFeatures.Single();
        Material material = Game.Field<Material>(feature, "material");
        RasterRenderGraphBuilder[] passes = Host.Renderer.renderGraph.passes.ToArray();
        Assert.Equal(2, passes.Length);
        // The first pass reads the camera colour as a texture and writes an intermediate
        // attachment with material pass 0.
        TextureHandle color = passes[0].textures.Single().texture, intermediate = passes[0].attachments.Single().texture;
        Assert.Equal((color, material, 0), passes[0].cmd.blits.Single());
        Assert.Equal((intermediate, AccessFlags.Read), passes[1].inputAttachments.Single());
        Assert.Equal((color, AccessFlags.Write), passes[1].attachments.Single());
        // The second pass reads the intermediate as an input attachment, so its blit has no source
        // texture, and writes back to the camera colour with material pass 1.
        Assert.Equal((TextureHandle.nullHandle, material, 1), passes[1].cmd.blits.Single());
        Assert.False(passes[0].allowPassCulling || passes[1].allowPassCulling);
        Assert.Equal(8f, material.GetFloat(Shader.PropertyToID("_Levels")));

        // While settings are unchanged the same dither texture must survive a frame; changing the
        // dither type must replace it.
        Texture dither = material.GetTexture(Shader.PropertyToID("_DitherTexture"));
        Host.Frame();
        Assert.Same(dither, material.GetTexture(Shader.PropertyToID("_DitherTexture")));
        Game.Field<FullscreenPostSettings>(feature, "settings").ditherType = FullscreenPostSettings.DitherType.Bayer8x8;
        Host.Frame();
        Assert.Equal(8, material.GetTexture(Shader.PropertyToID("_DitherTexture")).width);
        // Unity's overloaded equality makes a destroyed object compare equal to null, so the old
        // texture is expected to be destroyed, not just dropped.
        Assert.True(dither == null);
    }

    [Fact]
    public void NoPassIsRecordedForTheBackBuffer()
    {
        Game.Start();
        new GameObject("Screen Camera").AddComponent<Camera>();
        Host.Frame();
        Assert.Empty(Host.Renderer.renderGraph.passes);
    }

    [Fact]
    public void DitherTexturesHoldEachBayerThresholdOnce()
    {
        // None produces no texture at all.
        Assert.Null(DitherPatterns.GenerateDitherTexture(FullscreenPostSettings.DitherType.None));
        Texture2D bayer2 = DitherPatterns.GenerateDitherTexture(FullscreenPostSettings.DitherType.Bayer2x2);
        Assert.Equal(new[] { 0.125f, 0.625f, 0.875f, 0.375f }, new[] { bayer2.GetPixel(0, 0).r, bayer2.GetPixel(1, 0).r, bayer2.GetPixel(0, 1).r, bayer2.GetPixel(1, 1).r });
        foreach (int n in new[] { 4, 8 })
        {
            Texture2D texture = DitherPatterns.GenerateDitherTexture(n == 4 ? FullscreenPostSettings.DitherType.Bayer4x4 : FullscreenPostSettings.DitherType.Bayer8x8);
            Assert.Equal((n, FilterMode.Point, TextureWrapMode.Repeat), (texture.width, texture.filterMode, texture.wrapMode));
            // Each pixel stores (index + 0.5) / n², so multiplying by n² and subtracting 0.5
            // recovers the index; for 2x2, 0.125 maps to 0. Sorting and comparing with 0 to n²-1
            // shows every threshold appears exactly once.
            float[] values = Enumerable.Range(0, n * n).Select(i => texture.GetPixel(i % n, i / n).r * n * n - 0.5f).OrderBy(v => v).ToArray();
            Assert.Equal(Enumerable.Range(0, n * n).Select(v => (float)v), values);
        }
    }

    [Fact]
    public void TheFlickeringLightTogglesAtRandomIntervals()
    {
        Game.Start();
        Light light = Game.Find<FlickeringLight>().GetComponent<Light>();
        int toggles = 0;
        for (int frame = 0; frame < 100; frame++)
        {
            bool was = light.enabled;
            Host.Frame();
            if (light.enabled != was) toggles++;
        }
        // The interval is random, so only a loose range of toggles over 100 frames is checked.
        Assert.InRange(toggles, 4, 20);
    }

    [Fact]
    public void EnteringAStateResetsOnlyAnimatorsWithTheResetComponent()
    {
        Game.Start();
        var reset = new GameObject("Reset").AddComponent<BasicMotionsRootmotionReset>();
        Animator resetAnimator = reset.gameObject.AddComponent<Animator>(), other = new GameObject("Other").AddComponent<Animator>();
        Host.Frame();
        reset.transform.localPosition = other.transform.localPosition = Vector3.one;
        var behaviour = new BasicMotionsRootmotionResetSMB();
        // Only the animator whose object carries the reset component is moved back to the origin.
        behaviour.OnStateEnter(resetAnimator, default, 0);
        behaviour.OnStateEnter(other, default, 0);
        Assert.Equal(Vector3.zero, reset.transform.localPosition);
        Assert.Equal(Vector3.one, other.transform.localPosition);
    }
}
