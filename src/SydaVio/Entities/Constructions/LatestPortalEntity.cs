/*
 * Opens a portal to the world named by its config value "world". That value serves as the world
 * uuid and, parsed as an int, as an index into WorldDefinitionManager.worldList for the world
 * file. On use it reuses or registers that world, then inside a fade unlocks it, saves and
 * switches.
 */
#region

using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Helpers;
using SydaVio.Main.Profile;
using SydaVio.Main.Services;
using SydaVio.Profile;

#endregion

namespace SydaVio.Entities.Constructions
{
    internal class LatestPortalEntity : EnviromentEntity
    {
        public override void OnInteract()
        {
            var profile = GameController.instance.currentProfile;
            var uuid = config.GetString("world", "");

            int id = 0;
            // If parsing fails, id stays 0, so entry 0 of the world list is used.
            int.TryParse(uuid, out id); 
			var name = WorldDefinitionManager.worldList[id]; 		

            var info = !profile.GetWorldManager().IsContainsUUID(uuid)? profile.GetWorldManager().RegisterWorld (name, uuid): profile.GetWorldManager().GetByUUID(uuid);

            GameController.Service<Fader>().BlinkFade(delegate
            {
                UserProfileManager.GetInstance().GetCurrentProfile().UnlockWorld(id);
                UserProfileManager.instance.Save();
                GameController.instance.SwitchWorld(info);
            });
        }
    }
}
