/*
 * Repeating countdown: Update returns true each time the accumulated dt reaches the initial
 * timeout, then restarts it, discarding any overshoot.
 */
namespace SydaVio.Helpers
{
	public class TimeTick
	{
		private float timeout;
		private float maxTimeout;
		
		public TimeTick(float timeout)
		{
			this.timeout = timeout;
			maxTimeout = timeout;
		}
		
		public bool Update(float dt)
		{
			timeout -= dt;
			if (timeout <= 0)
			{
				timeout = maxTimeout;
				return true;
			}
			return false;
		}
	}
}
