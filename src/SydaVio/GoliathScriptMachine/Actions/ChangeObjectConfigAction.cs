/*
 * Script node that writes paired "storageKey" and "storageData" values onto the object named by
 * "guid". A loaded entity gets them in its config. An unloaded one has them written into its
 * stream storage, and also into the storage's "_sv" hashtable when that exists. The key
 * "isAttackable" is also mirrored: loaded environment entities get a SetAttackableFlag message,
 * and storage gets an "etc_attackable" entry.
 */
using System;
using UnityEngine;
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream;
using System.Linq;
using SydaVio.Entities;
using System.Collections;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class ChangeObjectConfigAction : QuestPackNode
    {
        public override void Do()
        {
            var guid = this.GetValueMeta("guid") as string;
            var storageKeys = this.GetArrayValueMeta("storageKey").Select(x=>x as string).ToArray();
            var storageData = this.GetArrayValueMeta("storageData").Select(x=>x as string).ToArray();

            // An empty guid becomes a fresh one that does not exist in the stream, so the node
            // then changes nothing.
            if(string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
            }

            if(GameController.instance.streamController.IsGuidExists(guid))
            {
                if(GameController.instance.streamController.IsGuidLoaded(guid))
                {
                    //process running entity
                    GameEntity entity = GameController
                        .instance.streamController.GetObjectByGUID(guid).GetGameEntity();

                    if (entity != null)
                    {
                        // Keys and data pair by index, so the data list must be at least as long
                        // as the key list.
                        for(int i=0; i < storageKeys.Length; i++)
                        {
                            if(storageKeys[i] == "isAttackable")
                            {
                                if(entity is EnviromentEntity)
                                {
                                    // Sent without requiring a receiver, so entities lacking the
                                    // handler skip it; the config value is still set below.
                                    entity.SendMessage("SetAttackableFlag", storageData[i], SendMessageOptions.DontRequireReceiver);

                                }
                            }

                            entity.config.Set<string>(storageKeys[i], storageData[i]);
                        }
                    }
                } else
                {
                    //process storage entity
                    var storage = GameController.instance.streamController.GetStorageByGUID(guid);
                    // May be null; writes to it are then skipped and only the storage itself is
                    // updated.
                    var _sv = storage.GetObject("_sv") as Hashtable;

                    for (int i = 0; i < storageKeys.Length; i++)
                    {
                        storage.SetObject(storageKeys[i], storageData[i]);

                        if (storageKeys[i] == "isAttackable")
                        {
                            storage.SetObject("etc_attackable", storageData[i]);
                            if (_sv != null)
                            {
                                _sv["etc_attackable"] = storageData[i];
                            }
                        }

                        if (_sv != null)
                        {
                            _sv[storageKeys[i]] = storageData[i];
                        }
                    }                    
                }
            }
        }
    }
}
