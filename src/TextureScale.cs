/*
 * Resamples a texture's pixels to a new size with bilinear filtering and writes them back into the
 * same texture object.
 */
using UnityEngine;

// Resizes a texture in place, its pixels resampled.
public static class TextureScale
{
    // Bilinear resample: the corner pixels of the old and the new size line up.
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        int width = texture.width, height = texture.height;
        Color[] source = texture.GetPixels();
        Color[] result = new Color[newWidth * newHeight];
        // The step is (old - 1) / (new - 1): scaling 4 pixels to 7 gives 0.5, so new x 3 samples
        // old x 1.5; a new size of 1 samples only the first row or column.
        float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1f) : 0f;
        float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1f) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * ratioY;
            // Clamping y1 keeps the last row from reading past the edge; its weight fy - y0 is 0
            // or tiny there.
            int y0 = Mathf.Min((int)fy, height - 1), y1 = Mathf.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * ratioX;
                int x0 = Mathf.Min((int)fx, width - 1), x1 = Mathf.Min(x0 + 1, width - 1);
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], fx - x0);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], fx - x0);
                result[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
            }
        }
        // Resize leaves the old contents undefined, which is why the pixels are read into source
        // first.
        texture.Resize(newWidth, newHeight);
        texture.SetPixels(result);
        texture.Apply();
    }
}
