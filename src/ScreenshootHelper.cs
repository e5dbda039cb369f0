/*
 * Renders Camera.main's settings, with its own culling mask, through a temporary disabled camera
 * into a 256x256 render texture with a depth buffer. It reads the pixels into a texture and writes
 * them as JPEG at quality 80 to a stream. The file and byte-array overloads only wrap that stream
 * call. The other methods build tk2d sprites or collections at the same 256 size, and two checks
 * test JPEG start and end markers.
 */
using System;
using System.IO;
using UnityEngine;

public class ScreenshootHelper
{
    private const int _TextureResolution = 256;
    
    private const int _JpegQuality = 80;

    /// <summary>
    /// Saves a screenshot into a stream holding JPEG data.
    /// </summary>
    public static void SaveScreenshot(Stream stream)
    {
        // Create texture for making screenshot.
        var texture = new Texture2D(_TextureResolution, _TextureResolution);
        
        // Create screenshot camera.
        var screenshotGO = new GameObject("screenshootCamera");
        var screenshotCamera = screenshotGO.AddComponent<Camera>();
        // Disabled so it renders only through the explicit Render call.
        screenshotCamera.enabled = false;
        screenshotCamera.CopyFrom(Camera.main);
        // Create a render target texture for screenshot camera.
        screenshotCamera.targetTexture = new RenderTexture(_TextureResolution, _TextureResolution, 24);
        // Set after CopyFrom, because CopyFrom would overwrite the culling mask.
        screenshotCamera.cullingMask = Singleton.DataViewer.LayerData.ScreenShootCullingMask;
        
        // Do take a screenshot ...
        screenshotCamera.Render();
        // ReadPixels copies from the active render texture. The active texture is reset afterwards
        // so later rendering is not redirected.
        RenderTexture.active = screenshotCamera.targetTexture;
        texture.ReadPixels(new Rect(0, 0, _TextureResolution, _TextureResolution), 0, 0);
        RenderTexture.active = null;
        
        // Encode image to JPEG and write it into the stream.
        byte[] ba = texture.EncodeToJPG(_JpegQuality);
        stream.Write(ba, 0, ba.Length);
        
        // Destroy unmanaged resources.
        UnityEngine.Object.Destroy(screenshotCamera.targetTexture);
        // Destroying the game object also removes the Camera component added to it.
        UnityEngine.Object.Destroy(screenshotGO);
        UnityEngine.Object.Destroy(texture);
    }

    public static void SaveScreenshot(string fullPath, int aa)
    {
        // FileMode.Create overwrites any existing file at fullPath.
        var stream = new FileStream(fullPath, FileMode.Create);
        SaveScreenshot(stream);
        stream.Close();
    }

    public static byte[] SaveScreenshot()
    {
        byte[] result = null;
        MemoryStream stream = new MemoryStream();
        SaveScreenshot(stream);
        // ToArray copies the buffered JPEG bytes out before the stream is closed.
        result = stream.ToArray();
        stream.Close();

        return result;
    }

    public static GameObject CreateGameObjectWithTexturedSpriteFromTexture2D(Texture2D texture)
    {
        return tk2dHelper.CreateGameObjectWithTexturedSpriteFromTexture2D(texture, _TextureResolution, _TextureResolution, false);
    }

    public static tk2dSpriteCollectionData CreateTexturedSpriteCollectionData(string fullPath)
    {
        return tk2dHelper.CreateTexturedSpriteCollectionData(fullPath, _TextureResolution, _TextureResolution, false);
    }

    public static tk2dSpriteCollectionData CreateMissingTexturedSpriteCollectionData()
    {
        // Loads the placeholder thumbnail from Resources and builds a sprite of explicit 1x1 size
        // with anchor (128,128). It returns that sprite's collection after destroying the sprite's
        // game object.
        Texture2D texture = (Texture2D)Resources.Load(DataManager.PathData.MissingThumbnailPathName);

        tk2dSpriteCollectionSize size = tk2dSpriteCollectionSize.Explicit(1.0f, 1.0f);

        GameObject rGO = tk2dSprite.CreateFromTexture(texture, size, new Rect(0, 0, texture.width, texture.height), new Vector2(128.0f, 128.0f));
        rGO.name = "_ScreenshootHelper_RuntimeSprite";

        tk2dSprite rTK2DSprite = rGO.GetComponent<tk2dSprite>();

        UnityEngine.Object.DestroyObject(rGO);

        return rTK2DSprite.Collection;
    }

    public static tk2dSpriteCollectionData CreateTexturedSpriteCollectionData(System.IO.Stream stream)
    {
        return CreateTexturedSprite(stream).Collection;
    }

    public static tk2dSpriteCollectionData CreateTexturedSpriteCollectionData(UnityEngine.Texture2D texture)
    {
        return CreateTexturedSprite(texture).Collection;
    }

    public static tk2dSprite CreateTexturedSprite(System.IO.Stream stream)
    {
        return tk2dHelper.CreateTexturedSprite(stream, _TextureResolution, _TextureResolution, false);
    }

    public static tk2dSprite CreateTexturedSprite(UnityEngine.Texture2D texture)
    {
        return tk2dHelper.CreateTexturedSprite(texture, _TextureResolution, _TextureResolution, false);
    }

    /// <summary>
    /// The JPEG start-of-image marker is FF D8. A null array or one shorter than 2 bytes gives
    /// false.
    /// </summary>
    public static bool HasJPEGStartOfImage(byte[] array)
    {
        if(array == null) return false;
        if(array.Length < 2) return false;

        if(array[0] == 0xFF && array[1] == 0xD8)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks for the JPEG end-of-image marker FF D9 in the last two bytes.
    /// </summary>
    public static bool HasJPEGEndOfImage(byte[] array)
    {
        if(array == null) return false;
        if(array.Length < 2) return false;

        if(array[array.Length - 2] == 0xFF && array[array.Length - 1] == 0xD9)
        {
            return true;
        }

        return false;
    }
}
