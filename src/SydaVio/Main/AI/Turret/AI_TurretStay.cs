/*
 * Idle behaviour for a turret that turns its rotating part from its current rotation to a random
 * yaw over rotateTime, waits waitingTimeout, then succeeds. The part is looked up in SetXML, and
 * CanInterrupt always lets other nodes take over.
 */
using System;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Components;
using SydaVio.BTrees;
using Apex.WorldGeometry;
using Apex.PathFinding;
using Apex.Common;
using SydaVio.Main.Helpers;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.Components.Character;
using SydaVio.Main.AI.Moving;
using System.Xml;


namespace SydaVio.Main.AI.Turret
{
	public class AI_TurretStay : BTNode
	{
		Transform  rotateTransform;

		/// <summary>
		/// Counts elapsed time for the current phase; it is reset when turning ends and waiting
		/// begins.
		/// </summary>
		float      currentTimeout;


		/// <summary>
		/// This flag is false while turning and true while waiting.
		/// </summary>
		bool       isWaiting;

		Quaternion oldRotation;
		Quaternion newRotation;

		public AI_TurretStay(GameEntity entity)
			: base (entity)
		{
			currentTimeout = 0;
		}

		public override void SetXML(XmlNode node)
		{
			base.SetXML(node);

			rotateTransform = entity.cachedTransform.AdvancedFind(GetConfigString("rotateTransform"));
		}

		public override bool CanInterrupt()
		{
			return true;
		}

		public override void Visit()
		{
			switch(status)
			{
			case BTStatus.NODE_READY:
				currentTimeout = 0;

				oldRotation = rotateTransform.rotation;
				// The integer overload returns -360 to 359. Quaternion.Lerp takes the shorter
				// path, so e.g. -270 and 90 turn the same way.
				newRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-360, 360), 0);

				isWaiting = false;
				status = BTStatus.NODE_RUNNING;
				break;
			case BTStatus.NODE_RUNNING:


				
				currentTimeout += Time.deltaTime;



				if(!isWaiting && currentTimeout < GetConfigFloat("rotateTime"))
				{
					// f is the fraction of rotateTime elapsed. With rotateTime 2, after 0.5 units
					// of elapsed time f is 0.25.
					float f = currentTimeout / GetConfigFloat("rotateTime");

					rotateTransform.rotation = Quaternion.Lerp(oldRotation, newRotation, f);
				}
				else
				{

					if(!isWaiting)
					{
						// The frame that ends turning only switches phase, so the wait is measured
						// from zero.
						isWaiting = true;
						currentTimeout = 0;
					}
					else
					{
						if(currentTimeout >= GetConfigFloat("waitingTimeout"))
						{
							status = BTStatus.NODE_SUCCESS;
						}
					}
				}

			
				break;
			}
		}
	}
}
