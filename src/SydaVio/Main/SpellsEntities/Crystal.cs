/*
 * Grows a crystal effect over a timeout once Begin arms it, then damages entities around it. Awake
 * caches the child Projector, and Begin stores the source, weapon and size range and sets start.
 * Update then scales the object from 1 to 4 and the projector from minSize to maxSize by elapsed
 * time over timeout. At the end it calls Punch once and hands release to a coroutine.
 */
using System.Collections;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Main.Helpers;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem.Components;

namespace SydaVio.Main.SpellsEntities
{
    public class Crystal : MonoBehaviour
    {
        private bool start;

        private GameEntity sourceEntity;
        private Weapon weapon;

        private float timeout;
        private float currentTimeout;

        private float minSize;
        private float maxSize;

        private Projector projector;

        public void Awake()
        {
            start = false;
            // The Projector must sit on the first child; Begin and Update use it unchecked.
            projector = transform.GetChild(0).GetComponent<Projector>();
        }

        public void Begin(GameEntity gameEntity, Weapon weapon, float minSize, float maxSize, float timeout)
        {
            sourceEntity = gameEntity;
            this.weapon = weapon;

            this.timeout = timeout;
            currentTimeout = 0f;

            projector.orthographicSize = 2f + minSize;

            start = true;
            this.minSize = minSize;
            this.maxSize = maxSize;
        }

        public void Punch()
        {
            // The arc is 360 degrees with radius maxSize, so Vector3.forward does not narrow the
            // hit area.
            GameEntity[] entityes = DamageSenderHelper.GetRangedEntities(sourceEntity, transform.position, Vector3.forward, 360f, 1f, maxSize);

            for (int i = 0; i < entityes.Length; i++)
            {
                var processor = entityes[i].GetComponent<DamageProcessor>();
                if(processor != null)
                {
                    processor.SendDamage(entityes[i], weapon.GetDamageBlock(0, false));
                }
            }
        }

        private IEnumerator StartRelease()
        {
            gameObject.SetActive(false);
            yield return new WaitForSeconds(1);
            GameController.instance.pooler.Release(gameObject);
            DestroyImmediate(this);
        }

        public void Update()
        {
            if(!start)
            {
                return;
            }

            currentTimeout += Time.deltaTime;
            float time = currentTimeout / timeout;
            // Lerp clamps time above 1. For example, with timeout 2 and 1 s elapsed, time is 0.5,
            // giving scale 2.5 and a projector size halfway between minSize and maxSize, plus 2.
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one*4f, time);
            projector.orthographicSize = 2f + Mathf.Lerp(minSize, maxSize, time);

            if (currentTimeout >= timeout)
            {
                // Cleared before Punch, so damage is dealt only once.
                start = false;
                Punch();
                // Started on GameController because StartRelease deactivates this object, which
                // would stop a coroutine that this object owns.
                GameController.instance.StartCoroutine(StartRelease());
            }
        }
    }
}
