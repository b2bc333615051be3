/*
 * Debug overlay that, on each timer tick, shows its Text only while the console is visible and
 * writes the world XML and the XML path of the room the player stands in.
 */
using SydaVio.UI.UISystem.Base;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.WorldGenerator.Containers;
using UnityEngine;
using SydaVio.Helpers;

namespace SydaVio.UI.UISystem.UIDebug
{
    public class POIDebugWindow : UIWindow
    {
        Text text;
        Timer timer;

        public override void Awake()
        {
            text = this.GetComponent<Text>();
            timer = new Timer(1, -1);
        }

        public void Update()
        {
            if (timer.Tick(Time.deltaTime))
            {
                // Visibility follows the console on every tick even when there is no player; in
                // that case the text is left as it was.
                text.enabled = SydaVio.Main.Helpers.MegaConsole.IsVisible();
                if (
                    GameController.instance.playerEntity != null
                )
                {
                    float x = GameController.instance.playerEntity.cachedTransform.position.x;
                    // Rooms are looked up on the horizontal plane, using world x and z.
                    float y = GameController.instance.playerEntity.cachedTransform.position.z;
                    WorldRoom room = GameController.instance.worldFacade.roomDistribution.GetRoom(x, y);
                    if (room != null)
                    {
                        text.text = $"WORLD: {GameController.instance.worldLoadInfo.xml} / ROOM: {room.GetXmlPath()}";
                    }
                    else
                    {
                        // Cleared when the player stands outside every room.
                        text.text = "";
                    }
                }
            }
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
        }
    }
}
