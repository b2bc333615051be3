/*
 * Shows a rotating ring of shield pieces around an entity and absorbs whole hits with them. Start
 * fetches a pooled fx object, hides pieces beyond the configured count and adds one UI marker per
 * piece. It then starts two coroutines that grow the ring and fan the pieces out. Each absorbed
 * hit in PassReceive hides one more piece and removes its marker, while Update keeps the ring on
 * the entity. Stop clears the remaining markers and starts StopShield, which shrinks the ring and
 * returns it to the pool.
 */
using System.Collections;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.UI.InGame;
using UnityEngine;


namespace SydaVio.DamageSystem.Effects
{
    public class EffectPlayerShield : DamageEffect
    {
        GameEntity sourceEntity;       
        GameObject parrentGameObject;

        /// <summary>
        /// Sized 8 and filled from children shield_1 to shield_8, so index i holds piece i+1.
        /// </summary>
        Transform[] shields;

        /// <summary>
        /// Pieces left. It counts down from maxShieldCount on each absorbed hit and decides which
        /// marker keys exist, name_0 up to name_(count-1).
        /// </summary>
        int currentShieldCount;
        int maxShieldCount;

        public EffectPlayerShield(string name)
            : base(name)
        
        {

        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            sourceEntity = effectProcessor.Entity;
            parrentGameObject = GameController.instance.pooler.Fetch(GetString("fxAddictive", ""), true);
            // Starts at zero scale so StartShield can grow it in.
            parrentGameObject.transform.localScale = Vector3.zero;

            shields = new Transform[8];
            for (int i = 0; i < shields.Length; i++)
            {
                shields[i] = parrentGameObject.transform.FindChild("shield_" + (i + 1));
            }
            // protectPointsCount defaults to 0, which hides every piece and adds no markers.
            currentShieldCount = maxShieldCount = GetInt("protectPointsCount", 0);

            for (int i = 0; i < shields.Length; i++)
            {
                if (i >= maxShieldCount)
                {
                    shields[i].gameObject.SetActive(false);
                }
            }

            AddEffectToHealthCard();

            GameController.instance.StartCoroutine(StartShield());
            GameController.instance.StartCoroutine(SetShieldRotationShield());


            // The ring is shown or hidden by ChangeMech whenever this global event fires; Stop
            // detaches the same handler.
            GlobalEvents.AttachToEvent("ChangeMech", ChangeMech);

            sourceEntity.transform.AudioPostEvent("Play_IronMech_1_ElectroShieldStart");
            
            

        }


        /// <summary>
        /// Shows the ring only while the event's first argument equals this entity's GUID, and
        /// hides it for any other GUID. Once StopShield has cleared the reference, the event has no
        /// effect.
        /// </summary>
        public void ChangeMech(string name, object[] p)
        {
            if (parrentGameObject != null) parrentGameObject.SetActive(sourceEntity.GUID == (string)p[0]);
        }


        void AddEffectToHealthCard()
        {
            // Enemies get health card markers only when config showIcon is the text "true". Other
            // entities always get one character panel Baf per piece, labelled Shield.
            if (sourceEntity is SydaVio.Entities.Enemies.EnemyEntity)
            {
                for (int i = 0; i < currentShieldCount; i++)
                {
                    string showIcon = GetString("showIcon", "");
                    if (showIcon == "true")
                    {
                        Core.GameController.Service<UIHealthCardManager>().AddEffect(name + "_" + i, name, sourceEntity);
                    }
                }
            }
            else
            {
                for (int i = 0; i < currentShieldCount; i++)
                {
                    Core.GameController.Service<SydaVio.UI.InGame.Character.UICharacterPanel>().AddBaf(name + "_" + i, "Shield");
                }
            }
        }    
      
        /// <summary>
        /// Each frame lerps from the current scale toward full scale with t equal to the elapsed
        /// time. The growth therefore eases in and reaches exactly Vector3.one once t passes 1,
        /// after about a second.
        /// </summary>
        public IEnumerator StartShield()
        {
            

            float time = 0;

            while (time <= 1f)
            {             
                time += Time.deltaTime;

                parrentGameObject.transform.localScale = Vector3.Lerp(parrentGameObject.transform.localScale, Vector3.one, time);

                yield return new WaitForEndOfFrame();
            }
        }

     

