/*
 * Keeps a set of pet entities outside the world stream, always visible, and pulls them back to the
 * player when they stray. Every maxUpdateInterval seconds, Update moves any pet more than
 * maxDistance from the player on the horizontal plane to a free place near the player. RegisterPet
 * takes an entity out of the stream, saving its live state if it is loaded, and recreates it under
 * the service; DeregisterPet recreates it in the stream under its saved GUID. Serialize stores
 * each pet's SpaceStorage under "petteleporting", and Deserialize hands those records to the
 * constructor so that OnServiceStart can recreate the pets.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using SydaVio;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;


class PetTeleportingService : BaseService
{
    public const float maxDistance = 50.0f;
    public List<GameEntity> entities = new List<GameEntity>();
    /// <summary>
    /// Countdown in seconds; starting at 0 makes the first Update run the distance check at once.
    /// </summary>
    public float updateInterval = 0;
    public float maxUpdateInterval = 3f;
    /// <summary>
    /// Saved pet records, used only when the service starts.
    /// </summary>
    SpaceStorage[] storages = new SydaVio.Zentevel.WorldStream.Grid.SpaceStorage[0];

    public PetTeleportingService()
    {
    }

    //Konsrukctor ot deserialize
    public PetTeleportingService(SpaceStorage[] deserializedStorages)
    {
        // Missing saved data gives an empty array, so OnServiceStart creates no pets.
        this.storages = deserializedStorages ?? new SpaceStorage[0];
    }

    public override void OnServiceStart()
    {
        base.OnServiceStart();

        foreach (var storage in this.storages)
        {
            // Each pet is rebuilt from the "type" string and the position written by Serialize.
            GameEntity pet = EntityFactory.Create(storage.GetString("type", ""), storage.GetPosition(), true) as GameEntity;
            pet.SetAlwaysVisible(true);
            this.entities.Add(pet);
        }
    }

    public override bool NeedUpdate()
    {
        return true;
    }

    public override void Update()
    {
        base.Update();

        updateInterval -= Time.deltaTime;

        if (updateInterval < 0)
        {
            foreach (GameEntity entity in entities)
            {
                Vector3 pos1 = entity.cachedTransform.position;
                Vector3 pos2 = GameController.instance.playerEntity.cachedTransform.position;
                // Heights are zeroed so that only horizontal distance counts; e.g. a pet at
                // (30,5,40) and the player at (0,0,0) are exactly 50 apart, which is not over the
                // limit, so the pet stays.
                pos1.y = 0;
                pos2.y = 0;
                if (Vector3.Distance(pos1, pos2) > maxDistance)
                {
                    // The free place is searched around the player's full position, including its
                    // height.
                    entity.cachedTransform.position = GameController.instance.worldTree.GetFreePlace(GameController.instance.playerEntity.cachedTransform.position, 1, 10, 10, 0);
                }
            }
            // Resetting here limits the check to once per maxUpdateInterval (3 seconds by
            // default), not every frame.
            updateInterval = maxUpdateInterval;
        }
    }


    /// <summary>
    /// Recreates entity based on new GUID for it
    /// </summary>
    /// <param name="guid"></param>
    public void RegisterPet(string guid)
    {
        // A GUID unknown to the stream controller leaves everything unchanged.
        if (GameController.instance.streamController.IsGuidExists(guid))
        {
            SpaceStorage storage = new SpaceStorage();
            bool isDestroyed = false;

            // A loaded object's live state is saved into a fresh storage, named by its object
            // name, and the object is then destroyed.
            if(GameController.instance.streamController.IsGuidLoaded(guid))
            {
                GameObject entityReady = GameController.instance.streamController.GetObjectByGUID(guid);
                storage.SetString("type", entityReady.name);
                entityReady.GetGameEntity().Save(storage);
                EntityFactory.Destroy(entityReady.GetGameEntity(), false);
                isDestroyed = true;
            }

            SpaceStorage spaceStorage = GameController.instance.streamController.GetStorageByGUID(guid);
            // If the object was not loaded, the stream's stored record is used as it is.
            if (!isDestroyed)
                storage = spaceStorage;

            // The stream record is removed in both cases, so the pet is not streamed back in as a
            // second copy.
            if (spaceStorage != null)
            {
                GameController.instance.streamController.RemoveStorage(spaceStorage);
            }


            GameEntity pet = EntityFactory.Create(storage.GetString("type", ""), storage.GetPosition(), true) as GameEntity;
            pet.SetAlwaysVisible(true);
            this.entities.Add(pet);
        }
    }

    public void DeregisterPet(string guid)
    {
        foreach (GameEntity p in entities)
        {
            if (p.GUID == guid)
            {
                SpaceStorage st = new SpaceStorage();
                p.Save(st);
                st.SetString("type", p.name);
                EntityFactory.Destroy(p, false);
                // Passing the saved GUID keeps the pet's identity when it goes back into the world
                // stream.
                EntityFactory.CreateInWorld(st.GetString("type", ""), st.GetPosition(), st._storage, true, st.GetGuid());
                // Removing during the foreach is only allowed because the break follows at once;
                // carrying on would make the enumerator throw.
                entities.Remove(p);
                break;
            }
        }
    }

    public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
    {
        base.Serialize(directory, data, dtWorld);

        List<SpaceStorage> ents = new List<SpaceStorage>();
        //We save every entity as SpaceStorage
        foreach(GameEntity ge in this.entities)
        {
            SpaceStorage st = new SpaceStorage();
            ge.Save(st);
            st.SetString("type", ge.name);
            ents.Add(st);
        }
        // This key must match the one read in Deserialize.
        data["petteleporting"] = ents.ToArray();
    }

    public static PetTeleportingService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
    {
        // The as cast yields null when the key is missing, and the constructor turns that into an
        // empty array.
        SpaceStorage[] sts = data["petteleporting"] as SpaceStorage[];
        PetTeleportingService srv = new PetTeleportingService(sts);
        return srv;
    }
}
