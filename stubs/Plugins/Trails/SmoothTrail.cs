// Stand-in for Pigeon Coop Toolkit's SmoothTrail (PigeonCoopToolkit.Effects.Trails).
namespace PigeonCoopToolkit.Effects.Trails
{
    public class SmoothTrail : TrailRenderer_Base
    {
    }
}
