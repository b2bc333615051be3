using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.WorldGenerator.Containers;

namespace SydaVio.Services
{
	/// <summary>
	/// Service to change lut textures from outside of the game.
	/// </summary>
	public class LUTService : BaseService
	{
		private AmplifyColorEffect effect;
		
		public LUTService() : base()
		{
			
		}
		
		public override void OnServiceStart ()
		{
			base.OnServiceStart ();
			/// Find the lut effect from the main camera;
			effect = CameraEntity.current.GetComponent<AmplifyColorEffect>();
			// Needs CameraEntity.current to carry an AmplifyColorEffect when the service starts.
			effect.BlendAmount = 1;
			
			// A LUT set in the world config overrides the room's own LUT. objects[0] must be the
			// WorldRoom, which is read only when the world config has none.
			GlobalEvents.AttachToEvent("ON_ROOM_CHANGED",((path, objects) => 
			{
				WorldRoom room = objects[0] as WorldRoom;
				
				string lutTexturePath = GameController.instance.worldFacade.worldConfig.GetLutTexture();
				if (string.IsNullOrEmpty(lutTexturePath))
					lutTexturePath = room.GetLutTexture();
				
				effect.BlendTo(GameController.instance.gameFacadeInstance.textureDatabase.GetTexture(lutTexturePath), 3, null);
			}));
		}
	}
}
