/*
 * Animates one floating damage number. It places a Text over a world point and for about one
 * second drifts it upward at vertical_speed while a short scale pop plays, then hands itself back
 * to the controller. OnFetch resets the speed to 50 because the controller may have raised it
 * during the previous use.
 */
using System.Collections;
using SydaVio.Entities.Camera;
using SydaVio.UI.Interfaces;
using UnityEngine;
using UnityEngine.UI;


namespace SydaVio.UI.FloatDamage
{
    public class FloatDamageLabel : MonoBehaviour
    {
        public float vertical_speed = 50;
        public GameEntity entity;
        private Text text;

        public void Awake()
        {
            text = GetComponent<Text>();
        }

        public void OnFetch()
        {
            vertical_speed = 50;
            gameObject.SetActive (true);            
        }

        public void OnRelease()
        {
            gameObject.SetActive (false);
        }

        public void Show (Vector3 position, Color color, string value, FloatDamageController controller, GameEntity entity)
        {
            this.entity = entity;
            StartCoroutine (_Show(position, color, value, controller));                

            text.text = value;
            text.color = color;
        }

        private IEnumerator _Show(Vector3 position, Color color, string value, FloatDamageController controller)
        {

            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.position = CameraEntity.mainCamera.WorldToScreenPoint(position) + Vector3.right *Random.Range(-10,10);

            float t = 1;
            float st = 1;
            float offset = 0;

            while (t > 0)
            {
                // st falls five times as fast as t, so the scale grows from 0.5 at the start (1.5
                // - 1) to 1 once st reaches 0.5, about 0.1 s in, and then stays clamped at 1.
                rectTransform.localScale = Vector3.one * Mathf.Clamp01(1.5f - Mathf.Clamp01(st));
                offset += Time.deltaTime * vertical_speed;
                // The screen point is recomputed every frame, so the label follows its world
                // position as the camera moves. The offset builds up from the current speed, so a
                // boost in mid-flight takes effect at once.
                rectTransform.position = CameraEntity.mainCamera.WorldToScreenPoint(position) + offset * Vector3.up;
                t -= Time.deltaTime;
                st -= Time.deltaTime *5;
            yield return new WaitForEndOfFrame();
            }
            // Runs once t, which starts at 1, has counted down about one second of frames.
            controller.Release(this);
        }
    }
}
