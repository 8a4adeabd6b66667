/*
 * Renders the game camera into a low-resolution HDR texture and shows it on the "GameView"
 * RawImage, scaling the render down by a whole-number factor derived from screen DPI. Initialize
 * computes that factor, passes the screen and render resolutions, DPI and factor to DebugUI, then
 * connects the same texture to both the camera and the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicRenderTexture : MonoBehaviour
{
    [SerializeField] private Camera camera;
    [SerializeField] private float targetDPI;
    
    private RawImage rawImage;
    private RenderTexture renderTexture;
    
    public void Initialize()
    {
        rawImage = Util.FindByName<RawImage>("GameView");
        rawImage.color = Color.white;
        
        var downFactor = GetDPIDownsamplingFactor(targetDPI);
        Vector2Int resScreen = new(Screen.width, Screen.height);
        // Integer division truncates, so a 1366x768 screen with factor 2 gives a 683x384 render.
        Vector2Int resLow = resScreen / downFactor;

        DebugUI.Set("System", "ResScreen", resScreen);
        DebugUI.Set("System", "ResRender", resLow);
        DebugUI.Set("System", "ScreenDPI", Screen.dpi, "0.000");
        DebugUI.Set("System", "DownsamplingFactor", downFactor);
        
        // Point filtering keeps each rendered pixel as a sharp block when the RawImage stretches
        // the texture to screen size.
        renderTexture = new RenderTexture(resLow.x, resLow.y, 32, RenderTextureFormat.DefaultHDR)
        {
            filterMode = FilterMode.Point,
        };
        
        camera.targetTexture = renderTexture;
        rawImage.texture = renderTexture;
    }

    private static int GetDPIDownsamplingFactor(float targetDPI)
    {
        Vector2 screenResolution = new(Screen.width, Screen.height);
        Vector2 screenSize = screenResolution / Screen.dpi;
        
        float targetInches = 1 / targetDPI;
        Vector2 targetResolution = screenSize / targetInches;

        // On each axis this reduces to Screen.dpi / targetDPI. For example, 1920x1080 at 96 dpi
        // with a 48 dpi target gives 2 on both axes.
        Vector2 diff = screenResolution / targetResolution;
        float downFactor = Mathf.Min(diff.x, diff.y);
        
        // The factor is floored and held at 1 or more, so the render is never larger than the
        // screen.
        int intDownFactor = Mathf.Max(1, Mathf.FloorToInt(downFactor));
        
        Vector2 actualResolution = screenResolution / intDownFactor;
        // The render size is clamped between 16x9 and 1920x1080 and the factor is recomputed from
        // it. A 3840x2160 screen with factor 1 is clamped to 1920x1080, so the method returns 2.
        Vector2 clampedActualResolution = new(Mathf.Clamp(actualResolution.x, 16.0f, 1920.0f), Mathf.Clamp(actualResolution.y, 9.0f, 1080.0f));
        
        return Mathf.FloorToInt(Mathf.Min(screenResolution.x / clampedActualResolution.x, screenResolution.y / clampedActualResolution.y));
    }
}
