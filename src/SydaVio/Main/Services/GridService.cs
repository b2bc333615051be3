/*
 * Debug console panel for hand-editing the pathfinding grid. While its toggle is on, holding the
 * left mouse button permanently blocks the grid cell under the cursor on the terrain, and holding
 * the right button unblocks it. The panel is registered with the console when the service starts.
 */
using UnityEngine;
using SydaVio.Services;
using Apex.WorldGeometry;
using SydaVio.Helpers;


namespace SydaVio.Main.Services
{
    public class GridService : BaseService
    {
        bool isEnable;

        public GridService()
        {
            isEnable = false;
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            // megaconsole init
            SydaVio.Main.Helpers.MegaConsole.AddFunc("PathGrid Service", MegaConsole, InitMegaconsole);
        }

        /// <summary>
        /// Console init callback; it turns painting off each time the panel is initialised.
        /// </summary>
        int InitMegaconsole()
        {
            isEnable = false;

            return 0;
        }

        int MegaConsole()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));
            isEnable = GUILayout.Toggle(isEnable, "Enable/Disable");
            GUILayout.EndVertical();

            if (isEnable)
            {
                // Checked on every GUI pass, so holding a button paints along the cursor's path.
                // The left button wins when both are held.
                if (Input.GetMouseButton(0))
                {
                    Vector3 pos = RaycastHelper.RaycastTerrain(Input.mousePosition);
                    var grid = GridManager.instance.GetGrid(pos);
                    var cell = grid.GetCell(pos);
                    cell.isPermanentlyBlocked = true;
                }

                else if (Input.GetMouseButton(1))
                {
                    Vector3 pos = RaycastHelper.RaycastTerrain(Input.mousePosition);
                    var grid = GridManager.instance.GetGrid(pos);
                    var cell = grid.GetCell(pos);
                    cell.isPermanentlyBlocked = false;
                }
            }

            return 0;
        }
    }
}
