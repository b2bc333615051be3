/*
 * Castle boss attack behaviours, picked by how far the priority enemy is. The distance sequence
 * takes enemies at or beyond its "distance" setting and the simple sequence takes closer ones.
 * Each sequence builds a fixed chain of children in SetXML: a condition check, enemy targeting,
 * weapon selection, a random prepare wait, an attack node and a random wait. The distance sequence
 * also adds a reload check first and a reload start last. Both attack nodes read "target" from
 * their parent's storage, steer the animator's "turn" value and place pooled "projector_distance"
 * circles where damage will land. Damage is dealt when animation events arrive through OnEvent.
 */
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Helpers;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace SydaVio.Main.AI.Custom.Castle
{
    /// <summary>
    /// Ranged variant. The children are listed in the order they are meant to run: reload check,
    /// distance check, target, weapon, prepare wait, marker attack, attack wait, reload.
    /// </summary>
    public class AI_CastleDistanceAttackSequence : BTSequence
    {
        /// <summary>
        /// Fetched once. The timeout helpers read the current weapon's config on every call, so
        /// they follow whatever weapon AI_SelectWeapon has chosen.
        /// </summary>
        private WeaponManager weaponManager;

        public AI_CastleDistanceAttackSequence(GameEntity entity)
            : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void SetXML(XmlNode mNode)
        {
            base.SetXML(mNode);

            // This replaces any children that base.SetXML may have set up. SetParentToChilds then
            // runs on the new array, which gives the attack node a parent whose storage holds
            // "target".
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (GameEntity gameEntity, BTNode node) => CheckReload()),
                new BTConditionalNode(entity, ConditionCheck),
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, GetConfigString("weapon", null)),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_CastleDistanceAttackNode(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout),
                new AI_StartReload(entity, GetRandomReloadTimeout)
            };

            SetParentToChilds();
        }

        /// <summary>
        /// Uses this node's entity's priority enemy, but measures the distance from tmpEntity. With
        /// no priority enemy it returns false.
        /// </summary>
        bool ConditionCheck(GameEntity tmpEntity, BTNode node)
        {
            GameEntity priorityTarget = entity.GetPriorityEnemy();

            if (priorityTarget == null)
                return false;


            float distance = tmpEntity.GetEffectiveDistance(priorityTarget.gameObject);
            // Uses >=, the mirror of the < in the simple sequence. If both read the same
            // "distance" value, every distance falls to exactly one of them. For example, with 15,
            // an enemy at 15 or 20 goes here and one at 10 does not.
            return distance >= GetConfigFloat("distance", 0);
        }

        /// <summary>
        /// If the current weapon lacks these keys, the wait is picked between 0 and 1 seconds. The
        /// same defaults apply to the other two timeout helpers.
        /// </summary>
        float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1));
        }

        float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1));
        }

        /// <summary>
        /// Asks to interrupt only when the enemy is far enough away and the reload check also
        /// passes.
        /// </summary>
        public override bool RequestInterrupt()
        {
            return ConditionCheck(entity, this) && CheckReload();
        }

        float GetRandomReloadTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1));
        }
    }

    /// <summary>
    /// Close-range punch in two phases. Turn steers toward the target until it is within
    /// "angleOffset" degrees, then starts the attack. Attack waits for the "punch" animation to
    /// play through. Damage is dealt in OnEvent, not in Visit.
    /// </summary>
    public class AI_CastleSimpleAttackNode : BTNode
    {
        private Animator animator;

        private Action action;

        private WeaponManager weaponManager;

        /// <summary>
        /// Second weapon, loaded by the "anotherWeapon" name when the attack starts. The "punch"
        /// event deals a second damage pass with it.
        /// </summary>
        private Weapon weapon = null;

        private enum Action
        {
            Turn,
            Attack
        }

        /// <summary>
        /// Chosen when the turn ends. Both projectors and both damage passes are centred here.
        /// </summary>
        private Vector3 attackCenterPosition;

        /// <summary>
        /// Pooled projector objects shown during the attack. They are set to null after release, so
        /// the second release in Stop or OnEvent does nothing.
        /// </summary>
        private GameObject damageRadiusGameobject1;
        private GameObject damageRadiusGameobject2;

        public AI_CastleSimpleAttackNode(GameEntity entity)
            : base(entity)
        {
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<WeaponManager>();

            if (weaponManager == null)
            {
                // Fails at construction, so an entity without a WeaponManager never reaches Visit.
                throw new Exception("Weapon manager is null: " + entity.name);
            }
        }

        public override void Visit()
        {
            // These target checks run on every visit, so the node fails even mid-animation once
            // the target is gone.
            if (!entity.IsHaveTarget())
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            GameEntity target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    // The ready visit only resets state and enters Turn. Turning starts on the
                    // next visit.
                    isAnimationStarted = false;

                    status = BTStatus.NODE_RUNNING;

                    action = Action.Turn;

                    break;

                case BTStatus.NODE_RUNNING:
                    switch (action)
                    {
                        case Action.Turn:
                            TurnTo(target);
                            break;

                        case Action.Attack:
                            // Eases the "turn" blend back toward 0 while the punch plays, at 10
                            // times the frame time per frame.
                            animator.SetFloat("turn", Mathf.Lerp(animator.GetFloat("turn"), 0, Time.deltaTime * 10));

                            if (!isAnimationStarted)
                            {
                                // Latches true the first frame that layer 0's state is tagged
                                // "punch". Success then waits for that tag to disappear, which
                                // means the punch state was entered and then left.
                                isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                            }

                            if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                            {
                                status = BTStatus.NODE_SUCCESS;
                            }

                            break;
                    }

                    break;
            }
        }

        bool isAnimationStarted = false;

        /// <summary>
        /// Releases any markers still shown if the node stops before the "punch" event arrives.
        /// </summary>
        public override void Stop()
        {
            ClearVisualRadius(damageRadiusGameobject1);
            ClearVisualRadius(damageRadiusGameobject2);
            damageRadiusGameobject1 = null;
            damageRadiusGameobject2 = null;
        }

        /// <summary>
        /// Not reset between runs, so a new turn starts from the last blend value.
        /// </summary>
        float turnAmount = 0;

        private void TurnTo(GameEntity target)
        {
            Vector3 direction = target.cachedTransform.position - entity.cachedTransform.position;
            direction.y = 0;
            direction.Normalize();

            // The angle is signed by the cross product: a target to the right gives a negative
            // angle and one to the left a positive angle. For example, a target 45 degrees to the
            // right gives -45, which clamps to -0.5 of a full turn.
            float angle = Vector3.Angle(entity.cachedTransform.forward, direction) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, direction).y);

            // The value is smoothed twice, on this line and on the next. With a frame time of 0.02
            // (t = 0.3), starting from 0 toward -0.5: the first Lerp gives -0.15, and turnAmount
            // becomes -0.045.
            float newTurnAmount = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90, -1, 1), Time.deltaTime * 15);

            turnAmount = Mathf.Lerp(turnAmount, newTurnAmount, Time.deltaTime * 15);

            animator.SetFloat("turn", turnAmount);

            ApplyExtraTurnRotation();

            // Once the target is within "angleOffset" degrees (default 25), the attack is
            // committed. This sets the side, the damage centre, the second weapon and the markers
            // in one frame.
            if (Mathf.Abs(angle) < GetConfigFloat("angleOffset", 25))
            {
                // Clamping a degree value to [-1, 1] makes "side" exactly ±1 for angles of one
                // degree or more, and fractional only when nearly head-on.
                animator.SetFloat("side", Mathf.Clamp(angle, -1, 1));

                // An angle of 0 or more (target ahead or to the left) puts the centre 9.25 left
                // and 6.42 ahead of the entity. A negative angle puts it 5.58 right and 12.84
                // ahead.
                attackCenterPosition = (Mathf.Clamp(angle, -1, 1) >= 0) ? (entity.cachedTransform.position - entity.cachedTransform.right * 9.25f + entity.cachedTransform.forward * 6.42f) : (entity.cachedTransform.position + entity.cachedTransform.right * 5.58f + entity.cachedTransform.forward * 12.84f);

                weaponManager.GetCurrent().Attack(-1);

                action = Action.Attack;

                weapon = entity.gameObject.LoadWeaponByName(GetConfigString("anotherWeapon", null));

                // Both circles share the same centre but are sized by each weapon's own attack
                // range.
                AddVisualRadius(out damageRadiusGameobject1, weaponManager.GetCurrent());
                AddVisualRadius(out damageRadiusGameobject2, weapon);
            }
        }

        private void ApplyExtraTurnRotation()
        {
            // With turnAmount -0.045, a "turnSpeed" of 180 and a frame time of 0.02, this rotates
            // the entity about +0.16 degrees around y, toward the target on the right.
            entity.cachedTransform.Rotate(0, -turnAmount * GetConfigFloat("turnSpeed", 180) * Time.deltaTime, 0);
        }

        /// <summary>
        /// Takes a projector from the pool, sizes it to the weapon's range, places it at
        /// attackCenterPosition pointing straight down and shows it.
        /// </summary>
        private void AddVisualRadius(out GameObject gameObject, Weapon weapon)
        {
            gameObject = GameController.instance.pooler.Fetch("projector_distance", true);
            gameObject.GetComponent<Projector>().orthographicSize = weapon.GetAttackRange(0);
            gameObject.transform.parent = CameraEntity.current.cachedTransform.parent;
            gameObject.transform.position = attackCenterPosition;
            gameObject.transform.rotation = Quaternion.Euler(90, 0, 0);
            gameObject.SetActive(true);
        }

        private void ClearVisualRadius(GameObject gameObject)
        {
            if (gameObject == null)
                return;

            GameController.instance.pooler.Release(gameObject);
        }

        /// <summary>
        /// On "punch", damage is sent from attackCenterPosition twice: first with the current
        /// weapon's sector and range, then with the second weapon's. The entity itself and
        /// GiantBossPart objects are skipped. An entity inside both areas is hit twice. Effects,
        /// audio and marker release follow even when there is no target. Every event, including
        /// unrelated ones, is passed to base.OnEvent at the end.
        /// </summary>
        public override void OnEvent(object evdata)
        {
            string action = (string)evdata;

            if (action == "punch")
            {
                GameEntity target = parent.storage["target"] as GameEntity;

                if (target != null)
                {
                    GameEntity[] array = Main.Helpers.DamageSenderHelper.GetRangedEntities(entity, attackCenterPosition, entity.cachedTransform.forward, weaponManager.GetCurrent().GetSector(0), 1, weaponManager.GetCurrent().GetAttackRange(0));

                    DamageSystem.Components.DamageProcessor damageProcessor = entity.GetComponent<DamageSystem.Components.DamageProcessor>();

                    for (int i = 0; i < array.Length; i++)
                    {
                        if (array[i].gameObject != entity.gameObject && !(array[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart))
                        {
                            damageProcessor.SendDamage(array[i], weaponManager.GetCurrent().GetDamageBlock(0));
                        }
                    }

                    array = Main.Helpers.DamageSenderHelper.GetRangedEntities(entity, attackCenterPosition, entity.cachedTransform.forward, weapon.GetSector(0), 1, weapon.GetAttackRange(0));

                    for (int i = 0; i < array.Length; i++)
                    {
                        if (array[i].gameObject != entity.gameObject && !(array[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart))
                        {
                            damageProcessor.SendDamage(array[i], weapon.GetDamageBlock(0));
                        }
                    }
                }

                // Effects from the current weapon's "on_punch_weapon_fx_effect" list are attached,
                // then detached in the same call, using the entity's "fxBank".
                GameController.Service<Services.FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));

                GameController.Service<Services.FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));

                // The audio event name has the form "<entity name>_Punch_<weapon name>_0_Action".
                entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");

                ClearVisualRadius(damageRadiusGameobject1);
                ClearVisualRadius(damageRadiusGameobject2);

                damageRadiusGameobject1 = null;
                damageRadiusGameobject2 = null;
            }

            base.OnEvent(evdata);
        }

        /// <summary>
        /// Reports that this node cannot be interrupted.
        /// </summary>
        public override bool CanInterrupt()
        {
            return false;
        }
    }

    /// <summary>
    /// Close-range variant. It uses the same chain as the distance sequence, but has no reload
    /// steps and uses the simple punch node.
    /// </summary>
    public class AI_CastleSimpleAttackSequence : BTSequence
    {
        private WeaponManager weaponManager;

        public AI_CastleSimpleAttackSequence(GameEntity entity)
            : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, ConditionCheck),
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, GetConfigString("weapon", null)),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_CastleSimpleAttackNode(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
            };

            SetParentToChilds();
        }

        bool ConditionCheck(GameEntity tmpEntity, BTNode node)
        {
            GameEntity priorityTarget = entity.GetPriorityEnemy();

            if (priorityTarget == null)
                return false;

            float distance = tmpEntity.GetEffectiveDistance(priorityTarget.gameObject);
            // Strictly less than "distance", the opposite of the distance sequence's check.
            return distance < GetConfigFloat("distance", 0);
        }

        float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1));
        }

        float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1));
        }

        /// <summary>
        /// Interruption depends only on the enemy being closer than "distance".
        /// </summary>
        public override bool RequestInterrupt()
        {
            return ConditionCheck(entity, this);
        }
    }

    /// <summary>
    /// Ranged barrage. While "timeout" lasts, it drops a marker every "placeChangeStep" seconds,
    /// either on the target or at a random point in front. The markers are queued, and each punch
    /// animation event detonates the oldest one. The node succeeds once the time is up and the
    /// queue is empty. Stop detonates whatever is left.
    /// </summary>
    public class AI_CastleDistanceAttackNode : BTNode
    {
        private Animator animator;

        private WeaponManager weaponManager;

        /// <summary>
        /// Seconds left for placing new markers, counted down only after the prepare animation
        /// ends.
        /// </summary>
        private float timeout;

        /// <summary>
        /// Counts down to the next marker.
        /// </summary>
        private float stepTimeout;

        /// <summary>
        /// Pending explosions in placement order. Each entry is an active projector marking where
        /// one explosion will land.
        /// </summary>
        private Queue<GameObject> attackPositions;
        
        private float turnAmount = 0;

        public AI_CastleDistanceAttackNode(GameEntity entity)
            : base(entity)
        {
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            GameEntity target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            if (!InteractionHelper.IsAttackable(target, null))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    // With the default "timeout" of 0, no marker is ever placed. The node then
                    // succeeds on the first running visit after the prepare animation.
                    timeout = GetConfigFloat("timeout", 0);

                    // The running phase waits while animator layer 2's current state is tagged
                    // "prepare".
                    animator.CrossFadeIfExist("Prepare", 0.25f, 2);

                    stepTimeout = GetConfigFloat("placeChangeStep", 0.3f);

                    // A fresh queue each run. Stop empties it by detonating every marker.
                    attackPositions = new Queue<GameObject>();

                    turnAmount = 0;

                    break;

                case BTStatus.NODE_RUNNING:

                    if (animator.GetCurrentAnimatorStateInfo(2).IsTag("prepare"))
                        return;

                    // With "placeChangeStep" 0.3 and "timeout" 3, about ten markers are placed.
                    stepTimeout -= Time.deltaTime;

                    if (stepTimeout <= 0 && timeout > 0)
                    {
                        Vector3 directionToEnemy = target.cachedTransform.position - entity.cachedTransform.position;
                        directionToEnemy.y = 0;
                        directionToEnemy.Normalize();

                        float dot = Vector3.Dot(entity.cachedTransform.forward, directionToEnemy);

                        // A dot product above "sectorValue" (0.3 means within about 72.5 degrees
                        // of forward) is required before the "chance" roll can put the marker on
                        // the target itself.
                        if (dot > GetConfigFloat("sectorValue", 0.3f) && MathfHelper.Chance(GetConfigFloat("chance", 30)))
                        {
                            AddVisualRadius(target.cachedTransform.position);
                        }
                        else
                        {
                            // Random point: yaw within ±"sector" degrees of forward (default 60),
                            // at "minDistance" to "maxDistance" (3 to 20) from the entity.
                            Quaternion rotQuat = Quaternion.Euler(0, UnityEngine.Random.Range(-GetConfigFloat("sector", 60), GetConfigFloat("sector", 60)), 0);
                            Vector3 rot = rotQuat * (entity.cachedTransform.forward * UnityEngine.Random.Range(GetConfigFloat("minDistance", 3), GetConfigFloat("maxDistance", 20)));
                            rot += entity.cachedTransform.position;

                            AddVisualRadius(rot);
                        }

                        stepTimeout = GetConfigFloat("placeChangeStep", 0.3f);
                    }

                    // Counted after the placement check, so a marker can still be placed on the
                    // frame the time runs out.
                    timeout -= Time.deltaTime;

                    TurnTo(target);

                    // Ends only after the punch events have drained every marker. Until then the
                    // node keeps turning toward the target.
                    if (timeout <= 0 && attackPositions.Count == 0)
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }

                    break;
            }
        }

        /// <summary>
        /// Same double-smoothed signed turn as the simple node, but it only drives the animator and
        /// does not rotate the transform.
        /// </summary>
        private void TurnTo(GameEntity target)
        {
            Vector3 direction = target.cachedTransform.position - entity.cachedTransform.position;
            direction.y = 0;
            direction.Normalize();

            float angle = Vector3.Angle(entity.cachedTransform.forward, direction) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, direction).y);

            float newTurnAmount = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90, -1, 1), Time.deltaTime * 15);

            turnAmount = Mathf.Lerp(turnAmount, newTurnAmount, Time.deltaTime * 15);

            animator.SetFloat("turn", turnAmount);
        }

        public override bool CanInterrupt()
        {
            // Interruptible only when "canInterapt" is set in the config.
            return GetConfigBool("canInterapt", false);
        }

        /// <summary>
        /// Plays "End" on layer 2, then detonates every queued marker at once: the same effect,
        /// damage and release as a punch event, but without audio.
        /// </summary>
        public override void Stop()
        {
            animator.CrossFadeIfExist("End", 0.1f, 2);

            while (attackPositions.Count > 0)
            {
                GameObject gameObject = attackPositions.Dequeue();

                SydaVio.Services.FXManager.current.PlayFX("FX_CastleBossShootExplotion", gameObject.transform.position, 5);

                ApplyDamage(weaponManager.GetCurrent(), gameObject.transform.position);

                ClearVisualRadius(gameObject);
            }
        }

        public override void OnEvent(object data)
        {
            base.OnEvent(data);

            // Events that arrive when nothing is queued are ignored after the base call.
            if (attackPositions.Count == 0)
            {
                return;
            }

            string action = data as string;

            Weapon weapon = weaponManager.GetCurrent();

            // "right_punch", "middle_punch" and "left_punch" behave the same: each detonates only
            // the oldest marker. A non-string or unknown event does nothing.
            switch (action)
            {
                case "right_punch":

                    {
                        GameObject gameObject = attackPositions.Dequeue();

                        SydaVio.Services.FXManager.current.PlayFX("FX_CastleBossShootExplotion", gameObject.transform.position, 5);

                        ApplyDamage(weapon, gameObject.transform.position);

                        // A "Start_" event is posted on the entity, and the plain event is posted
                        // on the marker's transform, which puts the sound at the explosion.
                        entity.transform.AudioPostEvent("Start_" + entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
                        gameObject.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");

                        ClearVisualRadius(gameObject);
                    }

                    break;

                case "middle_punch":
                    {
                        GameObject gameObject = attackPositions.Dequeue();

                        SydaVio.Services.FXManager.current.PlayFX("FX_CastleBossShootExplotion", gameObject.transform.position, 5);

                        ApplyDamage(weapon, gameObject.transform.position);

                        entity.transform.AudioPostEvent("Start_" + entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
                        gameObject.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");

                        ClearVisualRadius(gameObject);
                    }

                    break;

                case "left_punch":
                    {
                        GameObject gameObject = attackPositions.Dequeue();

                        SydaVio.Services.FXManager.current.PlayFX("FX_CastleBossShootExplotion", gameObject.transform.position, 5);

                        ApplyDamage(weapon, gameObject.transform.position);

                        entity.transform.AudioPostEvent("Start_" + entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
                        gameObject.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");

                        ClearVisualRadius(gameObject);
                    }

                    break;
            }
        }

        public void ApplyDamage(Weapon weapon, Vector3 position)
        {
            // Every entity within "explotion_radius" (default 5) of the position is a candidate.
            GameEntity[] array = RaycastHelper.GetEntitiesInRadius(position, GetConfigFloat("explotion_radius", 5f));

            DamageSystem.Components.DamageProcessor damageProcessor = entity.GetComponent<DamageSystem.Components.DamageProcessor>();

            // Without a DamageProcessor on the entity, no damage is dealt at all.
            if (damageProcessor == null)
                return;

            for (int i = 0; i < array.Length; i++)
            {
                // Skips the attacker itself (matched by GUID) and GiantBossPart objects.
                if (entity.GUID == array[i].GUID || array[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart)
                    continue;

                if (InteractionHelper.IsAttackable(array[i], entity))
                {
                    damageProcessor.SendDamage(array[i], weapon.GetDamageBlock(0));
                }
            }
        }

        private void AddVisualRadius(Vector3 position)
        {
            GameObject gameObject = GameController.instance.pooler.Fetch("projector_distance", true);
            // The circle is sized by the same "explotion_radius" that ApplyDamage uses, so the
            // marker matches the damage area.
            gameObject.GetComponent<Projector>().orthographicSize = GetConfigFloat("explotion_radius", 5);
            gameObject.transform.parent = CameraEntity.current.cachedTransform.parent;
            gameObject.transform.position = position;
            gameObject.transform.rotation = Quaternion.Euler(90, 0, 0);

            gameObject.SetActive(true);

            // Queued last, so markers detonate in the order they were placed.
            attackPositions.Enqueue(gameObject);
        }

        private void ClearVisualRadius(GameObject gameObject)
        {                                       
            if (gameObject == null)
                return;

            GameController.instance.pooler.Release(gameObject);
        }
    }
}
