/*
 * Lists four compass quadrants, NW, NE, SW and SE, in declared order.
 */
using UnityEngine;

namespace CSharpQuadTree
{
  public enum Direction
  {
    NW,
    NE,
    SW,
    SE
  }
}
