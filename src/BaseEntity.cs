/*
 * Base behaviour for world objects that tracks visibility, saves and restores state through
 * SpaceStorage, and relays lifecycle events to sibling scripts with SendMessage. Each Update turns
 * the frustum child's state and a countdown into a 0/1 visibility value, and calls
 * ChangeVisibility only when that value changes. Load restores the transform, sends OnFetch, and
 * layers configuration from stored values, the prefab database and scatter data. It then loads
 * components and aligns height, and Save writes back the GUID, scatter data and set values that
 * Load reads.
 */
using System;
using System.Globalization;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;
using System.Collections;
using SydaVio.Components;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Main.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using EntityConfig = SydaVio.Main.Helpers.EntityConfig;
/* BaseEntity
 * Базовый класс для всех сущностей в игре.
 */
    public class BaseEntity : MonoBehaviour, IGuid
    {
        public bool __isPooled = false;
        public bool __inWorld = false;
        public bool __isStatic = true;
        public bool __isDestroyed = false;
        public bool dirty = false;
        public string eType = null;
        public string GUID;
        
        public bool isEnabled;
        protected bool isVisible;

        /// <summary>
        /// Seconds the entity still counts as visible after its frustum child stops reporting
        /// visibility; Update resets the countdown to this value while _visibleChilds is above
        /// zero.
        /// </summary>
        public float invisibleTimeoutMax = 4f;

        /// <summary>
        /// Remaining visible seconds; it starts at 0, so a new entity with no visible child is
        /// reported invisible on its first Update.
        /// </summary>
        protected float _invisibleTimeout;
        /// <summary>
        /// Last value passed on by Update: 1 visible, 0 hidden, -1 unknown; -1 forces the next
        /// Update to call ChangeVisibility whatever the value.
        /// </summary>
        protected int _latestVisibility = -1;
        private bool _alwaysVisible;
        private int _visibleChilds;
        public EntityConfig config;
        private Rigidbody _cachedRigidbody;
        private Transform _cachedTransform;
        private HealthComponent _cachedHealthComponent;
        private Rigidbody cRigidbody;
        private Animator cAnimator;
        private CharacterController cCharacterController;
        
        public Rigidbody cachedRigidbody
        {
            get
            {
                if (_cachedRigidbody == null)
                {
                    _cachedRigidbody = GetComponent<Rigidbody>();
                }
                return _cachedRigidbody;
            }
        }

        public Transform cachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }
                return _cachedTransform;
            }
        }

        public HealthComponent cachedHealthComponent
        {
            get { return _cachedHealthComponent ?? (_cachedHealthComponent = GetComponent<HealthComponent>()); }
        }

        /// <summary>
        /// Вызывается при получения сущностью из списка пула.
        /// </summary>
        public virtual void OnFetch()
        {
            // Enables this behaviour, then calls OnReset on every script of the GameObject that
            // has one, this class included; DontRequireReceiver keeps it silent when none does.
            SetSoftState(true);
            gameObject.SendMessage("OnReset", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Вызывается при возвращении сущности в пул.
        /// </summary>
        public virtual void OnRelease()
        {
            // Marks visibility unknown so the first Update after the next fetch calls
            // ChangeVisibility again, even if the value matches the one from before release.
            _latestVisibility = -1;
            SetSoftState(false);
        }

        /// <summary>
        /// Вызывается при ресете сущности.
        /// </summary>
        public virtual void OnReset()
        {
        }

        /// <summary>
        /// Выставляет состояние сущности в мире.
        /// </summary>
        /// <param name="mEnabled">Состояние.</param>
        public void SetEnabled(bool mEnabled)
        {
            isEnabled = mEnabled;
        }

        /// <summary>
        /// Выставляет выключает компоненты.
        /// </summary>
        /// <param name="state"></param>
        public virtual void SetSoftState(bool state)
        {
            // Turning off only disables this behaviour, which stops Update and so the visibility
            // tracking; turning on also re-enables gravity on an attached Rigidbody.
            enabled = state;
            bool flag = false;
            if (state)
            {
                if (GetComponent<Rigidbody>() != null)
                {
                    GetComponent<Rigidbody>().useGravity = true;
                }
            }
        }

        public virtual void Awake()
        {
            GUID = Guid.NewGuid().ToString();
        }
        public virtual void Start()
        {
        }

        /// <summary>
        /// Вызывается при выгрузке сущности из мира.
        /// </summary>
        public void OnChunkDestroyed()
        {
            gameObject.SendMessage("OnUnload",SendMessageOptions.DontRequireReceiver);
        }

        public virtual void OnUnload()
        {
            
        }

        public virtual void Update()
        {
            // While a frustum child reports visible, the countdown is held at its maximum;
            // otherwise it drains by frame time. Example: with a maximum of 4 at 60 frames a
            // second, the entity stays visible about 240 frames after the child reports hidden.
            if (_visibleChilds > 0)
            {
                _invisibleTimeout = invisibleTimeoutMax;
            }
            else
            {
                _invisibleTimeout -= Time.deltaTime;
            }

            var v = (_invisibleTimeout > 0.0f || _alwaysVisible) ? 1 : 0;
            // ChangeVisibility fires only when the 0/1 value changes or is unknown, so subclasses
            // see one call per transition rather than one per frame.
            if (_latestVisibility == -1 || _latestVisibility != v)
            {
                ChangeVisibility(v == 1);
                _latestVisibility = v;
            }
        }

        public virtual void FixedUpdate()
        {

        }
        public virtual void LateUpdate()
        {

        }

        public void SetAlwaysVisible(bool flag)
        {
            _alwaysVisible = flag;
            if (flag)
            {
                ChangeVisibility(flag);
            }
        }

        public virtual void ChangeVisibility(bool flag)
        {
        }
        
        public static int _disableOffset = 1;

        /// <summary>
        /// The frustum methods look up the child named frustum that EnableFrustumSphere creates, so
        /// they need that call first; without it FindChild returns null and the assignment throws.
        /// </summary>
        public void ResetFrustumSphere()
        {
            gameObject.transform.FindChild("frustum").localPosition = Vector3.zero;
        }

        public void SetFrustumSpherePosition(float x, float y, float z)
        {
            gameObject.transform.FindChild("frustum").position = new Vector3(x, y, z);
        }

        public void SetFrustumSpherePosition(Vector3 position)
        {
            gameObject.transform.FindChild("frustum").position = position;
        }

        public void EnableFrustumSphere(float radius)
        {
            var go = new GameObject("frustum");

            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;

            var fes = go.AddComponent<FrustumEntity>();
            fes.Setup(radius, gameObject);
        }

        public void OnFrustumEntityState(bool state)
        {
            _visibleChilds = state ? 1 : 0;
        }

        public virtual void Load(SpaceStorage storage)
        {
            // The transform and uniform scale are restored before the object is activated and
            // OnFetch is sent, so scripts handling OnFetch run with the loaded placement already
            // in place.
            storage.LoadTransform(transform);
            string scale = storage.GetString("local_scale", "");
            if (!string.IsNullOrEmpty(scale))
            {
                // Parsed with invariant culture and applied to all three axes, e.g. "1.5" gives
                // (1.5, 1.5, 1.5); a non-numeric string makes float.Parse throw.
                transform.localScale = Vector3.one * float.Parse(scale, CultureInfo.InvariantCulture);
            }
            gameObject.SetActive(true); 
            gameObject.SendMessage("OnFetch", SendMessageOptions.DontRequireReceiver);
            if (!AlreadyLoadConfig)
            {
                // Инициализация конфига сущности.
                config = new EntityConfig("", name, storage._storage);
                // Set values saved under _sv are restored; without them an empty table is used,
                // with the second argument true for every entity except a PlayerEntity.
                if (storage.GetObject("_sv") != null)
                {
                    config.AddSettedValues(storage.GetObject("_sv") as Hashtable, false);
                }
                else
                {
                    config.AddSettedValues(new Hashtable(), !(this is PlayerEntity));
                }

                // The prefab entry is found by object name; configTable names the table, and
                // configSection, when given, replaces the name as the section and is also recorded
                // on config.
                IniSectionAccessor prefab = ConfigDatabase.instance.GetSection("prefabs", name);
                // Если этот префаб есть в конфиге
                if (prefab != null)
                {
                    // Создание места,в котором будут храниться параметры.
                    config.table = prefab.GetString("configTable", "");
                    string section = prefab.GetString("configSection", "");
                    IniSectionAccessor settingsSection;

                    if (string.IsNullOrEmpty(section))
                        settingsSection = ConfigDatabase.instance.GetSection(config.table, name);
                    else
                    {
                        settingsSection = ConfigDatabase.instance.GetSection(config.table, section);
                        config.section = section;
                    }

                    if (settingsSection != null)
                        config.AddLayer(settingsSection);
                }

                // Replaced by the stored table, or null when storage holds none, and Save then
                // writes that null back. When present, it becomes a further config layer, and its
                // scale string overrides the uniform local_scale set above.
                scatterData = (storage.GetObject("scatterData") as Hashtable);
                if (scatterData != null)
                {
                    var layer = new StringHashtableAccessor(scatterData);
                    config.AddLayer(layer);
                    if (scatterData.ContainsKey("scale"))
                    {
                        transform.localScale = Vector3Extensions.GetFromString(scatterData["scale"] as string);
                    }
                }
            }
            // The stored GUID wins over the one from Awake; an empty value is replaced with a
            // fresh GUID.
            GUID = storage.GetString("GUID", GUID);
            if (string.IsNullOrEmpty(GUID))
                GUID = Guid.NewGuid().ToString();
            // Height alignment runs last because it reads config and the final position;
            // subclasses can clear autoLoadComponents to skip component loading.
            if (autoLoadComponents)
            {
                BaseLoadComponents(storage);
            }
            AutoAlignHeight();
        }
        public void AutoAlignHeight()
        {
            if (config != null && config.GetBool("autoAlignHeight", false))
            {
                Vector3 t = cachedTransform.position;
                float height = GameController.instance.worldFacade.GetHeight(t);
                t.y = height;
                cachedTransform.position = t;
            }
        }
        public bool AlreadyLoadConfig = false;
        protected bool autoLoadComponents = true;
        protected void BaseLoadComponents(SpaceStorage storage)
        {
            // On an inactive object each BaseComponent gets OnLoad directly; on an active one,
            // SendMessage reaches every script with an OnLoad method, not only BaseComponents.
            if (!gameObject.activeSelf)
            {
                BaseComponent[] components = gameObject.GetComponents<BaseComponent>();
                for (int i = 0; i < components.Length; i++)
                {
                    components[i].OnLoad(storage);
                }
            }
            else
            {
                gameObject.SendMessage("OnLoad", storage, SendMessageOptions.DontRequireReceiver);
            }
        }

        public Hashtable scatterData = new Hashtable();

        /// <summary>
        /// Writes the keys Load reads (transform, GUID, scatterData, _sv), plus isLua; set values
        /// are written only when config exists.
        /// </summary>
        public virtual void Save(SpaceStorage storage)
        {
            storage.SetBool("isLua", true);
            storage.SetTransform(transform);
            storage.SetString("GUID", GUID);
            storage.SetObject("scatterData", scatterData);
            if (config != null)
            {
                storage.SetObject("_sv", config.m_SettedValues);
            }
            if (!gameObject.activeSelf)
            {
                BaseComponent[] components = gameObject.GetComponents<BaseComponent>();
                for (int i = 0; i < components.Length; i++)
                {
                    components[i].OnSave(storage);
                }
            }
            else
            {
                gameObject.SendMessage("OnSave", storage, SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnControllerColliderHit(ControllerColliderHit c)
        {
            
        }

        public virtual void OnCollisionEnter(Collision c)
        {
            
        }

        public virtual void OnTriggerEnter(Collider c)
        {
            
        }

        public virtual void OnTriggerExit(Collider c)
        {

        }

        public virtual void PreDestroy()
        {
            
        }

        public void SetInvisibleTimeout(float timeout)
        {
            _invisibleTimeout = timeout;
        }

        string IGuid.GetGUID()
        {
            return GUID;
        }

        public virtual bool CheckType(string type)
        {
            // Matches the object name case-insensitively or the GUID exactly, e.g. "Barrel"
            // matches an object named barrel; a null type throws.
            return type.ToLower() == name.ToLower() || GUID == type;
        }

        public void OnSoundEvent(string ev)
        {
        }
    }
