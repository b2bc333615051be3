/*
 * Rotates a texture in place by reordering its 32-bit pixel array with LINQ. For quarter turns it
 * swaps width and height, then writes the pixels back and applies them, all timed by the debug
 * profiler.
 */
using System.Linq;
using UnityEngine;

namespace SydaVio.Extensions;
public static class Texture2DExtensions
{
    public enum Rotation { Right, HalfCircle, Left }

    public static void Rotate(this Texture2D texture, Rotation rotation)
    {
        SydaVio.Helpers.DebugProfileTimer.StaticStart("ROTATE TEXTURE");
        var originalPixels = texture.GetPixels32();
        // A half turn just reverses the array; for quarter turns, each column index picks pixel
        // rowStart+column over the row starts taken from the last row back, so a 3x2 texture with
        // row starts [3,0] yields [3,0,4,1,5,2].
        var rotatedPixels =
            rotation == Rotation.HalfCircle ? originalPixels.Reverse()
                :
                Enumerable.Repeat(
                    Enumerable.Range(0, texture.height).Select(i => i * texture.width).Reverse().ToArray(),
                    texture.width)
                .SelectMany(
                    (rowStarts, rowIndex) => rowStarts.Select(i => originalPixels[i + rowIndex])
                );

        // Right reverses that quarter-turn order.
        var finalPixels = (rotation == Rotation.Right ? rotatedPixels.Reverse() : rotatedPixels).ToArray();
        if (rotation != Rotation.HalfCircle)
            texture.Resize(texture.height, texture.width);
        texture.SetPixels32(finalPixels);
        texture.Apply();
        SydaVio.Helpers.DebugProfileTimer.StaticResult();
    }
}
