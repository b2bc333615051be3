/*
 * Circles the camera for 4 seconds around the world place named by the section's "target", 10
 * units up on an 8-unit radius and facing its centre. After the first second, any key, left click
 * or gamepad button ends it early.
 */
using SydaVio.Helpers;
using InControl;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
    public class CameraShowPlace : CameraCustomCutscene
    {
        Vector3 placePosition;
        float timeout = 4f;
        float maxTimeout = 4f;

        public const float height = 10;
        public const float radius = 8;
        public const float speed = 0.3f;

        public CameraShowPlace(XmlSectionAccessor sectionAccessor, object[] parameters) :
            base(sectionAccessor, parameters)
        {
            // The position is read once here, so the orbit centre stays fixed.
            placePosition = SydaVio.Core.GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3(sectionAccessor.GetString("target", ""));
        }

        public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
        {
            timeout -= Time.deltaTime;
            Vector3 newPosition = placePosition + Vector3.up * height
                + Vector3.right * Mathf.Sin(timeout * speed) * radius
                + Vector3.forward * Mathf.Cos(timeout * speed) * radius;

            transform.position = newPosition;
            Quaternion newRotation = Quaternion.LookRotation(placePosition - transform.position);
            transform.rotation = newRotation;

            // FinishCallback runs on every Update while this holds, since Update always returns
            // false.
            if (timeout <= 0 || ((timeout < maxTimeout - 1) && (InputManager.AnyKeyIsPressed ||
                Input.GetMouseButtonDown(0) || SydaVio.Core.GameController.instance.inputService.WasAnyGamepadButtonPressed()))
            )
            {
                FinishCallback();
            }

            return false;
        }
    }
}
