/*
 * Streams a world of square chunks around a set of target transforms. Each frame it queues the
 * load of one missing chunk near a target or the unload of one chunk that no target is near, then
 * runs queued tasks within a time budget. Live chunks are pooled and indexed by a 3D map, while
 * the grid holds the saved storage data for every cell. Loaded objects and saved storages are
 * indexed by GUID in two dictionaries and mirrored in the tag database, so lookups, searches and
 * teleports work whether or not an object's chunk is loaded. Registered callbacks turn storage
 * into GameObjects and back, and watched objects are checked for chunk changes every frame. Awake
 * must run before any other call, since it creates every collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Zentevel.WorldStream.Loader;
using SydaVio.Zentevel.WorldStream.Utils;

namespace SydaVio.Zentevel.WorldStream
{
    public class StreamController : MonoBehaviour
    {
        /// <summary>
        /// Width of one chunk in world units. World positions are divided by it and floored to get
        /// a chunk cell, so with 20 a position x of 45 falls in cell 2.
        /// </summary>
        public float tileSize = 20;
        /// <summary>
        /// Streaming radius in chunks. It sets both the square scanned around each target and the
        /// distance used to load and unload.
        /// </summary>
        public int streamRadius = 3;
        /// <summary>
        /// World size in chunk cells. The grid, the chunk map and the query scans are all sized
        /// from these three values.
        /// </summary>
        public int worldWidth = 100;
        public int worldHeight = 1;
        public int worldDepth = 100;
        /// <summary>
        /// Time budget in milliseconds handed to the loader queue each frame.
        /// </summary>
        public int maxMillisecondsPerFrame = 5;

        /// <summary>
        /// Holds the saved storage data for every cell, whether its chunk is loaded or not; Load
        /// replaces it.
        /// </summary>
        public SpaceGrid grid;

        private SpaceLoaderQueue _loader;
        /// <summary>
        /// Chunks currently created, whether loaded or still loading; the unload scan walks this
        /// list.
        /// </summary>
        private List<SpaceChunk> _chunks;
        private List<Transform> _targetTransforms;
        /// <summary>
        /// Chunk per cell, null for cells that have no chunk; IsChunkExists and GetChunk read it.
        /// </summary>
        private GenericMap3D<SpaceChunk> _hashMap;
        private ClassPool<SpaceChunk> _chunkPool;

        private Dictionary<string, int> visibleObjects = new Dictionary<string, int>();
        private static readonly int VIEW_ID = 990;


        // this objects would be unloaded without saving, when player go out of their corresponding chunks
        // we need to save their data on migration between chunks



        private struct sMigrationData
        {
            public GameObject obj;
            public SpaceChunk chunk;
            public sMigrationData(GameObject obj, SpaceChunk chunk)
            {
                this.obj = obj;
                this.chunk = chunk;
            }
        }
        /// <summary>
        /// Objects watched for chunk changes, each paired with the chunk it was last seen in.
        /// </summary>
        private List<sMigrationData> _migrationData;
        /// <summary>
        /// Entries to drop after the current migration pass, collected so the main loop's indices
        /// stay valid.
        /// </summary>
        private List<sMigrationData> _migrationDataCurrent;







        // cached storage for all loaded objects
        // hashtable, it was used for acquire link between game object and storage AnimalModelStorage, TreeModelStorage, etc.
        private Dictionary<string, GameObject> _hashLoaded;
        /// <summary>
        /// Saved storages by GUID. Nothing stops a GUID from being in this and in _hashLoaded at
        /// the same time.
        /// </summary>
        private Dictionary<string, SpaceStorage> _hashStorages;

        /// <summary>
        /// Mirrors every entity added through AddHash or Load and removed through the RemoveHash
        /// methods.
        /// </summary>
        public TagDatabase tagDatabase;



        /// <summary>
        /// Creates all collections from the inspector values. With streamRadius 3 the chunk pool
        /// starts with 3*3*3*8 = 216 chunks and grows on demand past that.
        /// </summary>
        public void Awake()
        {
        
            grid = new SpaceGrid(this, worldWidth, worldHeight, worldDepth);


            _chunks = new List<SpaceChunk>();
            _targetTransforms = new List<Transform>();
            _loader = new SpaceLoaderQueue();



            _hashMap = new GenericMap3D<SpaceChunk>(worldWidth, worldHeight, worldDepth);
            _chunkPool = new ClassPool<SpaceChunk>(streamRadius * streamRadius * streamRadius * 2 * 2 * 2);


            _migrationData = new List<sMigrationData>();
            _migrationDataCurrent = new List<sMigrationData>();


            _hashLoaded = new Dictionary<string, GameObject>();
            _hashStorages = new Dictionary<string, SpaceStorage>();


            tagDatabase = new TagDatabase();


          

        }


        /// <summary>
        /// Lists storage GUIDs first, then loaded ones; a GUID present in both dictionaries appears
        /// twice.
        /// </summary>
        public List<string> GetAllGuids()
        {
            var list = new List<string>();
            foreach (var i in _hashStorages)
            {
                list.Add(i.Key);
            }
            foreach (var i in _hashLoaded)
            {
                list.Add(i.Key);
            }

            return list;
        }




        /// <summary>
        /// The storage goes into the tag database before the duplicate check. A GUID that is
        /// already present has its storage replaced without any warning, unlike in the GameObject
        /// overload.
        /// </summary>
        public void AddHash(string guid, SpaceStorage storage)
        {

        
            tagDatabase.AddEntity(storage);
            if (_hashStorages.ContainsKey(guid))
            {
                // incorrect, conflicted guid
                _hashStorages[guid] = storage;
            }
            else
            {
                _hashStorages.Add(guid, storage);
            }
            
            

        }


        /// <summary>
        /// Works like the storage overload, but a duplicate GUID logs a warning naming both objects
        /// before the new one replaces the old.
        /// </summary>
        public void AddHash(string guid, GameObject obj)
        {
            tagDatabase.AddEntity(obj);
            if (_hashLoaded.ContainsKey(guid))
            {
                // incorrect, conflicted guid
                Debug.LogWarning("Already contains guid: "  + guid  + " for " + _hashLoaded[guid].name + " replaced by: "  + obj.name);
                _hashLoaded[guid] = obj;
             
                
            }
            else
            {
                _hashLoaded.Add(guid, obj);
            }
            
            
        }


        /// <summary>
        /// Takes the storage out of the tag database and the index; an unknown GUID changes
        /// nothing.
        /// </summary>
        public void RemoveHashStorage(string guid)
        {
            if (_hashStorages.ContainsKey(guid))
            {
                tagDatabase.RemoveEntity(_hashStorages[guid]);
            }
            _hashStorages.Remove(guid);
        }


        /// <summary>
        /// Same for live objects; in this class it runs when an object leaves its chunk or is
        /// removed from one.
        /// </summary>
        public void RemoveHashGameObject(string guid)
        {
            if (_hashLoaded.ContainsKey(guid))
            {
                tagDatabase.RemoveEntity( _hashLoaded[guid] );
            }
            _hashLoaded.Remove(guid);
        }


        /// <summary>
        /// Returns the GameObject name for a loaded GUID, otherwise the storage's "type" string
        /// with an empty default. Returns null for an unknown, null or empty GUID.
        /// </summary>
        public string GetEntityTypeByGuid(string guid)
        {
            if (IsGuidExists(guid))
            {
                if (IsGuidLoaded(guid))  return GetObjectByGUID(guid).name;
                else return  GetStorageByGUID(guid).GetString("type", "");
            }
            return null;

        }

    



        /// <summary>
        /// Null or empty GUIDs count as absent.
        /// </summary>
        public bool IsGuidExists(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return false;
            return _hashLoaded.ContainsKey(guid) || _hashStorages.ContainsKey(guid);
        }


        public bool IsGuidLoaded(string guid)
        {
            if(string.IsNullOrEmpty(guid)) return false;

            return _hashLoaded.ContainsKey(guid);
        }


        /// <summary>
        /// The GUID must not be null: there is no null test here, and Dictionary.ContainsKey throws
        /// on a null key.
        /// </summary>
        public GameObject GetObjectByGUID(string guid)
        {

            if (_hashLoaded.ContainsKey(guid))
            {

                return _hashLoaded[guid];
            } 
                   
            return null;
        }


      


        public SpaceStorage GetStorageByGUID(string guid)
        {
            if(string.IsNullOrEmpty(guid)) return null;

            if (_hashStorages.ContainsKey(guid))
            {

                return _hashStorages[guid];
            }
              
           
            
            
            return null;
        }



        /// <summary>
        /// Runs all pending streaming work first so that no load or unload task is still queued. It
        /// then writes live objects back into the grid before storing the grid map and the storage
        /// index under fixed keys.
        /// </summary>
        public void Save( Hashtable dt )
        {
            ProcessTasksSync();
            
            SyncDataToGrid();
            dt.Add("stream_grid", grid.GetMap());
            dt.Add("stream_hashstorages", _hashStorages);

     

          
           
        }




        /// <summary>
        /// Rebuilds the grid from the map saved under "stream_grid". Every non-null storage goes
        /// into the tag database, but only those with a non-empty "GUID" string are indexed. For a
        /// duplicate GUID the storage found first, scanning x, then y, then z, is kept and a
        /// warning is logged.
        /// </summary>
        public void Load(Hashtable dt)
        {
           

            var map = (SpaceDataMap)dt["stream_grid"];
      

            grid = new SpaceGrid(this, map);
            for (int x = 0; x < map.width; x++)
            {
                for (int y = 0; y < map.height; y++)
                {
                    for (int z = 0; z < map.depth; z++)
                    {
                        var space = map.GetCell(x, y, z);
                        if (space != null)
                        {
                            foreach (SpaceStorage t in space.storages)
                            {
                                if (t != null)
                                {

                                    tagDatabase.AddEntity(t);

                                    string guid = t.GetString("GUID", "");

                                    if (!string.IsNullOrEmpty(guid))
                                    {

                                        if (!_hashStorages.ContainsKey(guid))
                                        {
                                            _hashStorages.Add(guid, t);
                                        }
                                        else
                                        {

                                            Debug.LogWarning(guid + " IS NOT UNIQUE");
                                        }
                                      
                                    }

                                  
                                }
                            }
                           
                        }
                    }
                }
            }



        
        }

        public void WriteSpaceDataToFile()
        {
       
        }


        public void ReadSpaceDataFromFile()
        {
        
        }






        /// <summary>
        /// Load callbacks build a GameObject for a storage inside a given chunk, and save callbacks
        /// turn a live object back into storage. Load tasks, unload tasks, migrations,
        /// SyncDataToGrid and teleports all call through these.
        /// </summary>
        public delegate GameObject StreamLoadCallback(ISpaceStorage storage, SpaceChunk chunk);
        public delegate ISpaceStorage StreamSaveCallback(GameObject obj);


        public StreamLoadCallback _loadCallback;
        public StreamSaveCallback saveCallback;


      

        public void RegisterLoadCallback(StreamLoadCallback loadCallback)
        {
            _loadCallback = loadCallback;
        }


        public void RegisterSaveCallback(StreamSaveCallback saveCallback)
        {
            this.saveCallback = saveCallback;
        }


        /// <summary>
        /// Each target keeps chunks streamed around its position; with no targets Update skips the
        /// chunk scan entirely.
        /// </summary>
        public void AddTargetTransform(Transform t)
        {
            _targetTransforms.Add(t);
        }

        public void RemoveTargetTransform(Transform t)
        {
            _targetTransforms.Remove(t);
        }


        /// <summary>
        /// Objects listed here are checked every frame and moved between chunks by
        /// ProcessMigrationData.
        /// </summary>
        public void CheckForMigrations(GameObject obj, SpaceChunk chunk)
        {
            _migrationData.Add(new sMigrationData(obj, chunk));
        }

        /// <summary>
        /// Removes only the first entry found for the object.
        /// </summary>
        public void UncheckForMigrations(GameObject obj)
        {
            for (int i = 0; i < _migrationData.Count; i++)
            {
                if (_migrationData[i].obj == obj)
                {
                    _migrationData.RemoveAt(i);
                    
                    return ;
                }
            }
        }

       




        /// <summary>
        /// In each frame at most one chunk load or unload is queued, then migrations are handled,
        /// then queued tasks run within maxMillisecondsPerFrame.
        /// </summary>
        public void Update()
        {
            if (_targetTransforms.Count > 0)
            {
                ProcessTargetTransforms();
            }

            ProcessMigrationData();

                 

            _loader.ProcessTasks(maxMillisecondsPerFrame);

        
          
        }

        /// <summary>
        /// Moves the transform, then streams synchronously around the new spot. Passing x and z
        /// makes that area load even if the transform is not a target. The casts truncate toward
        /// zero.
        /// </summary>
        public void TeleportTargetTransform(Transform t, float x, float y, float z)
        {
            t.position = new Vector3(x, y, z);
            ProcessTasksSync((int) x, (int) z);
        }




        /// <summary>
        /// Repeats the chunk scan until it queues nothing more, then runs every queued task. Chunks
        /// are handled around the targets, and also around x, z unless both are 0. An exception in
        /// the scan is logged, and the queued tasks still run.
        /// </summary>
        public void ProcessTasksSync(int x = 0, int z = 0)
        {
            try
            {
                while (ProcessTargetTransforms(x, z))
                {

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + " " + e.StackTrace);
            }
            
            _loader.ProcessTasksSync();
        }

        private void ProcessMigrationData()
        {
            for (int i = 0; i < _migrationData.Count; i++)
            {

                var obj = _migrationData[i].obj;
                var oldChunk = _migrationData[i].chunk;


                // An object's chunk is its position divided by tileSize and floored, with y forced
                // to 0. With tileSize 20, (45, 3, 19) gives (2, 0, 0).
                var newChunkPosition = IntVector3.CreateFromVector3((obj.transform.position / tileSize));
                newChunkPosition.y = 0;

                // Once the object has left its chunk, both of its GUID entries are dropped. The
                // object then either joins the loaded destination chunk, or it is saved to storage
                // in the grid and scheduled to leave the watch list.
                if (!newChunkPosition.Equals(oldChunk.position))
                {
                    oldChunk.RemoveObject(obj);

                    var guid = obj.GetComponent<IGuid>().GetGUID();
                    RemoveHashGameObject(guid);
                    RemoveHashStorage(guid);

                    var chunk = GetChunk(newChunkPosition.x, newChunkPosition.y, newChunkPosition.z);
                    if (chunk != null)
                    {
                        chunk.AddObject(obj);
                        AddHash(guid, obj);
                        // sMigrationData is a struct, so the list element is copied, changed and
                        // written back; changing only the copy would leave the stored chunk
                        // unchanged.
                        var r = _migrationData[i];
                        r.chunk = chunk;
                        _migrationData[i] = r;
                    }
                    else
                    {

                        var storage = saveCallback(obj);
                        RegisterStorage(storage);

                        // destroy but not in this iteration
                        _migrationDataCurrent.Add(_migrationData[i]);
                    }

                }

         
            }

            // Runs after the main loop so that removing entries does not shift the indices that
            // loop walks. SendMessage ignores objects that have no OnChunkDestroyed method.
            for (int i = 0; i < _migrationDataCurrent.Count; i++)
            {
                // pre-destroy message

                _migrationDataCurrent[i].obj.SendMessage("OnChunkDestroyed", SendMessageOptions.DontRequireReceiver);
                _migrationData.Remove(_migrationDataCurrent[i]);
            }

            _migrationDataCurrent.Clear();

        }




        /// <summary>
        /// Returns true after queuing exactly one task, one chunk load or one chunk unload, and
        /// false when there is nothing to do; callers loop on it for a full update. fx and fz add
        /// an extra target point in world units, which is skipped when both are 0.
        /// </summary>
        private bool ProcessTargetTransforms(int fx = 0, int fz = 0)
        {
            
            IntVector3[] arr;
            

            if (fx == 0 && fz == 0)
            {
                arr = new IntVector3[_targetTransforms.Count];
            }
            else
            {
                arr = new IntVector3[_targetTransforms.Count + 1];
                // The extra point is turned into a cell the same way as the targets; for example
                // fx 45 with tileSize 20 gives cell x 2.
                arr[_targetTransforms.Count] = new IntVector3(Mathf.FloorToInt(fx / tileSize),0 , Mathf.FloorToInt(fz / tileSize));
            }


            for (int i = 0; i < _targetTransforms.Count; i++)
            {
                Vector3 vec = _targetTransforms[i].position / tileSize;
                arr[i] = IntVector3.CreateFromVector3(vec);
            }


            // Load and unload share this distance, measured in cells. With streamRadius 3 it is
            // about 4.24. From a target at (10, 0, 10), the cell (13, 0, 12) at about 3.61 loads,
            // while the corner (13, 0, 13) at exactly 4.24 does not.
            float maxDistance = streamRadius * Mathf.Sqrt(2);

            for (int i = 0; i < arr.Length; i++)
            {
                IntVector3 tv = arr[i];
                Vector3 pos = new Vector3(tv.x, tv.y, tv.z);

                // Scans a square of side 2*streamRadius+1 around the target, with y fixed at 0.
                // Only x from 1 to worldWidth-1 and z from 1 to worldDepth-1 are considered.
                for (int x = tv.x - streamRadius; x < tv.x + streamRadius + 1; x++)
                {
                    if (x <= 0 || x >= worldWidth) continue;

                    int y = 0;

                    for (int z = tv.z - streamRadius; z < tv.z + streamRadius + 1; z++)
                    {
                        if (z <= 0 || z >= worldDepth) continue;

                        float distance = Vector3.Distance(pos, new Vector3(x, y, z));



                        if (distance < maxDistance)
                        {

                            if (!IsChunkExists(x, y, z))
                            {

                                // Pooled chunks are reused, so Clear resets their previous
                                // contents before the chunk is placed in the map and list. The
                                // load task then fills it from the grid data for that cell.
                                var chunk = _chunkPool.Fetch();
                                chunk.Clear();

                                chunk.position.x = x;
                                chunk.position.y = y;
                                chunk.position.z = z;
                                _hashMap.SetCell(x, y, z, chunk);
                                _chunks.Add(chunk);


                                _loader.AddTask(new SpaceLoaderTaskLoad(this,  _loadCallback, chunk, grid.GetSpaceData(x, y, z)));


                                // Returning right after one load limits each call, and so each
                                // Update, to a single new chunk.
                                return true;
                            }

                        }


                    }
                }


            }


            // A chunk is unloaded when no target, the extra point included, is closer than
            // maxDistance. withinAny stays true only in that case, and it ends the inner loop as
            // soon as a near target is found.
            for (int z = 0; z < _chunks.Count; z++)
            {

                var withinAny = true;
                for (var i = 0; i < arr.Length  && withinAny; i++)
                {

                    IntVector3 tv = arr[i];
                    tv.y = 0;
                    var target = new Vector3(tv.x, tv.y, tv.z);
                    var distance = Vector3.Distance(target, _chunks[z].position.ToVector3());


                    if (distance < maxDistance)
                    {
                        withinAny = false;
                    }
                }

                if (withinAny)
                {
                   
                    // The unload task gets the chunk's grid data to save into. The chunk leaves
                    // the map and list at once, and returning right after RemoveAt keeps the loop
                    // from walking shifted indices.
                    _loader.AddTask(new SpaceLoaderTaskUnload(this, saveCallback, _chunks[z], grid.GetSpaceData(_chunks[z].position)));



                    _hashMap.SetCell(_chunks[z].position.x, _chunks[z].position.y, _chunks[z].position.z, null);
                    _chunks.RemoveAt(z);

                    return true;
                }

            }


            return false;


        }



        /// <summary>
        /// Targets are cleared first so that later scans cannot reload chunks. The list is walked
        /// backwards so RemoveAt does not skip entries, and the final synchronous run finishes
        /// every unload before returning.
        /// </summary>
        public void StopAndUnload()
        {
            _targetTransforms.Clear();

            for (int z = _chunks.Count - 1; z >= 0; z--)
            {

               

                _loader.AddTask(new SpaceLoaderTaskUnload(this, saveCallback, _chunks[z], grid.GetSpaceData(_chunks[z].position)));



                _hashMap.SetCell(_chunks[z].position.x, _chunks[z].position.y, _chunks[z].position.z, null);
                _chunks.RemoveAt(z);

            }

            ProcessTasksSync();
        }




        /// <summary>
        /// Only loaded chunks are written, so a chunk whose load has not finished leaves its grid
        /// data untouched. Each written cell is cleared and refilled from the chunk's current
        /// objects through saveCallback.
        /// </summary>
        public void SyncDataToGrid()
        {
            foreach (var chunk in _chunks)
            {
                if (chunk.IsLoaded())
                {
                    var data = grid.GetSpaceData(chunk.position);
                    data.Clear();
                    foreach (var obj in chunk.objects)
                    {
                        var storage = saveCallback.Invoke(obj);
                        data.AddStorage(storage);
                    }
                }
            }
        }




        private bool IsChunkExists(int x, int y, int z)
        {
            bool exists = _hashMap.GetCell(x, y, z) != null;

            return exists;
        }

        private SpaceChunk GetChunk(int x, int y, int z)
        {
            return  _hashMap.GetCell(x, y, z);
        }


        /// <summary>
        /// Indexes the storage by GUID and hands it to the grid. The cast gives null for an
        /// ISpaceStorage that is not a SpaceStorage, and the index then holds null for that GUID.
        /// </summary>
        public void RegisterStorage(ISpaceStorage storage)
        {


            AddHash(storage.GetGUID(), storage as SpaceStorage);


            grid.RegisterStorage(storage);


        }


        /// <summary>
        /// Turns a world position into its cell the same way migrations do, with y forced to 0.
        /// </summary>
        public bool IsChunkExists(Vector3 position)
        {
            IntVector3 chunkPos = IntVector3.CreateFromVector3(position / tileSize);
            chunkPos.y = 0;
            return IsChunkExists(chunkPos.x, chunkPos.y, chunkPos.z);
        }

        /// <summary>
        /// Adds the transform's object to the chunk at its position and indexes it by GUID. A chunk
        /// must already exist in that cell, since GetChunk returns null otherwise, and the object
        /// needs an IGuid component.
        /// </summary>
        public SpaceChunk RegisterTransform(Transform transform)
        {




            IntVector3 chunkPos = IntVector3.CreateFromVector3(transform.position / tileSize);
            chunkPos.y = 0;
            SpaceChunk chunk = GetChunk(chunkPos.x, chunkPos.y, chunkPos.z);

            chunk.AddObject(transform.gameObject);

            AddHash(transform.GetComponent<IGuid>().GetGUID(), transform.gameObject);


            return chunk;

        }

        /// <summary>
        /// Returns the chunk to the pool so a later load can reuse it.
        /// </summary>
        internal void ReleaseChunk(SpaceChunk chunk)
        {
            _chunkPool.Release(chunk);
        }


        // when loaded objects unloaded - remove from cache
        public void RemoveFromChunk(GameObject obj, bool isUnload = false)
        {
            // Only the first chunk holding the object loses it. The storage entry is kept when
            // isUnload is set.
            foreach (var chunk in _chunks)
            {
                if (chunk.objects.Remove(obj) )
                {
                    break;
                }
            }

            RemoveHashGameObject(obj.GetComponent<IGuid>().GetGUID());

            // if unload -already saved to grid, items saved to their regions
            if (!isUnload)
            {

                RemoveHashStorage(obj.GetComponent<IGuid>().GetGUID());

            }
            
            
        }




        /// <summary>
        /// Unlike GetObjectByGUID, the dictionary indexer throws KeyNotFoundException for an
        /// unknown GUID.
        /// </summary>
        [Obsolete]
        public GameObject GetObjectForGUID(string guid)
        {
            return _hashLoaded[guid];
        }

        // WARNING: slow
        public SpaceStorage[] FindStoragesInRadius(string type, Vector3 position, float radius)
        {

            // Walks every cell of the y 0 layer and keeps storages whose "type" matches. It sorts
            // them by distance and then keeps those strictly inside radius, so the result comes
            // nearest first and is empty when nothing matches.
            SpaceDataMap map = grid.GetMap();
            var query = new List<SpaceStorage>();
            for (int x = 0; x < map.width; x++)
            {
                for (int z = 0; z < map.depth; z++)
                {

                    SpaceData sd = map.GetCell(x, 0, z);


                    if (sd != null)
                    {
                        for (int i = 0; i < sd.storages.Count; i++)
                        {
                            var stype = ((sd.storages[i]) as SpaceStorage).GetString("type", "");

                            if (stype == type)
                            {
                                query.Add( (sd.storages[i]) as SpaceStorage);

                            }
                        }

                    }
                }
            }



            query =
                query.OrderBy(x => Vector3.Distance(x.GetPosition(), position)).ToList();

            if(query.Count > 0)
            {
                var queryRadius = new List<SpaceStorage>();
                for (int i = 0; i < query.Count; i++)
                {
                    if(Vector3.Distance(query[i].GetPosition(), position) < radius)
                    {
                        queryRadius.Add(query[i]);
                    }
                }

                return queryRadius.ToArray();
            }

          
            return new SpaceStorage[0];
        }




        public SpaceStorage FindNearestStorage(string type, Vector3 position)
        {

            // Same full scan as FindStoragesInRadius but with no radius; returns the closest
            // match, or null.
            SpaceDataMap map = grid.GetMap();
            var query = new List<SpaceStorage>();
            for (int x = 0; x < map.width; x++)
            {
                for (int z = 0; z < map.depth; z++)
                {

                    SpaceData sd = map.GetCell(x, 0, z);


                    if (sd != null)
                    {
                        for (int i = 0; i < sd.storages.Count; i++)
                        {
                            var stype = ((sd.storages[i]) as SpaceStorage).GetString("type", "");

                            if (stype == type)
                            {
                                query.Add((sd.storages[i]) as SpaceStorage);

                            }
                        }

                    }
                }
            }



            query =
                query.OrderBy(x => Vector3.Distance(x.GetPosition(), position)).ToList();

            if (query.Count > 0)
            {
                return query[0];
            }


            return null;
        }






        /// <summary>
        /// Uses the live transform when the GUID is loaded and the stored position otherwise. An
        /// unknown GUID yields Vector2.zero, which converts to (0, 0, 0) and so cannot be told
        /// apart from the origin.
        /// </summary>
        public Vector3 GetPositionByGUID(string guid)
        {



            if (IsGuidLoaded(guid))
            {
                var go = GetObjectByGUID(guid);
                return go.transform.position;
            }
            else
            {
                var storage = GetStorageByGUID(guid);
                if (storage != null) return storage.GetPosition();
                return Vector2.zero;
            }


        }




        /// <summary>
        /// The storage is removed from the grid cell that matches its current position. It must
        /// therefore run before SetPosition changes that position, as TeleportObjectByGUID does.
        /// </summary>
        public void RemoveStorage(ISpaceStorage storage)
        {


            RemoveHashStorage(storage.GetGUID());


            IntVector3 chunkPos = IntVector3.CreateFromVector3(storage.GetPosition() / tileSize);
            chunkPos.y = 0;

            SpaceData sd = grid.GetSpaceData(chunkPos);

            sd.RemoveStorage(storage);

        }


        /// <summary>
        /// The place lookup gives a 2D point whose y is used as world z, and the terrain height at
        /// that point supplies world y.
        /// </summary>
        public void TeleportOnPlace(string guid, String place)
        {

            var vec = SydaVio.Core.GameController.Service<SydaVio.Services.WorldPlaceManager>().GetWorldPlace(place);
            float x = vec.x;
            float z = vec.y;
            
            float y = SydaVio.Core.GameController.instance.worldFacade.GetHeight(x, z);
            
            var vec3 = new Vector3(x, y, z);
            TeleportObjectByGUID(guid, vec3);
            
        }

        /// <summary>
        /// Pending streaming work runs first so the chunk map is current. A loaded object is only
        /// moved. A stored one is taken out of its old cell and repositioned, then either built
        /// into the loaded destination chunk through the load callback or registered again as
        /// storage in its new cell.
        /// </summary>
        public void TeleportObjectByGUID(string guid, Vector3 newPosition)
        {



          // clean
           ProcessTasksSync();

           if (IsGuidExists(guid))
           {

               if (IsGuidLoaded(guid))
               {
                   var go = GetObjectByGUID(guid);
                   go.transform.position = newPosition;
               }
               else
               {
                   var storage = GetStorageByGUID(guid);

                   RemoveStorage(storage);

                   IntVector3 chunkPosNew =
                       IntVector3.CreateFromVector3(newPosition / tileSize);
                   chunkPosNew.y = 0;


                   storage.SetPosition(newPosition);
                   // Tests the same cell as chunkPosNew, since both floor the new position divided
                   // by tileSize with y set to 0.
                   if (IsChunkExists(storage.GetPosition()))
                   {

                       // send event storageLoad
                       
                       GameObject go = _loadCallback(storage, GetChunk(chunkPosNew.x, chunkPosNew.y, chunkPosNew.z ));
                       if (go != null)
                       {

                           GetChunk(chunkPosNew.x, chunkPosNew.y, chunkPosNew.z).AddObject(go);

                       }

                       
                   }
                   else
                   {

                       RegisterStorage(storage);
                   }


                }
           }



        }


    }

}
