/*
 * Boss contract mapping a requesting entity to a parent target entity.
 */
using UnityEngine;

namespace SydaVio.Main.Entities.Enemies.Giant
{
    public interface IBoss
    {
        GameEntity GetParrentTarget(GameEntity byEntity);
    }
}
