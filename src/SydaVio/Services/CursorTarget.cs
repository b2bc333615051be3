/*
 * Each frame, raycasts from the mouse position and caches the game entity under the cursor. The
 * cache is set to null when the ray hits nothing, and GetCurrentTarget returns it.
 */
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Services
{
    public class CursorTarget : MonoBehaviourService
    {

        private GameEntity currentTarget;
        public GameEntity GetCurrentTarget()
        {
            return currentTarget;
        }

        public void Awake()
        {
            currentTarget = null;
        }

        public override void Update()
        {
            GameObject t = RaycastHelper.RaycastTargetEntity(Input.mousePosition);
            if (t != null)
            {
                currentTarget = t.GetGameEntity();
            }
            else
            {
                currentTarget = null;
            }

        }


    }
}
