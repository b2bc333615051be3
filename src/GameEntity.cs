/*
 * Base behaviour for game entities: it builds its configuration from prefab sections in the config
 * database, caches itself by instance ID, and runs per-frame hooks only while enabled and not
 * paused. Visibility changes switch the enabled state and animator culling, and can optionally
 * remove the entity; unloading hides it and hands it to the entity factory. Radius, height and
 * capsule offset are read lazily from colliders and cached until ChangeRadiusAndHeight clears
 * them, and that radius feeds the spatial methods working on the XZ plane. Movement calls are
 * forwarded to the mover, while Save and Load persist tags and the interaction flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SydaVio.Core;
using SydaVio.Components;
using SydaVio.DamageSystem.Components;

using SydaVio.Main.Interfaces;
using SydaVio.Main.Helpers;
using SydaVio.Services;

using SydaVio.Components.Weapons;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.UI.InGame;
using SydaVio.NewScattering;

using SydaVio.Helpers;
using SydaVio.Components.FX;

using components = SydaVio.Components;
using SydaVio.Extensions;

/** 
 * base class for all living game entities
 * */
public class GameEntity : BaseEntity, ISpatialData, IVisible, IEnable
{
    /// <summary>
    /// Unscaled base radius, where -1 means unset. The ready flag below decides whether the radius
    /// getter recomputes it from colliders.
    /// </summary>
    private float _radius = -1;
    private bool _radiusReady;
    private SpaceStorage _loadedStorage;


    /// <summary>
    /// Set by OnInteract and persisted by Save and Load. While it is false, Load re-adds the arrow
    /// marker for entities flagged attention_before_interact.
    /// </summary>
    private bool isInteracted = false;
    /// <summary>
    /// Maps the instance ID of this GameObject, and of every ProxyCollider child including inactive
    /// ones, to this entity. A lookup from any of those objects therefore resolves to the same
    /// GameEntity.
    /// </summary>
    public void FillEntityCache()
    {
        GameController._entityCache[this.gameObject.GetInstanceID()] = this;
        ProxyCollider[] temporary_proxy_array = this.GetComponentsInChildren<ProxyCollider>(true);
        for (int ieIterator001 = 0; ieIterator001 < temporary_proxy_array.Length; ieIterator001++)
        {
            GameController._entityCache[temporary_proxy_array[ieIterator001].gameObject.GetInstanceID()] = this;
        }
    }
    public bool showTimeLog;
    /// <summary>
    /// Animator parameter names, filled lazily. Stays null when there is no Animator.
    /// </summary>
    private string[] animatorParameters = null;
    public System.Collections.Hashtable sharedData = new System.Collections.Hashtable();
    /// <summary>
    /// When true, the update, fixed update and late update hooks are skipped even while the entity
    /// is enabled.
    /// </summary>
    public bool pausedSelf = false;
    /// <summary>
    /// The config starts empty and is filled from the prefabs section named after this object.
    /// Entities begin static, disabled and invisible until ChangeVisibility enables them.
    /// </summary>
    public override void Awake()
    {
        this.FillEntityCache();
        this.config = new EntityConfig(string.Empty, this.name, null, new object[0]);
           
        IniSectionAccessor data = ConfigDatabase.instance.GetSection("prefabs", this.name);
        if (data != null)
        {
            // The prefab section names the config table and, optionally, a section. Without a
            // section name, the section is looked up in that table by the object's name.
            this.config.table = data.GetString("configTable", string.Empty);
            string section = data.GetString("configSection", string.Empty);
            IniSectionAccessor section2;
            if (string.IsNullOrEmpty(section))
            {
                section2 = ConfigDatabase.instance.GetSection(this.config.table, this.name);
            }
            else
            {
                section2 = ConfigDatabase.instance.GetSection(this.config.table, section);
                this.config.section = section;
            }
            if (section2 != null)
            {
                this.config.AddLayer(section2);
            }
            // A height or radius above -1 in the prefab section is stored with its ready flag set,
            // so the getters use it instead of reading colliders.
            float height = data.GetFloat("height", -1f);
            if (height > -1f)
            {
                this._height = height;
                this._heightReady = true;
            }
            float radius = data.GetFloat("radius", -1f);
            if (radius > -1f)
            {
                this._radius = radius;
                this._radiusReady = true;
            }
        }
        this.__isStatic = true;
        this.isEnabled = false;
        this.isVisible = false;


        // The handler gets a bool in objects[0], which is true on pause. Entities whose config
        // sets can_pause to false ignore both pausing and resuming.
        GlobalEvents.AttachToEvent("GAME_PAUSED", delegate(string eventName, object[] objects)
        {
            if (!this.config.GetBool("can_pause", true))
            {
                return;
            }
            bool state = (bool)objects[0];
            Animator component = base.GetComponent<Animator>();
            // On pause, the animator is disabled only if the entity is enabled and the subclass
            // agrees through IsNeedToPauseAnimator.
            if (this.isEnabled && state && component != null)
            {
                if ( this.IsNeedToPauseAnimator() )
                {
                    component.enabled = false;
                }
            }

            // если игра на паузе - то не включается анимация (при перезагрузке сохранения),
            // возможно что пауза  происходит до того как игра  включается
            if (!state)
            {
                if (component != null)
                {
                    if ( !component.enabled ) component.enabled = true;
                }
            }
            
        });

        this.InitializeAnimatorParameters();
    }

