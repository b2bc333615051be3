/*
 * A two-step timer that starts with the attack animation. WAIT_FOR_QTE lasts the offset, then
 * WAIT_FOR_QTE_FINISH lasts the window length; during it IsQTEActive is true and the "attackQTE"
 * image shrinks. Then ResetQTE returns the state to NONE. Both times are divided by the animation
 * speed modifier and measured in game time.
 */
using SydaVio.Components.Weapons;
using SydaVio.Core;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.Components.Character
{
    // After a punch starts, a window (weapon keys qteOffset, qteLength) in which the next attack is an improved one.
    public class AttackQTEController : BaseComponent
    {
        public enum eState
        {
            WAIT_FOR_QTE,
            WAIT_FOR_QTE_FINISH,
            NONE
        }

        public eState state = eState.NONE;

        private float timeMarkStart;

        private float startOffset;

        private float windowLength;

        private Image qteImage;

        public override void Awake()
        {
            base.Awake();
            // The image is found once by its object name; without it the timing works the same and
            // only the display is skipped.
            GameObject image = GameObject.Find("attackQTE");
            qteImage = image != null ? image.GetComponent<Image>() : null;
            ShowImage(false);
        }

        public void OnStartAttackAnimation()
        {
            MeleeWeaponManager weaponManager = GetComponent<MeleeWeaponManager>();
            Weapon weapon = weaponManager != null ? weaponManager.GetCurrent() : null;
            // A weapon with qteEnabled off makes the call return early, leaving any running window
            // as it is.
            if (weapon == null || !weapon.config.GetBool("qteEnabled", true))
            {
                return;
            }
            AnimationSpeedModifierComponent speedModifier = GetComponent<AnimationSpeedModifierComponent>();
            // The floor of 0.01 keeps the division finite. For example, an offset of 0.3 at speed
            // 1.5 gives 0.2 s.
            float speed = speedModifier != null ? Mathf.Max(0.01f, speedModifier.GetModifiedSpeed()) : 1f;
            startOffset = weapon.config.GetFloat("qteOffset", 0.3f) / speed;
            windowLength = weapon.config.GetFloat("qteLength", 0.3f) / speed;
            timeMarkStart = GameController.instance.gameTime;
            state = eState.WAIT_FOR_QTE;
            ShowImage(false);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (state == eState.NONE)
            {
                return;
            }
            float time = GameController.instance.gameTime - timeMarkStart;
            if (state == eState.WAIT_FOR_QTE && time >= startOffset)
            {
                // Resetting the start mark makes the window length count from the moment the
                // window opens.
                timeMarkStart = GameController.instance.gameTime;
                state = eState.WAIT_FOR_QTE_FINISH;
                ShowImage(true);
            }
            else if (state == eState.WAIT_FOR_QTE_FINISH)
            {
                if (qteImage != null)
                {
                    // The scale goes from 1 to 0.3 over the window; halfway through it is 0.65.
                    qteImage.rectTransform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.3f, 0.3f, 0.3f), Mathf.Clamp01(time / windowLength));
                }
                if (time >= windowLength)
                {
                    ResetQTE();
                }
            }
        }

        public void ResetQTE()
        {
            state = eState.NONE;
            ShowImage(false);
        }

        public bool IsQTEActive()
        {
            return state == eState.WAIT_FOR_QTE_FINISH;
        }

        private void ShowImage(bool flag)
        {
            if (qteImage != null)
            {
                qteImage.enabled = flag;
                qteImage.rectTransform.localScale = Vector3.one;
            }
        }
    }
}
