/*
 * Fires a revolver shot in one of three aiming modes. Gamepad mode aims at start from the stick,
 * or from the facing if the stick is idle. Fast shoot aims at start from the mouse's ground point.
 * Otherwise a prepare phase comes first: time slows, a pooled aiming line follows the cursor, and
 * PrepareUpdate returns 1 once the select-spell input is released. The "shoot" animation event
 * sphere-casts along the character's forward and damages attackable non-character entities hit. It
 * then starts a coroutine that draws a fading tracer. Update finishes after the shot once layer 0
 * leaves the "spell" tag.
 */
using System.Collections;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using SydaVio.Main.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.Components.ControlSystem.SpellActions
{
    public class HeroRevolverShoot : SpellAction
    {
        /// <summary>
        /// Flat, normalized aim on the XZ plane. It is set at start in gamepad or fast mode and on
        /// every PrepareUpdate otherwise. In mouse mode it gives the tracer's end point.
        /// </summary>
        private Vector3 direction;

        /// <summary>
        /// Set only by the "shoot" event, so Update cannot report completion before the shot fires.
        /// </summary>
        private bool start;

        /// <summary>
        /// Mask of every layer except those listed; the sphere cast only hits objects on the
        /// remaining layers.
        /// </summary>
        private int layerMask;

        private Image cursor;

        /// <summary>
        /// Read once in the constructor, while PrepareStart, PrepareUpdate, PrepareStop and OnEvent
        /// ask the input service again on each call.
        /// </summary>
        private bool isGamepad;

        /// <summary>
        /// Static, so every instance shares it. OnStopRunning clears it.
        /// </summary>
        public static bool IsFastShoot;

        /// <summary>
        /// World point aimed at in gamepad or fast mode: the spell target found, or else a point 20
        /// units along the aim direction.
        /// </summary>
        private Vector3 targetPosition;

        private GameObject lineGameObject;

        private Projector projector;

        public HeroRevolverShoot(string name, string path, CharacterEntity characterEntity) : base(name, path, characterEntity)
		{
            weapon = characterEntity.gameObject.LoadWeaponByName(config.GetString("weapon", ""), config.GetString("weaponPath", ""));
            layerMask = ~(1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Hero") | 1 << LayerMask.NameToLayer("Grass") | 1 << LayerMask.NameToLayer("Ignore Raycast") | 1 << LayerMask.NameToLayer("grenade") | 1 << LayerMask.NameToLayer("items") | 1 << LayerMask.NameToLayer("destroyed") | 1 << LayerMask.NameToLayer("FrustumCamera") | 1 << LayerMask.NameToLayer("bullet") | 1 << LayerMask.NameToLayer("FrustumEntity"));
            isGamepad = GameController.instance.inputService.IsGamepad();
        }

        public override void OnStartRunning()
        {
            if (isGamepad)
            {
                Vector3 moveDirection = InputService.adaptiveControll.Move();
                moveDirection = moveDirection.RotateAroundY(CameraEntity.current.angle);
                moveDirection.Normalize();
                // Uses the character's current forward when the stick is idle.
                Vector3 aimDirection = InputService.adaptiveControll.IsMove() ? moveDirection : characterEntity.cachedTransform.forward;
                direction = aimDirection;
                direction.y = 0f;
                direction.Normalize();
                GameEntity gameEntity = characterEntity.gameObject.FindSpellTargetAdvanced(aimDirection, config.GetFloat("radius", 30f), config.GetFloat("sector", 0.5f));
                // E.g. with no target, the character at (0,0,0) and aim (1,0,0), the target
                // becomes (20,0,0).
                targetPosition = (gameEntity == null) ? (characterEntity.cachedTransform.position + aimDirection * 20f) : gameEntity.cachedTransform.position;
            }
            if (IsFastShoot && !isGamepad)
            {
                Vector3 mouseDirection = RaycastHelper.RaycastTerrain(Input.mousePosition) - characterEntity.cachedTransform.position;
                mouseDirection.y = 0f;
                mouseDirection.Normalize();
                direction = mouseDirection;
                GameEntity mouseTarget = characterEntity.gameObject.FindSpellTargetAdvanced(mouseDirection, config.GetFloat("radius", 30f), config.GetFloat("sector", 0.5f));
                targetPosition = (mouseTarget == null) ? (characterEntity.cachedTransform.position + mouseDirection * 20f) : mouseTarget.cachedTransform.position;
            }
            // In prepare mode the rotate target is the mouse's terrain point at the moment the
            // spell starts.
            mover.SetRotateTarget((isGamepad || IsFastShoot) ? targetPosition : RaycastHelper.RaycastTerrain(Input.mousePosition), 1);
            animator.CrossFadeIfExist("Shoot", 0f, 0);
            base.OnStartRunning();
        }

        public override void OnStopRunning()
        {
            start = false;
            IsFastShoot = false;
            base.OnStopRunning();
        }

        public override bool Update()
        {
            return start && !animator.GetCurrentAnimatorStateInfo(0).IsTag("spell");
        }

        public override bool NeedPrepare()
        {
            return !isGamepad && !IsFastShoot;
        }

        public override void PrepareStart()
        {
            // Slows time to 30% while aiming; PrepareStop sets it back to 1.
            Time.timeScale = 0.3f;
            lineGameObject = GameController.instance.pooler.Fetch("spell_line", true);
            if (lineGameObject != null)
            {
                lineGameObject.transform.parent = characterEntity.cachedTransform;
                lineGameObject.transform.localPosition = Vector3.zero;
                lineGameObject.transform.rotation = Quaternion.identity;
                projector = lineGameObject.GetComponentInChildren<Projector>();
            }
            // A gamepad shows the UI Image named "SpellCursor" above the character's head. A mouse
            // replaces the hardware cursor, with the hotspot at the texture centre.
            if (GameController.instance.inputService.IsGamepad())
            {
                Sprite sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite("data/textures/icons/spells/target.png");
                GameObject gameObject = GameObject.Find("SpellCursor");
                cursor = gameObject.GetComponent<Image>();
                cursor.sprite = sprite;
                cursor.rectTransform.position = Camera.main.WorldToScreenPoint(characterEntity.cachedTransform.position + Vector3.up * characterEntity.height);
            }
            else
            {
                Texture2D texture = GameController.instance.gameFacadeInstance.textureDatabase.GetTexture("data/textures/icons/spells/target.png", TextureFormat.ARGB32, true, false, false, -1);
                Cursor.SetCursor(texture, new Vector2(texture.width / 2f, texture.height / 2f), CursorMode.Auto);
            }
        }

        public override int PrepareUpdate()
        {
            if (lineGameObject != null && projector != null)
            {
                if (GameController.instance.inputService.IsGamepad())
                {
                    Vector3 lookValue = GameController.instance.inputService.GetLookValue(null);
                    // sqrMagnitude 0.3 is a dead zone of about 0.55 stick magnitude. Above it the
                    // cursor moves 15 pixels per unit of look input each frame.
                    if (lookValue.sqrMagnitude > 0.3f)
                    {
                        RectTransform rectTransform = cursor.rectTransform;
                        rectTransform.position += new Vector3(lookValue.x, lookValue.z) * 15f;
                    }
                    // Clamps the cursor to the screen rectangle on each axis.
                    if (cursor.rectTransform.position.x <= 0f)
                    {
                        cursor.rectTransform.position = new Vector2(0f, cursor.rectTransform.position.y);
                    }
                    else if (cursor.rectTransform.position.x >= Screen.width)
                    {
                        cursor.rectTransform.position = new Vector2(Screen.width, cursor.rectTransform.position.y);
                    }
                    if (cursor.rectTransform.position.y <= 0f)
                    {
                        cursor.rectTransform.position = new Vector2(cursor.rectTransform.position.x, 0f);
                    }
                    else if (cursor.rectTransform.position.y >= Screen.height)
                    {
                        cursor.rectTransform.position = new Vector2(cursor.rectTransform.position.x, Screen.height);
                    }
                    Vector3 aimPoint = RaycastHelper.RaycastTerrain(cursor.rectTransform.position);
                    float aimDistance = Vector3.Distance(aimPoint, characterEntity.cachedTransform.position);
                    // Scales the projected line with aim distance: a point 8 units away gives
                    // aspectRatio -2 and a local X offset of -4.
                    projector.aspectRatio = -aimDistance / 4f;
                    projector.transform.localPosition = new Vector3(-aimDistance / 2f, 0f, 0f);
                    direction = RaycastHelper.RaycastTerrain(aimPoint) - characterEntity.cachedTransform.position;
                    direction.y = 0f;
                    direction.Normalize();
                }
                else
                {
                    Vector3 aimPoint = RaycastHelper.RaycastTerrain(Input.mousePosition);
                    float aimDistance = Vector3.Distance(aimPoint, characterEntity.cachedTransform.position);
                    projector.aspectRatio = -aimDistance / 4f;
                    projector.transform.localPosition = new Vector3(-aimDistance / 2f, 0f, 0f);
                    direction = aimPoint - characterEntity.cachedTransform.position;
                    direction.y = 0f;
                    direction.Normalize();
                }
                // Eases the line toward the aim direction turned 90 degrees about Y, by a factor
                // of Time.deltaTime times 100 each frame.
                lineGameObject.transform.rotation = Quaternion.Slerp(lineGameObject.transform.rotation, Quaternion.LookRotation(Quaternion.Euler(0f, 90f, 0f) * direction), Time.deltaTime * 100f);
            }
            // Returns 0 while select-spell is held and 1 once it is released, which ends aiming.
            return (!InputService.adaptiveControll.IsSelectSpell()) ? 1 : 0;
        }

        public override void PrepareStop()
        {
            // Restores normal time, clears the gamepad sprite or the mouse cursor, and returns the
            // line to the pool.
            Time.timeScale = 1f;
            if (GameController.instance.inputService.IsGamepad())
            {
                cursor.sprite = null;
            }
            else
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
            if (lineGameObject != null)
            {
                GameController.instance.pooler.Release(lineGameObject);
                lineGameObject = null;
            }
        }

        public override void OnEvent(object data)
        {
            string eventName = (string)data;
            if (eventName == "shoot")
            {
                start = true;
                // The cast starts at half the character's height. Its length is the flat distance
                // to the target or mouse ground point plus 1, e.g. 10 units away casts 11.
                Vector3 origin = characterEntity.cachedTransform.position + Vector3.up * characterEntity.height / 2f;
                float shotDistance = GameController.instance.inputService.IsGamepad() ? (Vector3.Distance(characterEntity.cachedTransform.position, targetPosition) + 1f) : (Vector3.Distance(characterEntity.cachedTransform.position, RaycastHelper.RaycastTerrain(Input.mousePosition)) + 1f);
                // The sphere of radius 1 travels along the character's current forward, not along
                // direction.
                RaycastHit[] hits = Physics.SphereCastAll(origin, 1f, characterEntity.cachedTransform.forward, shotDistance, layerMask);
                for (int i = 0; i < hits.Length; i++)
                {
                    GameEntity gameEntity = hits[i].transform.gameObject.GetGameEntity();
                    // Skips character entities and hits that have no GameEntity.
                    if (!(gameEntity is CharacterEntity) && !(gameEntity == null))
                    {
                        if (InteractionHelper.IsAttackable(gameEntity, null))
                        {
                            damageProcessor.SendDamage(gameEntity, weapon.GetDamageBlock(0, false), null);
                        }
                    }
                }
                // Runs on GameController because Unity coroutines must be started from a
                // MonoBehaviour.
                GameController.instance.StartCoroutine(RenderAtackLine(shotDistance));
                characterEntity.cachedTransform.AudioPostEvent("Hero_Revolver_Shoot");
            }
        }

        /// <summary>
        /// Draws a two-point tracer from the weapon's "bullet_place" transform. It ends one unit
        /// above targetPosition, or at distance along direction in mouse mode. Over about two
        /// seconds of scaled time it fades _ColorStrength from 3 to 0 and _BumpAmt from 30 to 0,
        /// then returns the line to the pool. The values go to sharedMaterial, so every renderer
        /// using that material sees them.
        /// </summary>
        public IEnumerator RenderAtackLine(float distance)
        {
            GameObject gameObject = GameController.instance.pooler.Fetch("shooting_line", true);
            LineRenderer lineRenderer = gameObject.GetComponent<LineRenderer>();
            lineRenderer.SetVertexCount(2);
            lineRenderer.SetPosition(0, characterEntity.transform.FindTransformByName(weapon.config.GetString("bullet_place", "")).position);
            lineRenderer.SetPosition(1, (isGamepad || IsFastShoot) ? (targetPosition + Vector3.up) : (characterEntity.transform.FindTransformByName(weapon.config.GetString("bullet_place", "")).position + direction * distance));
            lineRenderer.sharedMaterial.SetFloat("_ColorStrength", 3f);
            lineRenderer.sharedMaterial.SetFloat("_BumpAmt", 30f);
            float timeout = 2f;
            while (timeout >= 0f)
            {
                timeout -= Time.deltaTime;
                // E.g. with timeout 1.5, percent is 0.25, giving strength 2.25 and bump 22.5.
                float percent = 1f - timeout / 2;
                lineRenderer.sharedMaterial.SetFloat("_ColorStrength", Mathf.Lerp(3f, 0f, percent));
                lineRenderer.sharedMaterial.SetFloat("_BumpAmt", Mathf.Lerp(30f, 0f, percent));
                yield return new WaitForEndOfFrame();
            }
            GameController.instance.pooler.Release(gameObject);
        }
    }
}
