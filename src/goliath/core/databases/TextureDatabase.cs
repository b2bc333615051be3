/*
 * Loads PNG files from paths under the game root into textures and sprites and caches them, so
 * repeated requests return the same objects. Textures are keyed by the path plus every load
 * option. GetSprite builds on GetTexture, and GetTexture builds on the static LoadTexturePNG.
 * Destroy frees every cached object, so objects handed out earlier become invalid.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SydaVio;
using UnityEngine;

namespace goliath.core.databases
{
    // Textures and sprites loaded from PNG files under the game root, cached by path and load options.
    // A file that is not there gives a small blank texture.
    public class TextureDatabase
    {
        private readonly Dictionary<string, Texture2D> m_Textures = new Dictionary<string, Texture2D>();
        private readonly Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

        public static Texture2D LoadTexturePNG(string path, TextureFormat format = TextureFormat.ARGB32, bool mipmap = true)
        {
            // LoadImage resizes this 4x4 placeholder to the image's size; when there is no file,
            // the placeholder itself is returned.
            Texture2D texture = new Texture2D(4, 4, format, mipmap);
            string file = string.IsNullOrEmpty(path) ? null : PathUtils.GetPath(path);
            if (file != null && File.Exists(file))
            {
                texture.LoadImage(File.ReadAllBytes(file));
            }
            texture.name = path;
            return texture;
        }

        // maxSize > 0 scales a larger texture down to fit it; compress/highQuality are Texture2D.Compress's.
        public Texture2D GetTexture(string path, TextureFormat format = TextureFormat.ARGB32, bool mipmap = true, bool compress = false, bool highQuality = false, int maxSize = -1)
        {
            // Every option is part of the key, so the same file requested with different options
            // is loaded and kept once per combination.
            string key = path + "|" + format + "|" + mipmap + "|" + compress + "|" + highQuality + "|" + maxSize;
            Texture2D texture;
            // A cached texture that was destroyed elsewhere compares equal to null and is loaded
            // again.
            if (m_Textures.TryGetValue(key, out texture) && texture != null)
            {
                return texture;
            }
            // This only logs: loading continues, and the placeholder is cached under the key like
            // a real texture.
            if (string.IsNullOrEmpty(path) || !File.Exists(PathUtils.GetPath(path)))
            {
                Debug.LogWarning("Texture not found: " + path);
            }
            texture = LoadTexturePNG(path, format, mipmap);
            int longest = Mathf.Max(texture.width, texture.height);
            if (maxSize > 0 && longest > maxSize)
            {
                // The texture is scaled in proportion with integer division: 1000x500 with maxSize
                // 256 gives 256x128, and each side stays at least 1.
                TextureScale.Bilinear(texture, Mathf.Max(1, texture.width * maxSize / longest), Mathf.Max(1, texture.height * maxSize / longest));
            }
            if (compress)
            {
                texture.Compress(highQuality);
            }
            m_Textures[key] = texture;
            return texture;
        }

        public Sprite GetSprite(string path)
        {
            Sprite sprite;
            // Sprites are keyed by path alone, with null mapped to the empty string, and always
            // come from an uncompressed, unscaled texture without mipmaps.
            if (!m_Sprites.TryGetValue(path ?? "", out sprite) || sprite == null)
            {
                Texture2D texture = GetTexture(path, TextureFormat.ARGB32, false);
                // The sprite covers the full texture, with its pivot in the centre and 100 pixels
                // per unit.
                sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                m_Sprites[path ?? ""] = sprite;
            }
            return sprite;
        }

        // Options of a terrain texture from the "<path>.options" file beside it (lines "size = x, y",
        // "offset = x, y", "metallic = v"); defaults where there is no such file or line.
        public TerrainTextureOptions GetTextureOptions(string path)
        {
            TerrainTextureOptions options = new TerrainTextureOptions();
            string file = PathUtils.GetPath(path + ".options");
            if (!File.Exists(file))
            {
                return options;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                // Only lines with exactly one '=' give two parts, so blank or malformed lines are
                // skipped; keys other than the three names are parsed but ignored.
                string[] pair = line.Split('=');
                if (pair.Length != 2)
                {
                    continue;
                }
                string[] v = pair[1].Split(',');
                // A value that is not a number makes float.Parse throw and ends the whole read.
                float x = float.Parse(v[0], CultureInfo.InvariantCulture);
                // A single number sets both components: "size = 20" gives (20, 20).
                float y = v.Length > 1 ? float.Parse(v[1], CultureInfo.InvariantCulture) : x;
                switch (pair[0].Trim())
                {
                    case "size": options.size = new Vector2(x, y); break;
                    case "offset": options.offset = new Vector2(x, y); break;
                    case "metallic": options.metallic = x; break;
                }
            }
            return options;
        }

        // A normal map in the layout Unity's UnpackNormal reads: X in alpha, Y in green.
        public Texture2D ConvertToNormalMap(Texture2D texture)
        {
            Color[] pixels = texture.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                // The input's red goes to alpha, and its green fills red, green and blue; the
                // input's blue and alpha are dropped.
                pixels[i] = new Color(c.g, c.g, c.g, c.r);
            }
            // The result is a new texture: the input is left unchanged, and the result is not
            // cached, so the caller owns it.
            Texture2D normal = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, true);
            normal.SetPixels(pixels);
            normal.Apply();
            normal.name = texture.name;
            return normal;
        }

        public void Destroy()
        {
            foreach (Sprite sprite in m_Sprites.Values)
            {
                Object.Destroy(sprite);
            }
            foreach (Texture2D texture in m_Textures.Values)
            {
                Object.Destroy(texture);
            }
            m_Sprites.Clear();
            m_Textures.Clear();
        }
    }
}