    /// <summary>
    /// Copies the parameter names once, so IsAnimatorParameterExists avoids reading
    /// animator.parameters on every query.
    /// </summary>
    public void InitializeAnimatorParameters()
    {
        Animator animator = base.GetComponent<Animator>();
        if (animator != null)
        {
            this.animatorParameters = new string[animator.parameters.Length];
            for (int i = 0; i < this.animatorParameters.Length; i++)
            {
                this.animatorParameters[i] = animator.parameters[i].name;
            }
        }
    }

    /// <summary>
    /// Builds the name cache on first use and returns false when there is no Animator. The name
    /// comparison is exact and case-sensitive.
    /// </summary>
    public bool IsAnimatorParameterExists(string name)
    {
        if (this.animatorParameters == null)
        {
            this.InitializeAnimatorParameters();
        }
        if (this.animatorParameters != null)
        {
            return Array.IndexOf(this.animatorParameters, name) > -1;
        }
        else
        {
            return false;
        }
    }

    public virtual bool IsNeedToPauseAnimator()
    {
        return true;
    }


    /// <summary>
    /// Adds each component type named in the config's component entries, if it resolves through
    /// Type.GetType and is not already on the object. A second pass then resets and loads only the
    /// newly added components, so each OnLoad runs after every configured component exists. With a
    /// null storage, components are added but not loaded, and existing components are never
    /// reloaded.
    /// </summary>
    public void LoadComponentsFromConfig(SpaceStorage storage = null)
    {

        if (this.config != null)
        {
            string[] configStringArray = this.config.GetStringArray("component");

            bool[] wasAdded = new bool[configStringArray.Length];

            for (int i = 0; i < configStringArray.Length; i++)
            {
                wasAdded[i] = false;

                if (!string.IsNullOrEmpty(configStringArray[i]) && Type.GetType(configStringArray[i]) != null)
                {
                    if (this.gameObject.GetComponent(Type.GetType(configStringArray[i])) == null)
                    {
                        this.gameObject.AddComponent(Type.GetType(configStringArray[i]));
                        wasAdded[i] = true;
                    }
                }
            }

            for (int i = 0; i < configStringArray.Length; i++)
            {
                if (wasAdded[i])
                {
                    BaseComponent component = this.gameObject.GetComponent(Type.GetType(configStringArray[i])) as BaseComponent;

                    if (component != null && storage != null)
                    {
                        component.OnReset();
                        component.OnLoad(storage);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A non-empty entitys_can_damage list acts as an allow list, and entitys_cant_damage is then
    /// ignored. Otherwise the deny list applies, and with neither list any non-null source may
    /// attack. Names are split on commas, trimmed and compared case-sensitively with the source
    /// GameObject name: with "Wolf, Bear", an attacker named Bear matches and gets true, while one
    /// named bear does not.
    /// </summary>
    public Boolean CanEntityAttackMe(GameEntity source)
    {
        if (source == null || this.config == null) return false;

        string entitys_can_damage = this.config.GetString("entitys_can_damage", "");
        if (!string.IsNullOrEmpty(entitys_can_damage))
        {
            string[] r = entitys_can_damage.Split(',');
            Boolean canNot = true;
            for (int i = 0; i < r.Length; i++)
            {
                if (r[i].Trim() == source.gameObject.name)
                {
                    canNot = false;
                    break;
                }
            }
            if (canNot) return false;
        }
        else
        {
            string entitys_cant_damage = this.config.GetString("entitys_cant_damage", "");
            if (!string.IsNullOrEmpty(entitys_cant_damage))
            {
                string[] r = entitys_cant_damage.Split(',');
                for (int i = 0; i < r.Length; i++)
                {
                    if (r[i].Trim() == source.gameObject.name) return false;
                }
            }
        }

        return true;
    }

    public delegate void UpdateDelegate();
    public event UpdateDelegate OnUpdateEvent;
    public event UpdateDelegate OnFixedUpdateEvent;
    public event UpdateDelegate OnLateUpdateEvent;

    /// <summary>
    /// Computed once from the CapsuleCollider radius (1 without one), with a CharacterController
    /// radius taking precedence, then multiplied by localScale.x on every read. The setter stores
    /// the unscaled value and leaves the ready flag as it is.
    /// </summary>
    public float radius
    {
        get
        {
            if (!_radiusReady)
            {
                var capsuleCollider = gameObject.GetComponent<CapsuleCollider>();
                _radius = capsuleCollider != null ? capsuleCollider.radius : 1f;
                var characterController = gameObject.GetComponent<CharacterController>();
                if (characterController != null)
                {
                    _radius = characterController.radius;
                }
                _radiusReady = true;
            }
            return _radius * transform.localScale.x;
        }
        set
        {
            _radius = value;
        }
    }

    /// <summary>
    /// Clears all three ready flags, so the next reads of radius, height and capsuleOffset
    /// recompute from colliders. This also discards sizes taken from the prefab section in Awake.
    /// </summary>
    public void ChangeRadiusAndHeight()
    {
        this._capsuleOffsetReady = false;
        this._heightReady = false;
        this._radiusReady = false;
    }

    private float _height = -1;
    private bool _heightReady;
    private Vector3 _capsuleOffset = Vector3.zero;
    private bool _capsuleOffsetReady;
    /// <summary>
    /// Cached from the CapsuleCollider height (1 without one) or the CharacterController height,
    /// raised to at least twice the scaled radius, then multiplied by localScale.y on read. For
    /// example, a capsule with radius 0.5 and height 0.8 at unit scale gives max(0.8, 1.0) = 1.0.
    /// </summary>
    public float height
    {
        get
        {
            if (!_heightReady)
            {
                var capsuleCollider = gameObject.GetComponent<CapsuleCollider>();
                if (capsuleCollider != null)
                {
                    _height = capsuleCollider.height;
                }
                else
                {
                    _height = 1f;
                }

                var characterController = gameObject.GetComponent<CharacterController>();
                if (characterController != null)
                {
                    _height = characterController.height;
                }
                _height = Mathf.Max(_height, radius * 2);
                _heightReady = true;
            }
            return _height * transform.localScale.y;
        }
        set
        {
            _height = value;
        }
    }

    // сдвиг capsule collider
    public Vector3 capsuleOffset
    {
        // Returns the unscaled capsule center, or zero without a CapsuleCollider, and caches it
        // until ChangeRadiusAndHeight.
        get
        {
            if (!_capsuleOffsetReady)
            {
                var capsuleCollider = gameObject.GetComponent<CapsuleCollider>();
                if (capsuleCollider != null)
                {
                    _capsuleOffset = capsuleCollider.center;
                }
                else
                {
                    _capsuleOffset = Vector3.zero;
                }

                _capsuleOffsetReady = true;
            }
            return _capsuleOffset;
        }
        set
        {
            _capsuleOffset = value;
        } 
    }

    /// <summary>
    /// Lowercased tag cache, built by GetTags or restored by Load.
    /// </summary>
    private String[] tags = null;

    /// <summary>
    /// Values handed in through SetupIndices and returned by GetIndices; starts empty.
    /// </summary>
    private int[] indices = new int[0];

    // вызывается при обновлении - только видимые модельки
    public override void ChangeVisibility(bool flag)
    {
        base.ChangeVisibility(flag);

        // An entity going from visible to hidden is destroyed through EntityFactory when
        // removeIfInvisible is set. The rest of the method still runs afterwards.
        if (this.isVisible && !flag && this.config.GetBool("removeIfInvisible", false))
        {
            EntityFactory.Destroy(this);
        }
        this.isVisible = flag;
        // The enabled state follows visibility, so hidden entities stop running their update hooks
        // by default.
        this.isEnabled = flag;
        // SendMessage calls OnChangeVisibility on every script of this GameObject, including the
        // virtual method below.
        base.gameObject.SendMessage("OnChangeVisibility", flag, SendMessageOptions.DontRequireReceiver);
        // visibleTime restarts at zero on every change, and Update adds to it only while the
        // entity is visible.
        this.visibleTime = 0f;

        Animator component = base.GetComponent<Animator>();
        // Hidden entities' animators are fully culled, while visible ones always animate.
        if (component != null) component.cullingMode = (flag ? AnimatorCullingMode.AlwaysAnimate : AnimatorCullingMode.CullCompletely);

    }
    public virtual void OnChangeVisibility(bool flag) { }

    /// <summary>
    /// Hiding first runs the ChangeVisibility side effects, then the health card and arrow marker
    /// are removed and the entity is destroyed.
    /// </summary>
    public override void OnUnload()
    {
        if (this.isVisible)
        {
            this.ChangeVisibility(false);
        }

        GameController.Service<UIHealthCardManager>().HideCard(this);

        // The flag is read as a string, and only the exact text true counts.
        if ( config.GetString("attention_before_interact", "") == "true")
        {
            GameController.Service<ArrowService>().Remove( GUID );
        }

        EntityFactory.Destroy(this, true);
    }

    public string GetSoundKey()
    {
        if (config == null) return name;
        return config.GetString("soundKey", name);
    }

    public override void Update()
    {
        base.Update();
        if (this.isVisible)
        {
            this.visibleTime += Time.deltaTime;
        }

        // OnUpdate runs before the OnUpdateEvent subscribers, and only when IsNeedToUpdate allows
        // it and pausedSelf is false.
        if (this.IsNeedToUpdate() && !pausedSelf)
        {
            OnUpdate();
            if (OnUpdateEvent != null) OnUpdateEvent();
        }

        // Moved transforms are pushed into the world tree. LateUpdate clears hasChanged, so this
        // sees only changes since the last LateUpdate.
        if (transform.hasChanged)
        {
            GameController.instance.worldTree.UpdatePosition(this);
        }
    }
    public virtual void OnUpdate() { }

    /// <summary>
    /// Subclasses can override this to run the hooks while disabled, or to skip them.
    /// </summary>
    public virtual bool IsNeedToUpdate()
    {
        return this.isEnabled;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (this.IsNeedToUpdate() && !pausedSelf)
        {
            OnFixedUpdate();
            if (OnFixedUpdateEvent != null) OnFixedUpdateEvent();
        }
    }
    public virtual void OnFixedUpdate() { }

    public override void LateUpdate()
    {
        base.LateUpdate();
        if (this.IsNeedToUpdate() && !pausedSelf)
        {
            OnLateUpdate();
            if (OnLateUpdateEvent != null) OnLateUpdateEvent();
        }
        // Cleared after all hooks, so Update in the next frame reacts only to new transform
        // changes.
        transform.hasChanged = false;
    }
    public virtual void OnLateUpdate() { }

    public override void OnReset()
    {
        base.OnReset();
    }

    public float GetEffectiveDistanceToVec(Vector3 vec)
    {
        return DistanceHelper.GetEffectiveDistance(this, vec);
    }

    /// <summary>
    /// An object without a GameEntity is measured center to center in 3D, minus only this entity's
    /// radius: at 5 units with radius 0.5 the result is 4.5. Other entities are measured through
    /// DistanceHelper instead.
    /// </summary>
    public float GetEffectiveDistance(GameObject obj)
    {
        var gameEntity = obj.GetGameEntity();
        if (gameEntity == null)
        {
            return Vector3.Distance(obj.transform.position, transform.position) - this.radius;
        }
        else
        {
            return DistanceHelper.GetEffectiveDistance(this, gameEntity);
        }
    }

    public float GetSimpleDistance(GameObject obj)
    {
        return GetSimpleDistanceToVec(obj.transform.position);
    }

    /// <summary>
    /// Distance on the XZ plane only, ignoring height: from (0,10,0) to (3,0,4) it is 5.
    /// </summary>
    public float GetSimpleDistanceToVec(Vector3 vec)
    {
        Vector2 position = new Vector2(base.cachedTransform.position.x, base.cachedTransform.position.z);
        Vector2 position2 = new Vector2(vec.x, vec.z);
        return (position - position2).magnitude;
    }


    public virtual void OnAnimationEvent(string data)
    {
        // Forwards animation event data as OnEvent to all scripts of this GameObject; no receiver
        // is required.
        base.gameObject.SendMessage("OnEvent", data, SendMessageOptions.DontRequireReceiver);
    }

    public virtual void OnInteract()
    {
        // Sets the flag that Save persists, then removes the arrow marker for
        // attention_before_interact entities.
        isInteracted = true;

        if (config.GetString("attention_before_interact", "") == "true")
        {
            GameController.Service<ArrowService>().Remove( GUID );
        }
    }

    public virtual void OnTake() { }

    public bool IsVisible()
    {
        return this.isVisible;
    }

    public bool IsEnabled()
    {
        return this.isEnabled;
    }

    public bool CheckTypes(IEnumerable<string> types)
    {
        // Returns true on the first type that CheckType accepts, and false for an empty sequence.
        foreach (string type in types)
        {
            if (this.CheckType(type))
            {
                return true;
            }
        }
        return false;
    }

    public String[] GetTags()
    {
        // Parses the comma-separated tags setting once: it is lowercased, trimmed and stripped of
        // empty entries, so "Wolf, Beast ," becomes wolf and beast. Without a config, a new empty
        // array is returned and nothing is cached.
        if (config != null)
        {
            if (tags == null)
            {
                tags = config.GetString("tags", "").ToLower().Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();
            }
            return tags;
        }
        return new String[0];
    }

    public override bool CheckType(string type)
    {
        // The query is lowercased, then compared with the lowercased object name, with the GUID as
        // stored, and with the lowercased tags. So CheckType("BEAST") matches the tag beast.
        type = type.ToLower();
        if (type == this.name.ToLower() || this.GUID == type)
        {
            return true;
        }
        String[] tags = GetTags();
        return Array.IndexOf(tags, type) > -1;
    }

    public override void Save(SpaceStorage storage)
    {
        base.Save(storage);
        // Tags are stored as an array, so Load can restore them without reparsing the config.
        storage.SetObject("tags", GetTags() );
        storage.SetBool("isInteracted", this.isInteracted );
    }


    public override void Load(SpaceStorage storage)
    {
        base.Load(storage);
        tags = storage.GetObject("tags") as String[];

        // Missing stored tags are rebuilt from the config the same way GetTags builds them.
        if (tags == null)
        {
            tags = config.GetString("tags", "").ToLower().Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();
        }

        // Effects listed in effect_self are added to this object's DamageEffectProcessor, but only
        // when both the processor and the DamageEffectService exist.
        String[] effects = config.GetStringArray("effect_self");
        if (effects != null)
        {
            DamageEffectProcessor processor = GetComponent<DamageEffectProcessor>();
            DamageEffectService service = GameController.instance.serviceManager.GetService<DamageEffectService>();

            if (service != null && processor != null)
            {
                for (int i = 0; i < effects.Length; i++)
                {
                    processor.AddEffect(effects[i]);
                }
            }
        }

        isInteracted = storage.GetBool("isInteracted", false);

        // An entity that still needs attention and was not interacted with gets its arrow marker
        // re-added after loading.
        if (config.GetString("attention_before_interact", "") == "true" && !isInteracted)
        {
            GameController.Service<ArrowService>().AddGuid(GUID, 10f, "data/textures/icons/poi/merchant.png");
        }
    }


    public virtual bool IsFriend(GameEntity gameEntity)
    {
        // The targeting queries and target setters below are empty defaults for subclasses: no
        // friends, no targets and no priority entities.
        return false;
    }

    public virtual void AddTarget(GameEntity gameEntity)
    {
    }
    public virtual void AddAlarmTarget(GameEntity gameEntity)
    {
    }
    
    /// <summary>
    /// возвращает приоритетного врага вокруг данного entity
    /// </summary>
    /// <returns></returns>
    public virtual GameEntity GetPriorityEnemy()
    {
        return null;
    }

    /// <summary>
    /// возвращает приоритетного врага вокруг данного entity через проигрываение/
    /// обновление bt tree
    /// </summary>
    /// <returns></returns>
    public virtual GameEntity ScanPriorityEntity()
    {
        return null;
    }

    public virtual GameEntity GetPriorityAlarmEnemy()
    {
        return null;
    }

    /// <summary>
    /// bool значени показывающее имеется ли у данного entity таргет
    /// </summary>
    /// <returns></returns>
    public virtual bool IsHaveTarget()
    {
        return false;
    }

    /// <summary>
    /// возвращает приоритетную еду
    /// </summary>
    /// <returns>объект типа Game Entity</returns>
    public virtual GameEntity GetPriorityFood()
    {
        return null;
    }

    /// <summary>
    /// возвращает приоритетную приманку
    /// </summary>
    /// <returns>объект типа GameEntity</returns>
    public virtual GameEntity GetPriorityBait()
    {
        return null;
    }

    public virtual Color GetHighlightColor()
    {
        return Color.red;
    }

    public virtual void SetMoveTarget(GameObject obj, float mdistance = 0.4f)
    {
        // The mover wrappers require mover to be assigned; only IsMoving checks it for null. All
        // three SetMoveTarget overloads default mdistance to 0.4.
        mover.AddTarget(obj, mdistance);
    }

    public virtual void SetMoveTarget(Transform[] objs, float mdistance = 0.4f)
    {
        mover.AddTarget(objs, mdistance);
    }

    public virtual void SetMoveTarget(Vector3 target, float mdistance = 0.4f)
    {
        mover.AddTarget(target, mdistance);
    }

    // есть цель на перемещение
    public virtual bool IsHaveMoveTarget()
    {
        return mover.IsHaveTarget();
    }

    public virtual void StopMover()
    {
        mover.Stop();
    }

    public virtual bool IsMoving()
    {
        if (mover == null) return false;
        return mover.IsMoving();
    }

    public virtual void ResetMoveType()
    {
        mover.ResetMoveType();
    }

    public virtual void ResetSpeed()
    {
        mover.ResetSpeed();
    }

    public void SetRotateTarget(Quaternion rotation, byte mult = 0)
    {
        mover.SetRotateTarget(rotation, mult);
    }

    public void SetRotateTarget(Transform target, byte mult = 0)
    {
        mover.SetRotateTarget(target, mult);
    }

    public void SetRotateTarget(Vector3 target, byte mult = 0)
    {
        mover.SetRotateTarget(target, mult);
    }

    public void SetMoveType(float value)
    {
        mover.SetMoveType(value);
    }

    public float GetMoveType()
    {
        return mover.GetMoveType();
    }

    public void SetSpeed(float value)
    {
        mover.SetSpeed(value);
    }

    public void SetInput(Vector3 vec, bool st = true)
    {
        mover.SetInput(vec, st);
    }

    public bool IsGoodRequest()
    {
        return mover.IsGoodRequest();
    }

    /// <summary>
    /// Receives every movement and rotation call forwarded by the wrappers above.
    /// </summary>
    protected IMover mover;

    public float visibleTime;

    /// \brief Перегонка двумерных координат для доступа в 3д дереве
    public Vector2 GetPosition()
    {
        // Projects the position onto XZ for the spatial tree. When the cached transform is gone,
        // it logs a warning and returns the origin.
        if (base.cachedTransform == null)
        {
            Debug.LogWarning("WorldTree contains wrong entity");
            return Vector3.zero;
        }
        return new Vector2(base.cachedTransform.position.x, base.cachedTransform.position.z);
    }

    /// \brief Реализация интерфейса ISpatialData
    public float GetRadius()
    {
        return radius;
    }

    public void SetupIndices(int[] indices)
    {
        this.indices = indices;
    }

    public int[] GetIndices()
    {
        return this.indices;
    }

    public bool IntersectsWith(Vector2 position, float radius)
    {
        // Circles intersect only when the center distance is strictly below the sum of the radii,
        // using this entity's scaled radius. For example, centers 3 apart with radii 1 and 2 do
        // not intersect.
        return Vector2.Distance(position, GetPosition()) < (radius + this.radius);
    }

    public bool IntersectsWith(ISpatialData spatialData)
    {
        return IntersectsWith(spatialData.GetPosition(), spatialData.GetRadius());
    }

    
    ///
    /// external components
    /// DO NOT USE IN COMPONENTS!!! or you will create circular dependence
    /// 

    private HighlightMaterialsComponent mHighlightMaterialsComponent = null;
    /// <summary>
    /// Looked up with GetComponent on first access and cached. While the component is absent, every
    /// access retries the lookup.
    /// </summary>
    public HighlightMaterialsComponent cHighlightMaterialsComponent
    {
        get
        {
            if (mHighlightMaterialsComponent == null)
            {
                mHighlightMaterialsComponent = GetComponent<components.FX.HighlightMaterialsComponent>();
            }
            return mHighlightMaterialsComponent;
        }
    }

    private BoxShapeContainer mBoxShapeContainer = null;
    /// <summary>
    /// Lazily fetched and cached the same way; it is looked up again while missing.
    /// </summary>
    public BoxShapeContainer cBoxShapeContainer
    {
        get
        {
            if (mBoxShapeContainer == null) {
                mBoxShapeContainer = GetComponent<BoxShapeContainer>();
            }
            return mBoxShapeContainer;
        }
    }

    private CapsuleShapeContainer mCapsuleShapeContainer = null;
    /// <summary>
    /// Lazily fetched and cached the same way; it is looked up again while missing.
    /// </summary>
    public CapsuleShapeContainer cCapsuleShapeContainer
    {
        get
        {
            if (mCapsuleShapeContainer == null)
            {
                mCapsuleShapeContainer = GetComponent<CapsuleShapeContainer>();
            }
            return mCapsuleShapeContainer;
        }
    }
}
