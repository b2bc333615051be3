/*
 * Flashes a damage overlay: Awake caches the UI image and its sprites and exposes itself through
 * the static field, and Blink shows a random sprite that then fades out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

using SydaVio.Core;

namespace SydaVio.Entities.Camera
{
    class CameraDamage : MonoBehaviour 
    {
        Image damageImage;
        Sprite[] damageSprites;

        public static CameraDamage current;

        public void Awake()
        {
            damageImage = GameObject.Find("CameraDamage").GetComponent<Image>();
            damageSprites = ConfigDatabase.instance.GetSection("cameradamage", "textures").GetStringArray("tex").Select(x => GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(x)).ToArray();

            damageImage.canvasRenderer.SetAlpha(0);

            current = this;
        }

        public void Blink()
        {
            damageImage.sprite = damageSprites[Random.Range(0, damageSprites.Length)];
            damageImage.canvasRenderer.SetAlpha(0.7f);
            // Fades from 0.7 down to zero over 0.7 seconds, unaffected by time scale.
            damageImage.CrossFadeAlpha(0, 0.7f, true);
        }
    }
}
