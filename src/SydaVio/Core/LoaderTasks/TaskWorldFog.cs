/*
 * Surrounds the world with rings of pooled cloud effects, placing one cloud per Tick under a
 * shared container whose controller tracks each cloud. The first Tick sets the outer radius to
 * half the world's diagonal. Each ring holds 24 clouds placed 15 degrees apart, and the radius
 * shrinks by 200 after each ring.
 */
using SydaVio.Components;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Core.LoaderTasks
{
	class TaskWorldFog : BaseLoaderTask
	{
		GameObject fogContainer;
		int countMax = 24;
		int dradius = 200;

		float radius;
		int angle;
		int count;
		int dAngle;

		WorldFogController controller;

		bool first;
		public TaskWorldFog()
		{
			first = true;
		}


		public override int Tick()
		{
			if (first)
			{
				fogContainer = new GameObject("fogContainer");
				controller = fogContainer.AddComponent<WorldFogController>();
				float minsize = GameController.instance.worldFacade.worldSize / 2f;
				radius = Mathf.Sqrt(minsize*minsize + minsize*minsize);
				angle = -90;
				count = 0;
				dAngle = 360 / countMax;

				first = false;
				// 99 means the task is still working; 100 ends it.
				return 99;
			}


			float terrainSizeX = GameController.instance.worldFacade.worldSize / 2f;
			float terrainSizeZ = GameController.instance.worldFacade.worldSize / 2f;

			GameObject go_fog = GameController.instance.pooler.Fetch("FX_Clauds", true);
			go_fog.transform.SetParent(fogContainer.transform);
			// Each cloud sits at height 5, offset from the world centre by radius in a direction
			// set by angle, which starts at -90.
			go_fog.transform.position = new Vector3(terrainSizeX, 5, terrainSizeZ) + (new Vector3(1, 0, 0) * radius).RotateAroundY(angle);
			controller.AddTransform(go_fog.transform);


			angle += dAngle;
			

			count++;
			if (count >= countMax)
			{
				count = 0;
				angle = -90;
				radius -= dradius;

                // Example: a worldSize of 2000 starts at a radius of about 1414 and stops after
                // six rings, once the radius reaches about 214. A world of 400 starts near 283 and
                // stops after one ring.
                if (radius <= 300)
                {
                    return 100;
                }
				
			}
			return 99;
		}
	}
}
