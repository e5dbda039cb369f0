/*
 * Produces a blurred, quarter-resolution snapshot of the game camera's view and installs it as the
 * popup background mask. PerformBlur drives the whole process. It skips scenes of type SCENE_OTHER
 * and calls Init if Start has not run yet. GaussianBlur then renders the game camera's view,
 * without the GUI_MENU layer, into the full-screen rt. It downsamples that image, runs
 * blurIterations cone passes and reads the result into resultTexture. PerformBlur then wraps that
 * texture in a tk2d sprite, assigns it to the mask, scales it to fullscreen and tints it grey.
 */
using UnityEngine;

public class GaussianBlurWithShader : MonoBehaviour
{

    public Shader blurShader;
    public Shader additiveOverlayShader;

    /// <summary>
    /// Full-screen target that the copied camera renders into; it is the source of the downsample.
    /// </summary>
    RenderTexture rt;
    /// <summary>
    /// Quarter-size texture that holds the final blurred image while it is read back into
    /// resultTexture.
    /// </summary>
    RenderTexture destination;
    Texture2D resultTexture;

    float blurSpread = 0.6f;
    int blurIterations = 6;

    private Material blurMaterial = null;
    private Material overlayMaterial = null;

    private Camera screenshotCamera;

    private int rtW;
    private int rtH;

    private bool _bInited = false;

    // Performs one blur iteration.
    private void FourTapCone(RenderTexture source, RenderTexture dest, int iteration)
    {
        // The offset grows with each pass. With blurSpread 0.6 and 6 iterations it runs 0.5, 1.1,
        // 1.7 and so on up to 3.5, so every pass samples wider diagonal corners than the last.
        float off = 0.5f + iteration * blurSpread;
        Graphics.BlitMultiTap(source, dest, blurMaterial,
                              new Vector2(-off, off),
                              new Vector2(off, off),
                              new Vector2(off, -off),
                              new Vector2(-off, -off)
                              );
    }

    // Downsamples the texture to a quarter resolution.
    private void DownSample4x(RenderTexture source, RenderTexture dest)
    {
        // Taps at plus and minus 1 average neighbouring pixels. The reduction to a quarter comes
        // from dest being rtW by rtH, not from this method.
        float off = 1.0f;
        Graphics.BlitMultiTap(source, dest, blurMaterial,
                              new Vector2(-off, -off),
                              new Vector2(-off, off),
                              new Vector2(off, off),
                              new Vector2(off, -off)
                              );
    }

