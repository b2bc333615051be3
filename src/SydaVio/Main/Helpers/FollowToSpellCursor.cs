using SydaVio.Core;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Main.Helpers
{
    // Keeps an aiming marker on the ground under the spell cursor, no farther than Radius from the current character.
    public class FollowToSpellCursor : MonoBehaviour
    {
        public float Radius;

        public void Update()
        {
            Vector3 center = GameController.instance.playerEntity.GetCurrentCharacter().cachedTransform.position;
            Vector3 offset = RaycastHelper.RaycastTerrain(SpellCursor.GetSpellCursorPosition()) - center;
            offset.y = 0f;
            if (offset.magnitude > Radius)
            {
                offset = offset.normalized * Radius;
            }
            transform.position = new Vector3(center.x + offset.x, transform.position.y, center.z + offset.z);
        }
    }
}
