using System.IO;
using System.Reflection;

using UnityEngine;

namespace BetterBuildMenu.UI
{
    /// <summary>
    /// The cursor while placing, loaded from an image embedded in the plugin. The hotspot is the
    /// top left of the image's opaque shape.
    /// </summary>
    internal static class BuildCursor
    {
        private const string ResourceName = "BetterBuildMenu.Assets.cursor21.png";

        private static Texture2D s_texture;
        private static Vector2 s_hotspot;
        private static bool s_shown;

        public static void Show()
        {
            // A load that fails is tried again on each Show, and the system cursor stays in place
            // until then.
            if (!s_texture && !Load())
            {
                return;
            }

            Cursor.SetCursor(s_texture, s_hotspot, CursorMode.Auto);
            s_shown = true;
        }

        public static void Hide()
        {
            // Only a cursor this class set is reset, so Hide leaves any other custom cursor as it
            // is.
            if (s_shown)
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                s_shown = false;
            }
        }

        private static bool Load()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
            {
                if (stream == null)
                {
                    Debug.LogWarning($"[BetterBuildMenu] Cursor image {ResourceName} not found");
                    return false;
                }

                byte[] data = new byte[stream.Length];
                // A single Read is trusted to fill the whole buffer.
                stream.Read(data, 0, data.Length);

                // LoadImage replaces the 2x2 placeholder with the image's real size.
                s_texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!s_texture.LoadImage(data))
                {
                    Object.Destroy(s_texture);
                    s_texture = null;
                    return false;
                }

                s_texture.name = "BetterBuildMenuCursor";
                s_hotspot = FindTip(s_texture);
                return true;
            }
        }

        /// <summary>The tip is the top left of the opaque shape, wherever the frame lands.</summary>
        private static Vector2 FindTip(Texture2D texture)
        {
            Color32[] pixels = texture.GetPixels32();
            // Scans from the top row down, and left to right within a row, so the first pixel with
            // alpha above 128 is the topmost, then leftmost.
            for (int y = texture.height - 1; y >= 0; y--)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    if (pixels[y * texture.width + x].a > 128)
                    {
                        // GetPixels32 rows run bottom up; a hotspot counts from the top.
                        return new Vector2(x, texture.height - 1 - y);
                    }
                }
            }

            // A fully transparent image puts the hotspot at the top-left corner.
            return Vector2.zero;
        }
    }
}