    /// <summary>
    /// Creates new blur and overlay materials. Returns false, after logging the reason, if image
    /// effects, either shader or the device's support for it is missing. GaussianBlur aborts when
    /// this returns false.
    /// </summary>
    private bool CheckResources()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            DebugUtils.Log("Device does not support Image Effects!");
            return false;
        }

        if (blurShader == null)
        {
            DebugUtils.Log("Cant find blur shader");
            return false;
        }
        if (additiveOverlayShader == null)
        {
            DebugUtils.Log("Cant find overlay shader");
            return false;
        }

        blurMaterial = new Material(blurShader);
        blurMaterial.hideFlags = HideFlags.DontSave;

        if (!blurMaterial.shader.isSupported)
        {
            DebugUtils.Log("Blur shader can't run on this device...");
            return false;
        }
        overlayMaterial = new Material(additiveOverlayShader);
        overlayMaterial.hideFlags = HideFlags.DontSave;

        if (!overlayMaterial.shader.isSupported)
        {
            DebugUtils.Log("Overlay shader can't run on this device...");
            return false;
        }

        return true;
    }

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        screenshotCamera = GetComponent<Camera>();
        // Integer division: a 1920x1080 screen gives 480x270. resultTexture has the same size, so
        // ReadPixels fills it exactly.
        rtW = Screen.width / 4;
        rtH = Screen.height / 4;
        destination = new RenderTexture(rtW, rtH, 0);
        rt = new RenderTexture(Screen.width, Screen.height, 0);
        resultTexture = new Texture2D(Screen.width / 4, Screen.height / 4, TextureFormat.RGB24, false);
        // Lets PerformBlur run Init itself when it is called before Start.
        _bInited = true;
    }

    private void GaussianBlur(RenderTexture source, Texture2D target)
    {
        if (!CheckResources())
        {
            return;
        }
        // Falls back to Camera.main when the game camera's object has no Camera component.
        Camera camera = Singleton.CameraManager.GameCamera.GetComponent<Camera>();
        if (camera == null)
        {
            camera = Camera.main;
        }
        // CopyFrom replaces every setting, including the culling mask, so the GUI_MENU bit must be
        // cleared after it.
        screenshotCamera.CopyFrom(camera);
        screenshotCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("GUI_MENU"));
        // Disabled so it renders only through the explicit Render call, into source.
        screenshotCamera.enabled = false;
        screenshotCamera.targetTexture = source;
        screenshotCamera.Render();

        RenderTexture.active = screenshotCamera.targetTexture;

        // Start downsample followed by all the passes
        RenderTexture buffer = RenderTexture.GetTemporary(rtW, rtH, 0);
        DownSample4x(source, buffer);

        // Ping-pong buffers: each pass reads the previous buffer into a new temporary one and
        // releases the old one. After the loop, buffer holds the last pass and is released after
        // the blit.
        for (int i = 0; i < blurIterations; i++)
        {
            RenderTexture buffer2 = RenderTexture.GetTemporary(rtW, rtH, 0);
            FourTapCone(buffer, buffer2, i);
            RenderTexture.ReleaseTemporary(buffer);
            buffer = buffer2;
        }

        // discard on iOS should be encouraged even on 4bpp RT
        destination.DiscardContents(true, true);

        Graphics.Blit(buffer, destination);
        RenderTexture.ReleaseTemporary(buffer);

        // ReadPixels reads from the active render texture, so destination must be made active
        // first. Apply then uploads the pixels.
        RenderTexture.active = destination;

        target.ReadPixels(new Rect(0.0f, 0.0f, (float)rtW, (float)rtH), 0, 0);
        target.Apply();
    }

    public void PerformBlur()
    {
        // If scene doesn't have a background, skip blurring
        if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_OTHER)
        {
            DebugUtils.Log("Blur mask will not be shown, because scene is 'other' type");
            return;
        }

        if (!_bInited)
        {
            Init();
        }

        // Blur background texture.
        GaussianBlur(rt, resultTexture);

        // Update the background mask state.
        tk2dSlicedSprite backgroundTextureSprite = Singleton.GuiManager.Popups.backgroundMask.GetComponent<tk2dSlicedSprite>();

        // A current collection with exactly one entry is destroyed before the new one replaces it.
        if (backgroundTextureSprite.Collection != null && backgroundTextureSprite.Collection.Count == 1)
        {
            UnityEngine.Object.DestroyObject(backgroundTextureSprite.Collection.gameObject);
        }

        // SetSprite takes the collection from this temporary object; the object itself is
        // destroyed at the end.
        GameObject textureGameObject = tk2dHelper.CreateGameObjectWithTexturedSpriteFromTexture2D(resultTexture, resultTexture.width, resultTexture.height, false);

        backgroundTextureSprite.SetSprite(textureGameObject.GetComponent<tk2dSprite>().Collection, 0);

        // Scale background blur mask.      
        Usefull.Sprite.SetSpriteToFullscreen (backgroundTextureSprite, 5, 0.5f);

        // Make popup's background mask.
        Singleton.GuiManager.Popups.backgroundMask.GetComponent<BaseGraphicControl>().SetColor(new Color(0.72f, 0.72f, 0.72f, 1.0f), true, true, true);

        // Blur texture is now copied to backgroundTexture.

        // It needs to be destroyed. In any case (killing popup during animation, whatever)!
        UnityEngine.Object.DestroyObject(textureGameObject);
    }
}