        public IEnumerator SetShieldRotationShield()
        {
            float time = 0f;
            // Spreads the active pieces evenly: 4 pieces sit 90 degrees apart, at yaw 0, 90, 180
            // and 270.
            float angleStep = 360f / maxShieldCount;
            while (time <= 2f)
            {                
                time += Time.deltaTime;

                // Rotations are re-read every frame, so each step lerps from where the piece is
                // now.
                Quaternion[] quaternions = new Quaternion[8];

                for (int i = 0; i < shields.Length; i++)
                {

                    quaternions[i] = shields[i].localRotation;
                }

                for (int i = 0; i < maxShieldCount; i++)
                {

                    // Lerp clamps t at 1, so pieces reach their angles after one second; the loop
                    // then holds them there until two seconds have passed.
                    shields[i].localRotation = Quaternion.Lerp(quaternions[i], Quaternion.Euler(-90f, (angleStep * i), 0), time );
                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Shrinks the ring with t at twice the elapsed time, so it is gone after about half a
        /// second. It then reactivates all eight pieces so the pooled object comes back whole for
        /// the next Fetch, releases it and clears the reference.
        /// </summary>
        public IEnumerator StopShield()
        {


            float time = 0;

            while (time <= 0.5f)
            {
                time += Time.deltaTime;
                parrentGameObject.transform.localScale = Vector3.Lerp(parrentGameObject.transform.localScale, Vector3.zero, time * 2);
                yield return new WaitForEndOfFrame();
            }

            for (int i = 0; i < shields.Length; i++)
            {

                shields[i].gameObject.SetActive(true);
            }


            GameController.instance.pooler.Release(parrentGameObject);
            parrentGameObject = null;

            sourceEntity.transform.AudioPostEvent("Play_IronMech_1_ElectroShieldStop");
        }

        public override void PassReceive(Damage damage)
        {
            base.PassReceive(damage);
            // CUSTOM damage and zero or negative values pass through without using a piece.
            if (damage.damageSubType == Damage.eDamageSubType.CUSTOM || damage.damageValue <= 0f) return;

            // Hits whose block comes from the shielded entity itself are not absorbed.
            if ((damage.parentBlock.sourceEntity != sourceEntity) && currentShieldCount > 0)
            {
                // Absorbs the whole hit. With 3 pieces, the first hit drops the count to 2, hides
                // index 2 and removes marker name_2.
                damage.damageValue = 0;
                currentShieldCount--;

                for (int i = 0; i < shields.Length; i++)
                {
                    
                    if (i >= currentShieldCount)
                    {

                        shields[i].gameObject.SetActive(false);
                    }
                }

                if (sourceEntity is SydaVio.Entities.Enemies.EnemyEntity)
                {
                    Core.GameController.Service<UIHealthCardManager>().RemoveEffect(name + "_" + currentShieldCount, sourceEntity);
                }
                else
                {
                    Core.GameController.Service<SydaVio.UI.InGame.Character.UICharacterPanel>().RemoveBaf(name + "_" + currentShieldCount);
                }

               
            }
        }

      
        public override void Stop()
        {
            base.Stop();

            // Removes the markers still present, from name_(count-1) down to name_0. Markers for
            // absorbed hits were already removed in PassReceive.
            if (sourceEntity is SydaVio.Entities.Enemies.EnemyEntity)
            {
                for (int i = currentShieldCount - 1; i >= 0; i--)
                {
                    Core.GameController.Service<UIHealthCardManager>().RemoveEffect(name + "_" + i, sourceEntity);
                }
            }
            else
            {
                for (int i = currentShieldCount - 1; i >= 0; i--)
                {
                    Core.GameController.Service<SydaVio.UI.InGame.Character.UICharacterPanel>().RemoveBaf(name + "_" + i);
                }
            }


            GlobalEvents.DetachFromEvent("ChangeMech", ChangeMech);

            // The fx object is not released here; StopShield does that after its shrink.
            GameController.instance.StartCoroutine(StopShield());

            sourceEntity.cachedTransform.AudioPostEvent("Play_IronMech_1_ElectroShieldStop");

            
        }

        public override bool Update()
        {
             
            // Keeps the ring centred at half the entity's height above its position. It also turns
            // the ring around its own y axis at a rate set by turnSpeed.
            parrentGameObject.transform.position = (Vector3.up * (sourceEntity.height / 2)) + sourceEntity.cachedTransform.position;
            parrentGameObject.transform.rotation = Quaternion.Lerp(parrentGameObject.transform.rotation, Quaternion.Euler(parrentGameObject.transform.rotation.eulerAngles.x,
                parrentGameObject.transform.rotation.eulerAngles.y + 90,
                parrentGameObject.transform.rotation.eulerAngles.z), Time.deltaTime * GetFloat("turnSpeed"));
            // Also reports true once every piece has been used, even if the base effect is still
            // running.
            return base.Update() || currentShieldCount==0;
        }

    }
}
