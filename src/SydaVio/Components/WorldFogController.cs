/*
 * Turns each registered cloud, both its position and its facing, about a vertical axis through the
 * world's centre at degreesPerSecond of game time; clouds come in through AddTransform and
 * destroyed ones are skipped.
 */
using System.Collections.Generic;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Components
{
    // The rings of cloud around the world's edge (TaskWorldFog): they drift slowly around the world's centre.
    public class WorldFogController : MonoBehaviour
    {
        public float degreesPerSecond = 0.5f;

        private readonly List<Transform> clouds = new List<Transform>();

        public void AddTransform(Transform cloud)
        {
            clouds.Add(cloud);
        }

        public void Update()
        {
            // The centre sits at half the world size on X and Z at height zero, and a turn about Y
            // leaves each cloud's height as it was.
            float half = GameController.instance.worldFacade.worldSize / 2f;
            Vector3 centre = new Vector3(half, 0f, half);
            // One frame's turn: at 0.5 degrees per second and a 0.02 s frame the step is 0.01
            // degrees.
            Quaternion step = Quaternion.Euler(0f, degreesPerSecond * Time.deltaTime, 0f);
            for (int i = 0; i < clouds.Count; i++)
            {
                Transform cloud = clouds[i];
                if (cloud == null)
                {
                    continue;
                }
                Vector3 offset = cloud.position - centre;
                cloud.position = centre + step * offset;
                cloud.rotation = step * cloud.rotation;
            }
        }
    }
}
