/*
 * Absorbs whole hits with protect points, shown as shield pieces on a pooled fx object attached to
 * a named transform of the entity. Start fetches and places the fx, shows one piece per point,
 * adds one UI marker per point and leaves the fx inactive until the first Update. Each absorbed
 * hit in PassReceive destroys one more piece and removes a marker. When the base effect ends or
 * the points run out, Update plays destroy on the remaining pieces, waits for it, releases the fx
 * and reports done.
 */
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.UI.InGame;
using SydaVio.UI.InGame.Character;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class EffectShield : DamageEffect
    {
        int protectPointsCount;
        int maxProtectPointsCount;
        GameEntity sourceEntity;
        GameObject fxObject;
        Animator animation;
        /// <summary>
        /// Eight entries from children shield_01 to shield_08, null where a child is missing, so
        /// index i always stands for piece i+1.
        /// </summary>
        System.Collections.Generic.List<GameObject> protectShield;
        bool isEnd = false;
        /// <summary>
        /// startDestroy marks that the destroy animations were started. breakUpdate latches once
        /// the teardown should begin.
        /// </summary>
        bool startDestroy = false;
        bool breakUpdate = false;
        public EffectShield(string name)
            : base(name)
        {
        }

        public override void Start(DamageSystem.Components.DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            sourceEntity = effectProcessor.Entity;

            fxObject = GameController.instance.pooler.Fetch(GetString("fxAddictive"), true);
            animation = fxObject.GetComponent<Animator>();
            protectPointsCount = maxProtectPointsCount = GetInt("protectPointsCount");
            fxObject.transform.parent = sourceEntity.cachedTransform.FindTransformByName(GetString("transform", string.Empty));
            fxObject.transform.localPosition =
                new Vector3(GetFloat("fx-x-position", 0),
                    GetFloat("fx-y-position", 0),
                    GetFloat("fx-z-position", 0));

            // The quaternion (0, 0, 0.7071068, 0.7071068) is a 90 degree turn around the local z
            // axis.
            fxObject.transform.localRotation = new Quaternion(0, 0, 0.7071068f,0.7071068f);     
                        
            fxObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            protectShield = new System.Collections.Generic.List<GameObject>();
        
            for (int i = 1; i < 9; i++)
            {
                string shieldIndex = "shield_0" + i;
                Transform shield = fxObject.transform.FindTransformByName(shieldIndex);
                protectShield.Add(shield != null ? shield.gameObject : null);
            }

            StartShieldAnimationState(maxProtectPointsCount);
            AddEffectToHealthCard();

            // The appear state is applied, then the fx is hidden; Update shows it again on the
            // next frame.
            animation.CrossFadeInFixedTime("appear", 0.0f);
            animation.Update(0.01f);
            fxObject.SetActive(false);
            isEnd = false;
        }

        void AddEffectToHealthCard()
        {
            if (sourceEntity is EnemyEntity)
            {
                for (int i = 0; i < protectPointsCount; i++)
                {
                    SydaVio.Core.GameController.Service<UIHealthCardManager>().AddEffect(name + "_" + i, name, sourceEntity);
                }
            }
            else
            {
                for (int i = 0; i < protectPointsCount; i++)
                {
                    Core.GameController.Service<UICharacterPanel>().AddBaf(name + "_" + i, name);
                }
            }
        }


        /// <summary>
        /// Activates the first count pieces and hides the rest, so count 3 shows indices 0 to 2.
        /// </summary>
        public void StartShieldAnimationState(int count)
        {
            for (int i = 0; i < protectShield.Count; i++)
            {
                if (protectShield[i] != null)
                    protectShield[i].SetActive(i < count);
            }
        }

        public void StartShieldAnimationState()
        {
            for (int i = 0; i < protectShield.Count; i++)
            {
                if (protectShield[i] != null)
                    protectShield[i].GetComponent<Animator>().CrossFadeIfExist("default", 0f);
            }
        }

        /// <summary>
        /// Destroys and hides pieces still active from index 0 to count-1. Pieces therefore vanish
        /// from the low end, while UI markers are removed from the high end.
        /// </summary>
        void ChangeShieldAnimationState(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (protectShield[i] != null)
                {
                    if (protectShield[i].activeSelf)
                    {
                        protectShield[i].GetComponent<Animator>().Play("destroy");
                        protectShield[i].gameObject.SetActive(false);
                    }

                }
            }
        }

        /// <summary>
        /// Plays destroy on every piece still active without hiding it, so IsDestroy can wait on
        /// those animations.
        /// </summary>
        public void ResetShieldAnimationState()
        {
            for (int i = 0; i < protectShield.Count; i++)
            {
                if (protectShield[i] != null)
                {
                    if (protectShield[i].activeSelf)
                    {
                        protectShield[i].GetComponent<Animator>().Play("destroy");
                    }
                }
            }
        }

        /// <summary>
        /// Only particle systems on the fx root itself are cleared, not those on its children.
        /// </summary>
        void StopEmiters()
        {
            ParticleSystem[] particleSystems = fxObject.GetComponents<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
                particleSystem.Clear();
        }
        /// <summary>
        /// Checks only the first active piece, which counts as done once its current state has
        /// played past two normalized lengths. With no active piece, the answer is true at once.
        /// </summary>
        public  bool IsDestroy()
        {
            for (int i = 0; i < protectShield.Count; i++)
            {
                if (protectShield[i] != null && protectShield[i].activeSelf)
                {
                    return protectShield[i].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime > 2f;
                }
            }
            return true;
        }
        public override void PassReceive(Damage damage)
        {
            base.PassReceive(damage);
            // CUSTOM damage and zero or negative values pass through without using a point.
            if (damage.damageSubType == Damage.eDamageSubType.CUSTOM || damage.damageValue <= 0f) return;

            if ((damage.parentBlock.sourceEntity != sourceEntity) && protectPointsCount > 0)
            {
                damage.damageValue = 0;
                protectPointsCount--;
                // With 3 points, the first hit leaves 2 and destroys piece 0, and the second
                // destroys piece 1. Markers name_2 and then name_1 are removed.
                ChangeShieldAnimationState(maxProtectPointsCount - protectPointsCount);
                if (sourceEntity is EnemyEntity)
                {
                    Core.GameController.Service<UIHealthCardManager>().RemoveEffect(name + "_" + protectPointsCount, sourceEntity);
                }
                else
                {
                    Core.GameController.Service<UICharacterPanel>().RemoveBaf(name + "_" + protectPointsCount);
                }
            }





        }
        public override void Stop()
        {
            base.Stop();
            // Removes the markers still shown. fxObject is released later by Update, not here.
            if (sourceEntity is EnemyEntity)
            {
                for (int i = protectPointsCount - 1; i >= 0; i--)
                {
                    SydaVio.Core.GameController.Service<UIHealthCardManager>().RemoveEffect(name + "_" + i, sourceEntity);
                }
            }
            else
            {
                for (int i = protectPointsCount - 1; i >= 0; i--)
                {
                    Core.GameController.Service<UICharacterPanel>().RemoveBaf(name + "_" + i);
                }
            }

        }

        public override bool Update()
        {

            if (!fxObject.activeSelf)
            {
                fxObject.SetActive(true);
                // Each piece's first child is activated while its animator is briefly disabled.
                // The root emitters are then cleared and every piece crossfades to default.
                foreach (var CachedRenderer in protectShield)
                {
                    if (CachedRenderer == null) continue;
                    Animator CachedAnimator = CachedRenderer.GetComponent<Animator>();
                    CachedAnimator.enabled = false;
                    CachedRenderer.transform.GetChild(0).gameObject.SetActive(true);
                    CachedAnimator.enabled = true;
                }
                StopEmiters();
                StartShieldAnimationState();
            }
            if (!breakUpdate)
            {
                // Once true it is not recomputed, so the teardown below runs to its end whatever
                // base.Update returns later.
                breakUpdate = base.Update() || !(protectPointsCount > 0);
            }
            if (!breakUpdate)
            {
                return isEnd;
            }
            else
            {
                // The first teardown frame starts the destroy animations. Later frames wait on
                // IsDestroy, release the fx once and keep returning true after that.
                if (!startDestroy)
                {
                    ResetShieldAnimationState();
                    startDestroy = true;
                }
                else if (IsDestroy() && !isEnd)
                {
                    GameController.instance.pooler.Release(fxObject);
                    isEnd = true;
                }
                return isEnd;
            }
           
        }
    }
}
