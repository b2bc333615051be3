/*
 * Extension methods that let gameplay code act on a GameObject without fetching components by
 * hand. Entity lookups go through GameController._entityCache, keyed by Unity instance ID, so most
 * helpers here that call GetGameEntity and then dereference the result need the object to be
 * registered first. Visual and audio requests are forwarded to FXManager, FXService or SendMessage
 * receivers. Part swaps are forwarded to MechMakerComponent. Weapons are built by reflection from
 * XML config sections. The two target finders collect attackable entities around the caller's
 * Mover and rank them by direction, with enemies placed first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.Main.Services;
using SydaVio.Entities.Player;
using SydaVio.Entities.Enemies;
using SydaVio.Helpers;
using Assets.Scripts.goliath.core.utils;
using SydaVio.Entities.Drop;
using SydaVio.Components.FX;
using SydaVio.Components.Weapons;
using SydaVio.Components.Character;
using SydaVio.Services;
using SydaVio.Main.Helpers;

namespace SydaVio.Extensions
{
    public static class GameObjectExtensions
    {

        /// <summary>
        /// Removes the cache entry for this object's instance ID. It does nothing when no entry
        /// exists, so calling it twice is harmless.
        /// </summary>
        public static void DropEntityCache(this GameObject obj)
        {
            int key = obj.GetInstanceID();

            if (GameController._entityCache.ContainsKey(key))
            {
                GameController._entityCache.Remove(key);
            }
        }

        /// <summary>
        /// Returns null for any object that was never cached or was already dropped, so callers
        /// must check the result before use.
        /// </summary>
        public static GameEntity GetGameEntity(this GameObject obj) 
        {
            int key = obj.GetInstanceID();

            if (GameController._entityCache.ContainsKey(key))
            {
                return GameController._entityCache[key];
            }
            else
            {
                return null;
            }
        }

        public static void PlayParticles(this GameObject obj, string name)
        {
            // DontRequireReceiver means no error is raised when no component on this object
            // implements PlayParticles.
            obj.SendMessage("PlayParticles", name, SendMessageOptions.DontRequireReceiver);
        }

        public static void Log(this GameObject obj, string message)
        {
            // The logger is added on first use and reused after that, so each object keeps a
            // single ObjectLogger.
            ObjectLogger logger = obj.GetComponent<ObjectLogger>();
            if (logger == null) logger = obj.AddComponent<ObjectLogger>();
            logger.LogMessage(message);
        }

        // FX effects
        public static void PlayFX(this GameObject obj, string name, Vector3 position, float timeout = -1)
        {
            // The object itself only gives extension-method syntax here. The effect is placed at
            // the world position passed in, not at the object.
            FXManager.current.PlayFX(name, position, timeout);
        }

        public static void PlayGroundFX(this GameObject obj, string name, Vector3 position, float timeout = -1)
        {
            // The ray starts 100 units above the requested point so it hits the terrain even when
            // the point is below the ground or inside it.
            Vector3 posOnGround = RaycastHelper.RaycastTerrainWorld(position + (Vector3.up * 100));
            // The 0.05 lift keeps the effect just above the hit surface rather than exactly on it.
            PlayFX(obj, name, posOnGround + (Vector3.up * 0.05f), timeout);
        }

        public static void AttachFX(this GameObject obj, string name, Vector3 position, float timeout = -1, Quaternion rotate = new Quaternion())
        {
            // Unlike PlayFX, this parents the effect to this object's transform. The default
            // rotation is the all-zero Quaternion struct.
            FXManager.current.AttachFX(name, obj.transform, position, timeout, rotate);
        }

        public static void ToggleHighlight(this GameObject obj, bool state)
        {
            // The wrapper is created on first use. Red is applied only then, so an existing
            // wrapper keeps whatever colour it had.
            HLightWrapper hlw = obj.GetComponent<HLightWrapper>();
            if (hlw == null)
            {
                hlw = obj.AddComponent<HLightWrapper>();
                hlw.SetColor(Color.red);
            }
            if (state)
            {
                hlw.On();
            }
            else
            {
                hlw.Off();
            }
        }

        /// <summary>
        /// This overload differs from the one above: the colour is reapplied every time the
        /// highlight is turned on, so a later call can recolour it.
        /// </summary>
        public static void ToggleHighlight(this GameObject obj, bool state, Color c)
        {
            HLightWrapper hlw = obj.GetComponent<HLightWrapper>();
            if (hlw == null)
            {
                hlw = obj.AddComponent<HLightWrapper>();
                hlw.SetColor(c);
            }
            if (state)
            {
                hlw.SetColor(c);
                hlw.On();
            }
            else
            {
                hlw.Off();
            }
        }

        public static bool IsPlayer(this GameObject obj)
        {
            GameEntity e = GetGameEntity(obj);
            // Objects with no cached entity count as non-players instead of throwing.
            return e != null && e.CheckType("Player");
        }

        /// <summary>
        /// Depth-first collection that includes this object. A parent's Rigidbody is listed before
        /// its children's, and children are visited in transform order.
        /// </summary>
        public static List<Rigidbody> GetRigidbodyComponentsRecursively(this GameObject obj)
        {
            List<Rigidbody> result = new List<Rigidbody>();

            Rigidbody comp = obj.GetComponent<Rigidbody>();

            if (comp != null)
            {
                result.Add(comp);
            }

            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform child = obj.transform.GetChild(i);
                result.AddRange(child.gameObject.GetRigidbodyComponentsRecursively());
            }

            return result;
        }

        /// <summary>
        /// Same depth-first, self-inclusive walk as GetRigidbodyComponentsRecursively, but for
        /// DynamicObstacleMarker.
        /// </summary>
        public static List<DynamicObstacleMarker> GetDynamicObstacleMarkerComponentsRecursively(this GameObject obj)
        {
            List<DynamicObstacleMarker> result = new List<DynamicObstacleMarker>();

            DynamicObstacleMarker comp = obj.GetComponent<DynamicObstacleMarker>();

            if (comp != null)
            {
                result.Add(comp);
            }

            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform child = obj.transform.GetChild(i);
                result.AddRange(child.gameObject.GetDynamicObstacleMarkerComponentsRecursively());
            }

            return result;
        }

        /// <summary>
        /// Same depth-first, self-inclusive walk, collecting at most one HingeJoint per object
        /// because GetComponent returns only the first one.
        /// </summary>
        public static List<HingeJoint> GetHingeJointRecursively(this GameObject obj)
        {
            List<HingeJoint> result = new List<HingeJoint>();

            HingeJoint comp = obj.GetComponent<HingeJoint>();

            if (comp != null)
            {
                result.Add(comp);
            }

            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform child = obj.transform.GetChild(i);
                result.AddRange(child.gameObject.GetHingeJointRecursively());
            }

            return result;
        }

        public static EntityConfig GetConfig(this GameEntity obj)
        {
            // A player's settings come from its currently selected character, so the result
            // changes when the character changes.
            if (obj is PlayerEntity) return ((PlayerEntity)obj).GetCurrentCharacter().config;
            else return obj.config;
        }

        public static void Transparency(this GameObject obj, float value)
        {
            // Objects without a TransparentComponent are left untouched.
            if (obj.GetComponent<TransparentComponent>() != null)
            {
                obj.GetComponent<TransparentComponent>().SetValue(value);
            }
        }

        public static void ClearTrails(this GameObject obj)
        {
            // Requires a WeaponManager on this object. Without a current weapon, nothing is
            // detached.
            Weapon weapon = obj.GetComponent<WeaponManager>().GetCurrent();
            if (weapon != null)
            {
                // An empty or missing trail name in the weapon config skips that side. Both sides
                // detach from the effect bank named by the entity's fxBank setting.
                string trails_left = weapon.config.GetString("left_trail", "");
                string trails_right = weapon.config.GetString("right_trail", "");
                if (!String.IsNullOrEmpty(trails_left))
                {
                    GameController.Service<FXService>().DeattachEffects(obj.gameObject, obj.GetGameEntity().config.GetString("fxBank", ""), new string[]{ trails_left });
                }
                if (!String.IsNullOrEmpty(trails_right))
                {
                    GameController.Service<FXService>().DeattachEffects(obj.gameObject, obj.GetGameEntity().config.GetString("fxBank", ""), new string[]{ trails_right });
                }
            }
        }

        public static void DropItem(this GameObject obj, string item, int count, Hashtable data, Vector3 position, GameEntity sourceEntity, Vector3 forceVector)
        {
            // Each drop gets a fresh GUID string as its identifier. The returned Droppable is not
            // used by this method.
            Droppable loot = GameController.Service<DropManager>().DropItem(item, count, data, position, sourceEntity, forceVector, System.Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Same selection as FindTargetAdvanced except ranking. Here only alignment with direction
        /// counts, and distance has no effect.
        /// </summary>
        public static GameEntity FindSpellTargetAdvanced(this GameObject gameObject, Vector3 direction, float searchRadius, float sector = 0f)
        {
            // A zero direction cannot be normalized into a meaningful facing, so no target is
            // sought.
            if (direction.sqrMagnitude <= 0f)
            {
                return null;
            }

            GameEntity entity = gameObject.GetGameEntity();
            Mover mover = entity.GetComponent<Mover>();

            float targetSearchRadius = searchRadius;

            // Candidates are entities within the radius that are attackable by this entity, and
            // whose normalized direction has a dot product with direction above sector. With
            // sector 0 that keeps the front half-space; with 0.5 it keeps those within 60 degrees.
            // OrderBy is a stable sort, so the final order puts enemies first and keeps the
            // alignment order inside each group.
            IEnumerable<GameEntity> targets = RaycastHelper.GetEntitiesInRadius(mover.transform.position, targetSearchRadius)
                .Where(x => InteractionHelper.IsAttackable(x, entity)).ToArray()
                .Where(x => Vector3.Dot(direction.normalized, (x.transform.position - mover.transform.position).normalized) > sector)
                .OrderByDescending(x => Vector3.Dot(direction.normalized, (x.transform.position - mover.transform.position).normalized))
                .OrderBy(x => x.GetComponent<EnemyEntity>() != null ? 0 : 1);

            var objects = targets.ToList();
            // The radius query can return the caller itself, so it is removed before picking.
            objects.RemoveAll(x => x.gameObject == gameObject);
            targets = objects.ToArray();

            GameEntity final_target = targets.FirstOrDefault();
            // The Unity object bool test also treats a destroyed entity as absent.
            if (final_target)
            {
                return final_target;
            }

            return null;
        }

        public static void SendEvent(this GameObject obj, string str, string guid)
        {
            // The guid argument is not passed on; receivers on this object get only the event
            // string through OnStateEvent.
            obj.SendMessage("OnStateEvent", str, SendMessageOptions.DontRequireReceiver);
        }

        public static void SendNatureDead(this GameObject obj, string guid)
        {
            // Broadcasts OnNatureDeath to the components on this object only, not its children,
            // and raises no error when none handle it.
            obj.SendMessage("OnNatureDeath", SendMessageOptions.DontRequireReceiver);
        }

        public static void Unload(this GameObject obj, string guid)
        {
            // Same pattern as SendNatureDead, using the OnUnload message.
            obj.SendMessage("OnUnload", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// This and the following part setters do nothing on objects without a MechMakerComponent.
        /// </summary>
        public static void SetLegs(this GameObject obj, string thing)
        {
            MechMakerComponent mm = obj.GetComponent<MechMakerComponent>();
            if (mm != null)
            {
                mm.SetLegs(thing);
            }
        }

        public static void SetHands(this GameObject obj, string thing)
        {
            MechMakerComponent mm = obj.GetComponent<MechMakerComponent>();
            if (mm != null)
            {
                mm.SetHands(thing);
            }
        }

        public static void SetHead(this GameObject obj, string thing)
        {
            MechMakerComponent mm = obj.GetComponent<MechMakerComponent>();
            if (mm != null)
            {
                mm.SetHead(thing);
            }
        }

        public static void SetBody(this GameObject obj, string thing)
        {
            MechMakerComponent mm = obj.GetComponent<MechMakerComponent>();
            if (mm != null)
            {
                mm.SetBody(thing);
            }
        }

        public static void SetAll(this GameObject obj, string thing)
        {
            MechMakerComponent mm = obj.GetComponent<MechMakerComponent>();
            if (mm != null)
            {
                mm.SetAll(thing);
            }
        }
        public static void SetMeleeWeapon(this GameObject obj, string thing)
        {
            MechMakerComponent mm = obj.GetComponent<MechMakerComponent>();
            if (mm != null)
            {
                mm.SetMeleeWeapon(thing);
            }
        }

        public static void SetShootWeapon(this GameObject obj, string thing)
        {
            MechMakerComponent mm = obj.GetComponent<MechMakerComponent>();
            if (mm != null)
            {
                mm.SetShootWeapon(thing);
            }
        }

        public static Weapon LoadWeaponByName(this GameObject gameObject, string weaponName, string path = null)
        {
            // With no path given, the weapon bank named in the entity config is used, so the
            // object must have a cached entity.
            if (String.IsNullOrEmpty(path)) path = gameObject.GetGameEntity().config.GetString("weaponBank", string.Empty);
            XmlSectionAccessor section = XmlConfigDatabase.GetConfigAccessor(path).GetSection(weaponName);
            string classPath = section.GetString("classPath", string.Empty);
            // The section's classPath names the Weapon subclass, which CodeLoader turns into a
            // Type. A null Type makes CreateWeapon return null.
            Type type = CodeLoader.instance.LoadClass(classPath);
            return CreateWeapon(gameObject, type, section);
        }

        /// <summary>
        /// The chosen type needs a constructor taking (config section, entity) or, when data is
        /// given, (config section, entity, data). Activator.CreateInstance throws when no
        /// constructor matches. A type that is not a Weapon yields null through the as cast.
        /// </summary>
        public static Weapon CreateWeapon(GameObject gameObject, Type type, XmlSectionAccessor config, Hashtable data = null)
        {
            if (type != null)
            {
                Weapon weapon = null;
                if (data != null)
                {
                    weapon = Activator.CreateInstance(type, new object[] { config, gameObject.GetGameEntity(), data }) as Weapon;
                }
                else
                {
                    weapon = Activator.CreateInstance(type, new object[] { config, gameObject.GetGameEntity() }) as Weapon;
                }
                // Animation speed is linked only when the object has an AnimatorStateController.
                // Weapons on objects without one keep their own default.
                AnimatorStateController speedController = gameObject.GetComponent<AnimatorStateController>();
                if (speedController != null && weapon != null)
                {
                    weapon.SetAnimationSpeed(speedController);
                }
                return weapon;
            }
            return null;
        }

        public static GameEntity FindTargetAdvanced(this GameObject gameObject, Vector3 direction)
        {
            // The search radius comes from the entity config key targetSearchRadius, falling back
            // to 20.
            return FindTargetAdvanced(gameObject, direction, gameObject.GetGameEntity().config.GetFloat("targetSearchRadius", 20f));
        }

        public static GameEntity FindTargetAdvanced(this GameObject gameObject, Vector3 direction, float searchRadius, float sector = 0f)
        {
            if (direction.sqrMagnitude <= 0f)
            {
                return null;
            }

            GameEntity entity = gameObject.GetGameEntity();
            Mover mover = entity.GetComponent<Mover>();

            float targetSearchRadius = searchRadius;

            // Filtering matches FindSpellTargetAdvanced. Ranking adds a closeness bonus, described
            // below.
            IEnumerable<GameEntity> targets = RaycastHelper.GetEntitiesInRadius(mover.transform.position, targetSearchRadius)
                .Where(x => InteractionHelper.IsAttackable(x, entity)).ToArray()
                .Where(x => Vector3.Dot(direction.normalized, (x.transform.position - mover.transform.position).normalized) > sector)
                .OrderByDescending(x =>
                    {
                        // Score is alignment plus closeness, where closeness is 1 minus distance
                        // over radius. With radius 20, a target straight ahead at 10 scores 1 +
                        // 0.5 = 1.5. One at 45 degrees and 2 away scores 0.707 + 0.9 ≈ 1.61 and
                        // wins.
                        float dot = Vector3.Dot(direction.normalized, (x.transform.position - mover.transform.position).normalized);
                        dot += 1f - Vector3.Distance(x.transform.position, mover.transform.position) / targetSearchRadius;
                        return dot;
                    }
                )
                .OrderBy(x => x.GetComponent<EnemyEntity>() != null ? 0 : 1);

            var objects = targets.ToList();
            objects.RemoveAll(x => x.gameObject == gameObject);
            targets = objects.ToArray();

            GameEntity final_target = targets.FirstOrDefault();
            if (final_target)
            {
                return final_target;
            }

            return null;
        }
    }
}
