using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream;
using SydaVio.Zentevel.WorldStream.Grid;

// Makes and destroys entities. An entity type is a section of the INI table "prefabs"; its copies come from the
// Pooler's pool of that name (TaskLoadCreatePools). inWorld puts an entity in the world tree (GameController.worldTree),
// where queries find it; CreateInWorld and LoadFromStorage also put it in its stream chunk, so the world saves it.
public static class EntityFactory
{
    private static readonly Dictionary<string, Vector3> s_Scales = new Dictionary<string, Vector3>();

    // A copy of the type at the position, in the prefab's scale, active only once loaded; the caller loads it.
    public static BaseEntity CreateNoLoad(string type, Vector3 position, bool inWorld)
    {
        GameController gc = GameController.instance;
        GameObject go = gc != null && gc.pooler != null ? gc.pooler.Fetch(type) : null;
        BaseEntity entity = go != null ? go.GetComponent<BaseEntity>() : null;
        if (entity == null)
        {
            Debug.LogWarning("EntityFactory: can't create " + type);
            if (go != null)
            {
                gc.pooler.Release(go);
            }
            return null;
        }
        if (go.GetComponent<SpaceChunkStorage>() == null)
        {
            go.AddComponent<SpaceChunkStorage>();
        }
        go.name = type;
        go.transform.SetParent(null, false);
        Vector3 scale;
        if (s_Scales.TryGetValue(type, out scale))
        {
            go.transform.localScale = scale;
        }
        else
        {
            s_Scales[type] = go.transform.localScale;
        }
        go.transform.position = position;
        entity.eType = type;
        entity.__isDestroyed = false;
        entity.__inWorld = inWorld;
        GameEntity gameEntity = entity as GameEntity;
        if (inWorld && gameEntity != null && gc.worldTree != null)
        {
            gc.worldTree.Insert(gameEntity);
        }
        return entity;
    }

    // data: keys for the entity's storage, as CreateStorage takes them.
    public static BaseEntity Create(string type, Vector3 position, bool inWorld = true, Hashtable data = null)
    {
        BaseEntity entity = CreateNoLoad(type, position, inWorld);
        if (entity != null)
        {
            SpaceStorage storage = CreateStorage(type, position, data);
            storage.SetScale(entity.transform.localScale);
            entity.Load(storage);
        }
        return entity;
    }

    // Made at the transform, turned as it is and parented to it (a bullet in its place on the weapon).
    public static BaseEntity Create(string type, Transform parent, bool inWorld)
    {
        BaseEntity entity = CreateNoLoad(type, parent.position, inWorld);
        if (entity != null)
        {
            SpaceStorage storage = CreateStorage(type, parent.position, null);
            storage.SetRotation(parent.rotation.eulerAngles);
            storage.SetScale(entity.transform.localScale);
            entity.Load(storage);
            entity.transform.SetParent(parent, true);
        }
        return entity;
    }

    // The saved form of a new entity: the data's keys (they become config values of the entity), its type and a GUID.
    public static SpaceStorage CreateStorage(string type, Vector3 position, Hashtable data, string guid = null)
    {
        SpaceStorage storage = new SpaceStorage();
        if (data != null)
        {
            foreach (DictionaryEntry e in data)
            {
                storage._storage[e.Key] = e.Value;
            }
        }
        storage.SetPosition(position);
        storage.SetString("type", type);
        storage.SetBool("isLua", true);
        if (!string.IsNullOrEmpty(guid))
        {
            storage.SetString("GUID", guid);
        }
        else if (string.IsNullOrEmpty(storage.GetGUID()))
        {
            storage.SetString("GUID", Guid.NewGuid().ToString());
        }
        return storage;
    }

    // A new entity kept by the world stream. onGround puts it on the terrain. Where no chunk is loaded only its storage
    // is registered (it appears when the chunk loads) and the result is null.
    public static BaseEntity CreateInWorld(string type, Vector3 position, Hashtable data = null, bool onGround = false, string guid = null)
    {
        GameController gc = GameController.instance;
        if (onGround && gc != null && gc.worldFacade != null)
        {
            position.y = gc.worldFacade.GetHeight(position);
        }
        SpaceStorage storage = CreateStorage(type, position, data, guid);
        StreamController stream = gc != null ? gc.streamController : null;
        if (stream != null && !stream.IsChunkExists(position))
        {
            stream.RegisterStorage(storage);
            return null;
        }
        BaseEntity entity = CreateNoLoad(type, position, true);
        if (entity == null)
        {
            return null;
        }
        storage.SetScale(entity.transform.localScale);
        entity.Load(storage);
        if (stream != null)
        {
            SpaceChunk chunk = stream.RegisterTransform(entity.transform);
            if (!entity.__isStatic)
            {
                stream.CheckForMigrations(entity.gameObject, chunk);
            }
        }
        return entity;
    }

    // The stream's load callback: the entity saved in the storage, for the chunk that is loading (which adds it).
    public static BaseEntity LoadFromStorage(SpaceStorage storage, SpaceChunk chunk)
    {
        if (storage == null)
        {
            return null;
        }
        BaseEntity entity = CreateNoLoad(storage.GetString("type", ""), storage.GetPosition(), true);
        if (entity == null)
        {
            return null;
        }
        entity.Load(storage);
        StreamController stream = GameController.instance.streamController;
        if (stream != null)
        {
            stream.AddHash(entity.GUID, entity.gameObject);
            if (!entity.__isStatic && chunk != null)
            {
                stream.CheckForMigrations(entity.gameObject, chunk);
            }
        }
        return entity;
    }

    // Takes the entity out of the world and back to its pool. isUnload: its chunk is unloading and has saved it,
    // so its storage stays registered; otherwise the entity is gone from the world for good.
    public static void Destroy(GameObject go, bool isUnload = false)
    {
        Destroy(go == null ? null : go.GetComponent<BaseEntity>(), isUnload);
    }

    public static void Destroy(BaseEntity entity, bool isUnload = false)
    {
        if (entity == null || entity.__isDestroyed)
        {
            return;
        }
        entity.__isDestroyed = true;
        entity.PreDestroy();
        GameObject go = entity.gameObject;
        GameController gc = GameController.instance;
        if (gc != null && gc.streamController != null)
        {
            gc.streamController.UncheckForMigrations(go);
            gc.streamController.RemoveFromChunk(go, isUnload);
        }
        SpaceChunkStorage chunkStorage = go.GetComponent<SpaceChunkStorage>();
        if (chunkStorage != null)
        {
            chunkStorage.currentChunk = null;
        }
        GameEntity gameEntity = entity as GameEntity;
        if (gameEntity != null && gc != null && gc.worldTree != null)
        {
            gc.worldTree.Remove(gameEntity);
        }
        entity.__inWorld = false;
        if (gc != null && gc.pooler != null)
        {
            gc.pooler.Release(go);
        }
        else
        {
            UnityEngine.Object.Destroy(go);
        }
        if (go != null)
        {
            go.SetActive(false);
        }
    }
}
