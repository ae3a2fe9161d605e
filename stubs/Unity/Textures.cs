// Stands in for Unity: textures, render textures, sprites, Graphics.Blit and the cursor.
// Nothing is drawn; Texture2D.LoadImage really decodes images with StbImageSharp.
using System;
using StbImageSharp;

namespace UnityEngine;

public enum RenderTextureFormat { ARGB32 = 0 }

public enum RenderTextureReadWrite { Default }

public enum TextureFormat { RGBA32 = 4 }

public enum CursorMode { Auto }

public class Texture : Object
{
    public int width { get; protected set; }
    public int height { get; protected set; }
}

public class RenderTexture : Texture
{
    public int antiAliasing = 1;
    private bool created;

    /// <summary>
    /// Depth and format are ignored here; Unity uses them for the depth buffer and the colour
    /// format.
    /// </summary>
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
    {
        this.width = width;
        this.height = height;
    }

    public bool Create()
    {
        created = true;
        return true;
    }

    public bool IsCreated() => created;

    public void Release() => created = false;

    public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format,
        RenderTextureReadWrite readWrite, int antiAliasing)
    {
        RenderTexture texture = new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        texture.Create();
        return texture;
    }

    // No pool is kept: a released temporary is gone.
    public static void ReleaseTemporary(RenderTexture texture)
    {
        texture.Release();
        DestroyImmediate(texture);
    }
}

public class Texture2D : Texture
{
    // Rows bottom first, as Unity keeps them.
    private Color32[] pixels;

    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
    {
    }

    public Texture2D(int width, int height, TextureFormat format, bool mipChain)
    {
        this.width = width;
        this.height = height;
        pixels = new Color32[width * height];
    }

    // Decodes any image StbImageSharp reads, taking its size; false when the data is no image.
    public bool LoadImage(byte[] data)
    {
        ImageResult image;
        try
        {
            image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
        }
        catch (Exception)
        {
            return false;
        }

        width = image.Width;
        height = image.Height;
        pixels = new Color32[width * height];
        byte[] d = image.Data;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // stb gives rows top first.
                int s = ((height - 1 - y) * width + x) * 4;
                pixels[y * width + x] = new Color32(d[s], d[s + 1], d[s + 2], d[s + 3]);
            }
        }
        return true;
    }

    public Color32[] GetPixels32() => (Color32[])pixels.Clone();
}

public class Sprite : Object
{
    private Sprite()
    {
    }

    /// <summary>
    /// The texture, rect and pivot are ignored here and the sprite holds nothing, unlike Unity's,
    /// which is built from them.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
    {
        return new Sprite();
    }
}

public static class Graphics
{
    /// <summary>
    /// An empty body here: dest keeps its contents, where Unity copies source into it.
    /// </summary>
    public static void Blit(Texture source, RenderTexture dest)
    {
    }
}

public static class Cursor
{
    public static Texture2D CurrentTexture { get; private set; }
    public static Vector2 CurrentHotspot { get; private set; }

    public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
    {
        CurrentTexture = texture;
        CurrentHotspot = hotspot;
    }
}
