/*
 * Holds a width and height as two public floats, which the constructor sets together.
 */
namespace CSharpQuadTree
{
    using UnityEngine;
    /// <summary>
    /// Represents width and height.
    /// </summary>
    public struct Size
    {
        public float Width;
        public float Height;

        public Size(float width, float height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
