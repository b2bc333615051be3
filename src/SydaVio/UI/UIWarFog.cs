/*
 * Keeps a fog-of-war texture over the map: it starts fully black and becomes transparent where
 * spots are cleared. The texture is static so that ClearSpot can be called without an instance,
 * which means Awake must have run first. Save and Load move the texture as PNG bytes through the
 * world hashtable under the key "uiwarfog".
 */
#region

using SydaVio.Core;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SydaVio.UI
{
    public class UIWarFog : MonoBehaviour
    {
        private RawImage image;
        public static Texture2D texture;

        public void Awake()
        {
            image = GetComponent<RawImage>();
            // The texture side is the power of two closest to the world size, e.g. a world of 1000
            // gives 1024.
            var s = Mathf.ClosestPowerOfTwo(GameController.instance.worldFacade.worldSize);
            texture = new Texture2D(s,s, TextureFormat.ARGB32, false);
            for (int x = 0; x < texture.width; x++)
            {
                for (int y = 0; y < texture.height; y++)
                {
                    texture.SetPixel(x, y, Color.black);
                }
            }
            texture.Apply(false);
            image.texture = texture;
        }

        public static void ClearSpot(float x, float y, float radius)
        {
            // World to texture pixels: with worldSize 1000 and width 1024, x = 500 becomes 512 and
            // radius 50 becomes 51.2.
            float tx = x*texture.width/GameController.instance.worldFacade.worldSize;
            float ty = y*texture.height/GameController.instance.worldFacade.worldSize;
            float tr = radius*texture.width/GameController.instance.worldFacade.worldSize;
            

            // Scans the square around the centre, clears only the points inside the circle and
            // skips any that fall outside the texture.
            for (float i = tx - tr; i < tx+tr; i++)
            {
                for (float j = ty - tr; j < ty+tr; j++)
                {
                    float dist = Vector2.Distance(new Vector2(i, j), new Vector2(tx, ty));
                    if (dist <= tr && i >= 0 && j >= 0 && i < texture.width && j < texture.height)
                    {
                        texture.SetPixel((int)i, (int)j, new Color(0, 0, 0, 0));
                    }
                }
            }
            // Uploads the changed pixels to the GPU once per spot.
            texture.Apply();
        }

        public void Save(string path, System.Collections.Hashtable dtWorld)
        {
            var bytes = texture.EncodeToPNG();
            dtWorld["uiwarfog"] = bytes;
        }

        public void Load(string path, System.Collections.Hashtable dtWorld)
        {
            var bytes = dtWorld["uiwarfog"] as byte[];
            // LoadImage resizes the 1x1 texture to the PNG's size, and the texture replaces the
            // static one used by ClearSpot.
            texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
            image.texture = texture;
        }
    }
}
