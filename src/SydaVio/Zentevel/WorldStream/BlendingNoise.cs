/*
 * Picks one of three texture ids from the strongest colour channel of a blend texture. It samples
 * either by position divided by _scale or by pixel coordinates normalised to the texture size.
 */
using UnityEngine;

namespace SydaVio.Zentevel.WorldStream
{
    public class BlendingNoise
    {
        private Texture2D _texture;
        private float _scale;
            
        public BlendingNoise(Texture2D texture, float scale)
        {
            this._texture = texture;
            this._scale = scale;
        }
            
        public int GetTextureId(float x, float z)
        {
            var color = _texture.GetPixelBilinear(x / _scale, z / _scale);
            // Ties go to red, then green. For (0.2, 0.6, 0.6), red is not the max but green is, so
            // the result is 1.
            var max = Mathf.Max(color.r, color.g, color.b);
            if (color.r == max)
                return 0;
            else if (color.g == max)
                return 1;
            else
                return 2;
        }
            
        public int GetTextureIdByPixel(int x, int z)
        {
            // Dividing by the texture size turns pixel coordinates into UVs, so pixel (width/2,
            // height/2) samples the centre.
            var color = _texture.GetPixelBilinear(x / (float)_texture.width, z / (float)_texture.height);
            var max = Mathf.Max(color.r, color.g, color.b);
            if (color.r == max)
                return 0;
            else if (color.g == max)
                return 1;
            else
                return 2;
        }
    }
}
