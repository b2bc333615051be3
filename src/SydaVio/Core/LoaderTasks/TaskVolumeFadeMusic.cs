/*
 * If a music controller exists, fades its volume toward 0 with 4 as the second argument, and
 * finishes in one Tick.
 */
using SydaVio;
using SydaVio.Audio;
using UnityEngine;

namespace SydaVio.Core.LoaderTasks
{
	internal class TaskVolumeFadeMusic : BaseLoaderTask
	{
		public override int Tick()
		{
			if (MusicController.inst != null)
			{
				MusicController.inst.VolumeFade(0f, 4f);
			}
			return 100;
		}
	}
}
