using System;
using UnityEngine;

namespace CSharpQuadTree
{
    //Cheap way of handing resize events to objects in the quad tree
    //If you don't need that, just return a Rect(0,0,0,0)
    public interface IQuadObject
    {
        Rect Bounds { get; }
        /// <summary>
        /// Signals that Bounds now differs from what it was before.
        /// </summary>
        event EventHandler BoundsChanged;
    }
}
