using System;
using System.IO;
using UnityEngine;

namespace OBTAVEL
{
    public static class Texture2DUtils
    {
        /// <summary>
        /// Icons of other applications, cached as PNG files named after their alias.
        /// </summary>
        static string IconPath(string alias)
        {
            return Path.Combine(Application.temporaryCachePath, "icons", alias + ".png");
        }

        /// <summary>
        /// The icon cached for the alias, as a sprite; false when none is cached.
        /// </summary>
        public static bool TryLoadIconFor(string alias, out Sprite icon)
        {
            icon = null;
            string path = IconPath(alias);
            if (!File.Exists(path))
                return false;
            try
            {
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(File.ReadAllBytes(path)))
                    return false;
                icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
                return true;
            }
            catch (Exception e)
            {
                e.LogException("Texture2DUtils: icon cache read error");
                return false;
            }
        }

        public static void CacheLikeIconFor(string alias, Texture2D texture)
        {
            try
            {
                string path = IconPath(alias);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, texture.EncodeToPNG());
            }
            catch (Exception e)
            {
                e.LogException("Texture2DUtils: icon cache write error");
            }
        }

        /// <summary>
        /// A texture of the format from PNG or JPEG bytes; throws on bytes that are no image.
        /// </summary>
        public static Texture2D Create(byte[] data, TextureFormat format)
        {
            Texture2D texture = new Texture2D(2, 2, format, false);
            if (!texture.LoadImage(data))
                throw new ArgumentException("Texture2DUtils: the data is no PNG or JPEG image");
            return texture;
        }

        /// <summary>
        /// The image file at the path as a texture; false when it is missing or no image.
        /// </summary>
        public static bool TryLoad(string path, out Texture2D texture, TextureFormat format)
        {
            texture = null;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return false;
                texture = Create(File.ReadAllBytes(path), format);
                return true;
            }
            catch (Exception e)
            {
                e.LogException("Texture2DUtils: can't load " + path);
                return false;
            }
        }

        public static byte[] EncodeToPNG(Texture2D texture)
        {
            return texture.EncodeToPNG();
        }
    }
}
