/*
 * Picks the weapon a ranged attacker holds before attacking, using parallel config arrays of
 * names, reload times and chances. A weapon still reloading since it was last switched to is
 * dropped, each remaining one must pass a chance roll, and one survivor is drawn at random, with
 * the first listed weapon as the fallback. The node succeeds in one visit unless the weapon list
 * is empty.
 */
using System.Collections.Generic;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Main.AI.Interacting
{
	/// <summary>
	/// Выбор оружия для атаки у дальнобойного оружия
	/// </summary>
	internal class AI_WeaponSelection : BTNode
	{
		private WeaponManager weaponManager;
		private Dictionary<string, long> lastUseTimes;
		private string weapon;

		public AI_WeaponSelection(GameEntity entity, string weapons = null)
			: base(entity)
		{
			this.weaponManager = entity.GetComponent<WeaponManager>();
			this.lastUseTimes = new Dictionary<string, long>();
			// Optional key prefix: null or empty reads "weapons", "weaponsReloadTime" and
			// "weaponsChance", while a value such as "rockets" reads "rockets",
			// "rocketsReloadTime" and "rocketsChance".
			this.weapon = weapons; 
		}

		public override void Visit()
		{
			if (this.status == BTStatus.NODE_READY)
			{
				this.status = BTStatus.NODE_SUCCESS;

				if (this.entity.config != null && this.weaponManager != null)
				{
					string[] weapons = this.GetConfigStringArray(string.IsNullOrEmpty(weapon) ? "weapons" : weapon);
					// Timeouts and chances are indexed by each weapon's position, so both arrays
					// must be at least as long as the weapon list.
					float[] timeouts = this.GetConfigFloatArray(string.IsNullOrEmpty(weapon) ? "weaponsReloadTime" : weapon + "ReloadTime");
					int[] chances = this.GetConfigIntArray(string.IsNullOrEmpty(weapon) ? "weaponsChance" : weapon + "Chance");

					if (weapons.Length == 0)
					{
						this.status = BTStatus.NODE_FAILURE;
					}
					else
					{
						string selectedWeapon = weapons[0];

						//строим список в соответствии с таймаутами и шансом
						List<string> nweapons = new List<string>();

						//делаем каст, обработка:
						// а - таймаут
						for (int i = 0; i < weapons.Length; i++)
						{
							bool r = false;

							if (this.lastUseTimes.ContainsKey(weapons[i]))
							{
								// Still reloading if the last switch was less than the reload time
								// ago. With a 2 s reload, a last use at 10000 ms and now at 11500,
								// 11500 - 2000 < 10000, so the weapon is skipped.
								if (TimeHelper.FullClockTimeMiliseconds() - timeouts[i] * 1000 < (this.lastUseTimes[weapons[i]]))
								{
									r = true;
								}
							}

							if (!r)
							{
								nweapons.Add(weapons[i]);
							}
						}


						//делаем каст, обработка:
						// б - шанс
						List<string> weaponsByChance = new List<string>();
						for (int i = 0; i < weapons.Length; i++)
						{
							if (nweapons.Contains(weapons[i]))
							{
								if (MathfHelper.Chance(chances[i]))
								{
									weaponsByChance.Add(weapons[i]);
								}
							}
						}
						nweapons = weaponsByChance;

						// The first weapon is left out of the draw, so it is chosen only when no
						// other weapon passes both filters.
						nweapons.Remove(selectedWeapon);


						// выбор из списка
						if (nweapons.Count > 0)
						{
							selectedWeapon = nweapons[Random.Range(0, nweapons.Count)];
						}

						if (this.weaponManager.GetCurrent().Name != selectedWeapon)
						{
							this.weaponManager.SetWeapon(selectedWeapon);
							// The use time is stamped only on an actual switch, so keeping the
							// current weapon does not restart its reload.
							this.lastUseTimes[selectedWeapon] = TimeHelper.FullClockTimeMiliseconds();
						}
					}
				}
			}
		}
	}
}
