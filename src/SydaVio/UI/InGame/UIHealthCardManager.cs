/*
 * Owns the health cards shown over enemies. It keeps a pool of cards built from the first child, a
 * pool of effect icon images from the "EffectCardsImages" object, and a list of active cards
 * searched by target. GetCard reuses the first active card for a target or fetches and attaches a
 * new one. Cards return through ReleaseCard, which both cards and HideCard call. Each frame,
 * hovering an attackable enemy that has no card creates one with a timeout of at least 0.5 s.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Entities.Enemies;
using SydaVio.Services;
using SydaVio.Entities.Camera;
using SydaVio.Helpers;
using SydaVio.Core;

namespace SydaVio.UI.InGame
{
    public class UIHealthCardManager : MonoBehaviourService
    {
        ObjectPool _pool;
        public GameObject _cardPrefab;

        /// <summary>
        /// Cards currently attached to targets. Every lookup by target scans this list.
        /// </summary>
        private List<UIHealthCard> activeCards;

        public ObjectPool effectImagePool;

        public void Awake()
        {
            // Setup variables
            activeCards = new List<UIHealthCard>();

            // Get card prefab
            _cardPrefab = transform.GetChild(0).gameObject;
            // The card component is added before the template goes to the pool, so the fetched
            // objects can be read with GetComponent<UIHealthCard>.
            _cardPrefab.AddComponent<UIHealthCard>();

            // Initialize pool
            _pool = gameObject.AddComponent<ObjectPool>();
            _pool.Setup(_cardPrefab, 10);
            // The template itself is hidden so it never shows as a card.
            _cardPrefab.SetActive(false);
            
            effectImagePool = GameObject.Find("EffectCardsImages").AddComponent<ObjectPool>();
            effectImagePool.Setup(effectImagePool.transform.GetChild(0).gameObject, 10);
        }

        public UIHealthCard GetCard(GameEntity target)
        {            
            // Search for existing card
            UIHealthCard card = null;
            var cards = activeCards.Where(x => x.GetTarget() == target).ToArray();
            if (cards.Length > 0)
            {
                // If card already exits simply reset the timeout
                card = cards[0];
                // An existing card is kept and its timeout is raised to at least 10 s, so repeated
                // requests keep it alive.
                card.ResetTimeout(10f);
            }
            if (card == null)
            {
                // Else instantiate a new UI card
                card = _pool.Fetch().GetComponent<UIHealthCard>();
                card.AttachTarget(target);

                // Add to activeCards
                activeCards.Add(card);
            }
            return card;            
        }

        public void HideCard(GameEntity target)
        {
            // Search for existing card
            UIHealthCard card = null;
            var cards = activeCards.Where(x => x.GetTarget() == target).ToArray();
            if (cards.Length > 0)
            {
                // If card already exits simply reset the timeout
                card = cards[0];
                card.ResetTimeout(10f);
            }

            // mark for deletion
            if (card != null)
            {
                // The card is removed from the active list and pooled right away, without waiting
                // for its timeout.
                ReleaseCard(card.gameObject);
            }
        }

        public void ReleaseCard(GameObject card)
        {
            // The card leaves the active list before it goes back to the pool, so target lookups
            // stop finding it.
            activeCards.Remove(card.GetComponent<UIHealthCard>());
            _pool.Release(card);
        }

        public bool IsHaveCardForTarget(GameEntity target)
        {
            UIHealthCard card = null;
            var cards = activeCards.Where(x => x.GetTarget() == target).ToArray();
            if (cards.Length > 0)
            {
                card = cards[0];
            }
            return card != null;
        }

        public GameObject FetchEffect()
        {
            var effect = effectImagePool.Fetch();
            // Effect images are shown and hidden through their CanvasRenderer alpha. Fetching sets
            // alpha 1 and releasing sets alpha 0.
            effect.GetComponent<CanvasRenderer>().SetAlpha(1f);
            return effect;
        }

        public void ReleaseEffect(GameObject effect)
        {
            effect.GetComponent<CanvasRenderer>().SetAlpha(0f);

            effectImagePool.Release(effect);
        }

        public void AddEffect(string effectName, GameEntity target)
        {
            AddEffect(effectName, effectName, target);
        }

        public void AddEffect(string effectName, string imagename, GameEntity target)
        {
            // Adding an effect creates a card if the target has none. A card with effects is never
            // timed out by its own countdown.
            GetCard(target).AddEffect(effectName, imagename);
        }

        public void RemoveEffect(string effectName, GameEntity target)
        {
            // The check comes first, so removing an effect never creates a card just to remove
            // from it.
            if(IsHaveCardForTarget(target))
                GetCard(target).RemoveEffect(effectName);
        }

        public override void Update()
        {
            var target = GameController.Service<CursorTarget>().GetCurrentTarget();
            // Only enemy entities that pass the attackable check get a hover card.
            if(target != null && target is EnemyEntity && InteractionHelper.IsAttackable(target))
            {
                // A newly created card gets a timeout of at least 0.5 s, so it disappears soon
                // after the cursor leaves the enemy.
                if(!IsHaveCardForTarget(target))
                    GetCard(target).ResetTimeout(0.5f);
            }
        }
    }
}
