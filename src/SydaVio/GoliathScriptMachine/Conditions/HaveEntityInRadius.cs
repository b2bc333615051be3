/*
 * Passes when RaycastHelper finds at least one entity of the configured type within the configured
 * radius of the Entity meta's position. A missing entity gives false before Not inverts it.
 */
using SydaVio.Core;

using SydaVio.Helpers;
using SydaVio.GoliathScriptMachine;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    class HaveEntityInRadius : ScriptNode
    {
        public override bool Check()
        {
            bool executeResult = false;
            BaseEntity parentEntity = GetMeta("Entity") as GameEntity;
            if (parentEntity != null)
            {
                float testRadius=0f;
                string entity = GetValue("entity", "");
                // An unparsable radius leaves testRadius at 0.
                float.TryParse(GetValue("radius", ""),out testRadius);

                GameEntity[] data = RaycastHelper.GetEntitiesInRadiusByTypes(parentEntity.transform.position, new string[] { entity }, testRadius);
                if (data.Length > 0) executeResult = true;
            }
            if (GetValue("Not", "") == "true") { return !executeResult; } else { return executeResult; }
        }
    }
}
