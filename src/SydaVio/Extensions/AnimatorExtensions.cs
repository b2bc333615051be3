/*
 * Extension methods that start an Animator state only when that state exists. A missing state or
 * an out-of-range layer is skipped without any call to the Animator. Both methods read the layer
 * argument the same way: -1 means every layer, and any other value targets that one layer.
 */
using UnityEngine;

namespace SydaVio.Extensions
{
    public static class AnimatorExtensions
    {
        public static void CrossFadeIfExist(this Animator self, string name, float transitionDuration = 0f, int layer = 0)
        {
            // With -1, every layer that holds a state of this name starts its own cross-fade. For
            // example, a state present on layers 0 and 2 of a 3-layer Animator fades on both.
            if (layer == -1)
            {
                for (int layerIndex = 0; layerIndex < self.layerCount; ++layerIndex)
                {
                    if (self.HasState(layerIndex, Animator.StringToHash(name)))
                    {
                        self.CrossFade(name, transitionDuration, layerIndex);
                    }
                }
            }
            else
            {
                // A layer index at or past layerCount is skipped, so layer 3 on a 3-layer Animator
                // does nothing.
                if (self.layerCount > layer)
                {
                    if (self.HasState(layer, Animator.StringToHash(name)))
                    {
                        self.CrossFade(name, transitionDuration, layer);
                    }
                }
            }
        }

        public static void PlayIfExist(this Animator self, string name, int layer = 0, float normalizeTime = 0.0f)
        {
            // Same layer rule as CrossFadeIfExist, but this jumps straight to the state at
            // normalizeTime instead of blending into it.
            if (layer == -1)
            {
                for (int layerIndex = 0; layerIndex < self.layerCount; ++layerIndex)
                {
                    if (self.HasState(layerIndex, Animator.StringToHash(name)))
                    {
                        self.Play(name, layerIndex, normalizeTime);
                    }
                }
            }
            else
            {
                if (self.layerCount > layer)
                {
                    if (self.HasState(layer, Animator.StringToHash(name)))
                    {
                        self.Play(name, layer, normalizeTime);
                    }
                }
            }
        }
    }
}
