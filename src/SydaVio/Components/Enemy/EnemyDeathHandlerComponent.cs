/*
 * When death completes, plays the "fx_death_effect" ground effect at the entity's position and
 * posts an audio event built from the entity's sound key.
 */
using SydaVio.Extensions;


namespace SydaVio.Components.Enemy
{
    public class EnemyDeathHandlerComponent : BaseComponent
    {
		public void DeathComplete()
		{
            this.gameObject.PlayGroundFX(this.Entity.config.GetString("fx_death_effect", ""), this.transform.position, -1f);	
            this.Entity.cachedTransform.AudioPostEvent("Play_"+this.Entity.GetSoundKey()+"_AfterDeathExplosion");
		}
    }
}
