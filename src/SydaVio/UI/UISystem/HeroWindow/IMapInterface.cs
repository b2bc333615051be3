/*
 * Map contract that converts world x, y to map coordinates without rotation and exposes a scale.
 */
using UnityEngine;

namespace SydaVio.UI.UISystem.HeroWindow
{
    public interface IMapInterface
    {
        Vector2 WorldToMapWithoutRotation(float x, float y);

        float GetScale();
    }
}
