/*
 * Decides, from the room the player stands in, whether a global script machine may receive an
 * event. The constructor splits the comma-separated include and exclude room names, dropping empty
 * entries.
 */
using System;
using SydaVio.Core;
using SydaVio.Extensions;

namespace SydaVio.Main.Services
{
    public class GlobalMachineRule
    {

        private string[] includes;
        private string[] excludes;

        public GlobalMachineRule(string includes, string excludes)
        {
            if (!string.IsNullOrEmpty(includes))
            {
                this.includes = includes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                this.includes = new string[0];
            }

            if (!string.IsNullOrEmpty(excludes))
            {
                this.excludes = excludes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                this.excludes = new string[0];
            }
        }

        /// <summary>
        /// Looks up the room at the player's x and z. A non-empty include list wins and the
        /// excludes are then ignored; with includes "lab,hall", only those two rooms pass. With
        /// excludes only, every room except those passes. No room found, or both lists empty,
        /// passes.
        /// </summary>
        public bool CheckRules()
        {
            float x = GameController.instance.playerEntity.cachedTransform.position.x;
            float y = GameController.instance.playerEntity.cachedTransform.position.z;

            var room = GameController.instance.worldFacade.roomDistribution.GetRoom(x, y);

            if (room != null)
            {
                if (includes.Length != 0)
                {
                    return Array.IndexOf<string>(includes, room.GetName()) > -1;
                }
                else if (excludes.Length != 0)
                {
                    return Array.IndexOf<string>(excludes, room.GetName()) < 0;
                }
            }

            return true;
        }
    }
}
