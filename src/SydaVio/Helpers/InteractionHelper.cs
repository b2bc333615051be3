/*
 * Answers capability questions about entities and game objects, such as whether something can be
 * attacked, eaten, taken or talked to. Each check returns false for null and looks up the matching
 * interface component. It returns false when that component is absent and otherwise asks the
 * component. Several entity overloads forward to the GameObject versions. Attackability also
 * requires the entity not to be invisible, and byEntity is passed through to the component that
 * answers.
 */
using SydaVio.Core;
using SydaVio.Interfaces;
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;

namespace SydaVio.Helpers {
    public static class InteractionHelper
    {
        #region Attackable

        /// <summary>
        /// Written as an extension, so entity.IsAttackable(attacker) works. Invisibility is checked
        /// here on the entity and again inside the GameObject overload on whatever GetGameEntity
        /// returns.
        /// </summary>
        public static bool IsAttackable(this GameEntity entity, GameEntity byEntity = null)
        {
            if (entity == null)
            {
                return false;
            }

            return IsAttackable(entity.gameObject, byEntity) && !IsInvisible(entity);
        }

        /// <summary>
        /// Needs an IAttackable component that accepts byEntity and an entity that is not
        /// invisible. If GetGameEntity yields null, IsInvisible returns false and only the
        /// component decides.
        /// </summary>
        public static bool IsAttackable(this GameObject gameObject, GameEntity byEntity = null)
        {
            // Unity's == null is also true for a destroyed GameObject, so destroyed objects count
            // as not attackable.
            if (gameObject == null)
                return false;
            
            IAttackable attackable = gameObject.GetComponent<IAttackable>();
            
            if (attackable == null)
            {
                return false;
            }
            
            return attackable.IsAttackable(byEntity) && !IsInvisible(gameObject.GetGameEntity());
        }

        /// <summary>
        /// No invisibility test is applied here, unlike the attackable checks.
        /// </summary>
        public static bool IsFragilable(GameObject gameObject) {
            if (gameObject == null) return false;

            IFragilable fragilable = gameObject.GetComponent<IFragilable>();
            if (fragilable == null) return false;

            return fragilable.IsFragilable();
        }
        #endregion
        #region Eatable
        /// <summary>
        /// Only the first IEatable component GetComponent finds is asked.
        /// </summary>
        public static bool IsEatable(GameEntity entity) {
            if (entity == null)
            {
                return false;
            }

            IEatable eatable = entity.GetComponent<IEatable>();
            
            if (eatable == null)
            {
                return false;
            }
            
            return eatable.IsEatable();
        }
        public static bool IsEatable(GameObject gameObject) {
            if (gameObject == null) return false;

            IEatable eatable = gameObject.GetComponent<IEatable>();
            if (eatable == null) return false;

            return eatable.IsEatable();
        }
        #endregion
        #region Interact

        public static bool IsInteractable(GameEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

            return IsInteractable(entity.gameObject);
        }

        /// <summary>
        /// Unlike the other checks, every IInteractable component is asked and one yes is enough;
        /// an object with none returns false.
        /// </summary>
        public static bool IsInteractable(GameObject gameObject) {
            if (gameObject == null) return false;

            IInteractable[] interactableBehaviours = gameObject.GetComponents<IInteractable>();
            for (int i = 0; i < interactableBehaviours.Length; i++) {
                if (interactableBehaviours[i].IsInteractable()) {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Terrible

        public static bool IsTerrible(GameEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

            return IsTerrible(entity.gameObject);
        }

        /// <summary>
        /// An object without an ITerrible component is treated as not terrible.
        /// </summary>
        public static bool IsTerrible(GameObject gameObject) {
            if (gameObject == null) return false;
            var ma = gameObject.GetComponent<ITerrible>();
            if (ma != null) {
                return ma.IsTerrible();
            }
            return false;
        }
        #endregion
        #region Takeable

        public static bool IsTakeable(GameEntity gameObject) {
            if (gameObject == null) return false;

            ITakeable takeable = gameObject.GetComponent<ITakeable>();
            if (takeable == null) return false;

            return takeable.IsTakeable();
        }

        #endregion

        #region Talkable

        public static bool IsTalkable(GameEntity gameObject) {
            if (gameObject == null) return false;

            ITalkable talkable = gameObject.GetComponent<ITalkable>();
            if (talkable == null) return false;

            return talkable.IsTalkable();
        }
        #endregion
        #region Targetable
        /// <summary>
        /// Extension form; byEntity is handed to the ITargetable component so its answer can depend
        /// on who asks.
        /// </summary>
        public static bool IsTargetable(this GameEntity gameObject, GameEntity byEntity = null)
        {
            if (gameObject == null) return false;

            ITargetable targetable = gameObject.GetComponent<ITargetable>();
            if (targetable == null) return false;

            return targetable.IsTargetable(byEntity);
        }

        public static bool IsTargetable(GameObject gameObject, GameEntity byEntity = null)
        {
            if (gameObject == null) return false;

            ITargetable targetable = gameObject.GetComponent<ITargetable>();
            if (targetable == null) return false;

            return targetable.IsTargetable(byEntity);
        }
        #endregion
        #region Visible 
        /// <summary>
        /// IsVisible and IsInvisible use separate interfaces, and both return false when their
        /// component is missing. An entity with neither component is therefore reported as neither
        /// visible nor invisible.
        /// </summary>
        public static bool IsVisible(GameEntity gameObject)
        {
            if (gameObject == null) return false;

            IVisible targetable = gameObject.GetComponent<IVisible>();
            if (targetable == null) return false;

            return targetable.IsVisible();
        }

        #endregion
        #region Enable
        /// <summary>
        /// Reads IEnable.IsEnabled; a missing component reads as disabled.
        /// </summary>
        public static bool IsEnable(GameEntity gameObject)
        {
            if (gameObject == null) return false;

            IEnable targetable = gameObject.GetComponent<IEnable>();
            if (targetable == null) return false;

            return targetable.IsEnabled();
        }
        #endregion
        #region Playable
        public static bool IsPlayable(GameEntity gameObject)
        {
            if (gameObject == null) return false;

            IPlayable targetable = gameObject.GetComponent<IPlayable>();
            if (targetable == null) return false;

            return targetable.IsPlayable();
        }
        /// <summary>
        /// Asks the same IPlayable component's IsPlayNow rather than IsPlayable.
        /// </summary>
        public static bool IsPlayNow(GameEntity gameObject)
        {
            if (gameObject == null) return false;

            IPlayable targetable = gameObject.GetComponent<IPlayable>();
            if (targetable == null) return false;

            return targetable.IsPlayNow();
        }
        #endregion
        #region Invisible
        /// <summary>
        /// Extension form used by the attackable checks; with no IInvisible component an entity
        /// counts as not invisible to them.
        /// </summary>
        public static bool IsInvisible(this GameEntity gameObject)
        {
            if (gameObject == null) return false;

            IInvisible targetable = gameObject.GetComponent<IInvisible>();
            if (targetable == null) return false;

            return targetable.IsInvisible();
        }
        #endregion
    }
}
