/*
 * Shows at most one timed text label per game entity, drawn from a pool of size 3 built from the
 * first child of the "TextOverCharacter" scene object. The m_CurrentItems map ties each entity to
 * its live label. Both release paths remove the entry, return the object to the pool and
 * deactivate it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using SydaVio.Core;

namespace SydaVio.Services
{
	public class TextOverCharacterService : BaseService
	{
		private ObjectPool m_TextItemsPool;
        private Dictionary<GameEntity ,TextOverCharacter> m_CurrentItems = new Dictionary<GameEntity, TextOverCharacter>();

		public TextOverCharacterService() : base()
		{
            m_TextItemsPool = GameObject.Find("TextOverCharacter").AddComponent<ObjectPool>();
            m_TextItemsPool.transform.GetChild(0).gameObject.AddComponent<TextOverCharacter>();
            m_TextItemsPool.Setup(m_TextItemsPool.transform.GetChild(0).gameObject, 3);
        }

        public void Show(GameEntity entity, string message, float timeout)
		{
            // A new message for an entity replaces its old label rather than adding a second one,
            // which also keeps the Add below from throwing on a duplicate key.
            if (m_CurrentItems.ContainsKey(entity))
            {
                Release(m_CurrentItems[entity]);
            }
            var go = m_TextItemsPool.Fetch();
		    go.SetActive(true);
            go.GetComponent<TextOverCharacter>().Setup(this, entity, message, timeout);
            m_CurrentItems.Add(entity, go.GetComponent<TextOverCharacter>());
		}

        public bool IsHaveForEntity(GameEntity entity)
        {
            return m_CurrentItems.ContainsKey(entity);
        }

		public void Release(TextOverCharacter item)
		{
            m_CurrentItems.Remove(item.GetEntity());
            m_TextItemsPool.Release(item.gameObject);
            item.gameObject.SetActive(false);
		}

        public void Release(GameEntity gameEntity)
        {
            if (m_CurrentItems.ContainsKey(gameEntity))
            {
                Release(m_CurrentItems[gameEntity]);
            }
        }
	}
}
