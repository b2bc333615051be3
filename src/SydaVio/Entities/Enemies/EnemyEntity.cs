/*
 * Controls a single enemy character: it sets up its components, drives behaviour, reacts to
 * damage, and handles death, respawn, saving and loading. Awake attaches the components, picks a
 * mover and creates a CharacterActionMachine. That machine's idle MobActionBehaviour runs a
 * behaviour tree loaded from XML, and hit, stun, push and reactive-behaviour actions are pushed on
 * top of it. Damage handlers add attackers to the RelationshipComponent "enemy" list. A switch to
 * the death health state runs Death, which schedules OnDeathComplete. OnDeathComplete then starts
 * DeathCoroutine, which sinks the body 100 units down and either schedules OnRespawnComplete or
 * destroys the entity. The isDeath, isRespawnable and behaviourPath/behaviourContent fields carry
 * this state through Save and Load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using RootMotion.FinalIK;
using SydaVio.AI.Factory;
using SydaVio.BTrees;
using SydaVio.Components;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;
using SydaVio.Interfaces;
using SydaVio.Entities.Player;
using SydaVio.Components.Character;
using SydaVio.Main.AI.GroupAi;
using SydaVio.Main.Services;
using SydaVio.Components.Avoiding;
using SydaVio.DamageSystem.Components;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Core;
using SydaVio.Main.Components.Enemy;
using SydaVio.DamageSystem;
using SydaVio.Main.Interfaces;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Components.Nature;
using SydaVio.Components.GDS;
using SydaVio.Components.General;
using SydaVio.Components.ShaderManagerComponent;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Main.Components.Character.Interfaces;
using SydaVio.UI.InGame;
using SydaVio.QuestSystem;
using SydaVio.Services;
using SydaVio.Achievements;
using SydaVio.Components.FX;

namespace SydaVio.Entities.Enemies{

public class EnemyEntity : GameEntity, IAttackable, ITerrible, ITargetable, ILevelInterface {

	/// <summary>
	/// Tree file that Awake loads. SetBehaviourTree overwrites it only after a successful load,
	/// SetBehaviourTreeXML sets it to "", and Save writes it out.
	/// </summary>
	protected string behaviourPath = "data/config/behaviours/default.xml";

	/// <summary>
	/// Raw XML of the current tree when it came from SetBehaviourTreeXML, otherwise null. Load
	/// prefers a stored non-empty value over any path.
	/// </summary>
	protected string behaviourContent = null;

	/// <summary>
	/// Combined with the "isAttackable" config flag in IsAttackable, and also decides whether
	/// damage shows the health bar.
	/// </summary>
	public bool isAtackable;

	/// <summary>
	/// Set by Death and LoadDeath and cleared by OnReset and OnRespawnComplete. While true it stops
	/// updates, makes the entity unattackable and not terrible, and keeps Death's side effects from
	/// running twice.
	/// </summary>
	public bool isDeath;
	public int characterClass;

	/// <summary>
	/// Scream sets this together with screamTarget. This class only raises the flag.
	/// </summary>
	public bool screamTrigger;
	public Transform screamTarget;

	/// <summary>
	/// Decides at the end of the death sequence between scheduling a respawn and destroying the
	/// entity. Load sets it to false only when the config string is "false" in any letter case; a
	/// missing value counts as true.
	/// </summary>
	public bool isRespawnable;

	/// <summary>
	/// Built in Awake around a MobActionBehaviour idle action whose tree starts null. The
	/// tree-setting methods swap that idle action's tree, and pushed actions run above it.
	/// </summary>
	protected CharacterActionMachine actionMachine;

	public RelationshipComponent relationship;

	public IntentHandler intentHandler;

	protected CharacterController characterController;
	protected Animator animator;
	protected Vision vision;

	protected TimeManagerComponent timeManager;

	protected DamageEffectProcessor DamageEffectProcessor;
	protected DamageProcessor damageProcessor;
	protected WeaponManager weaponManager;

	protected BTree rootTree;

	protected bool isShowHealthBar = true;

	/// <summary>
	/// Enemy level. Load derives it from config and player level, IncreaseLevel changes it, and
	/// both clamp it through LevelService.
	/// </summary>
	private int level;
	private PlayerManager playerManager;

	/// <summary>
	/// Looks up the PlayerManager lazily and returns null while there is no player entity. After
	/// the first successful lookup the cached instance is returned without checking the player
	/// entity again.
	/// </summary>
	public PlayerManager GetPlayerManager()
	{
		if (playerManager == null && GameController.instance.playerEntity != null)
		{
			playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
		}
		return playerManager;
	}

	/// <summary>
	/// Last damage received. On death, its first Damage entry and its source weapon feed the
	/// ENEMY_KILLED achievement event.
	/// </summary>
	protected DamageBlock latestDamageBlock;

	public HealthComponent healthComponent;

	public HighlightMaterialsComponent highlightMaterialsComponent;


	private float yOffset = 5f;
	private float fadeTime = 3f;

	/// <summary>
	/// When false, OnUpdate returns before base.OnUpdate and before the action machine update.
	/// Awake and OnReset set it to true.
	/// </summary>
	protected bool activeActionMachine;

	/// <summary>
	/// Source entity of the most recent damage. Death checks it to decide whether
	/// ENEMY_KILLED_BY_PLAYER and the achievement event are raised.
	/// </summary>
	public GameEntity latestHitter;

	protected GDSControlScript gdsControl;

	/// <summary>
	/// Static, so every enemy shares it. CallFriendsAgainst acts only when it is zero or below,
	/// then resets it to globalCallFriendTimeoutMax.
	/// </summary>
	public static float globalCallFriendTimeout = 1f;
	public static float globalCallFriendTimeoutMax = 1f;

	protected StatisticComponent statisticComponent;

	/// <summary>
	/// Order matters here. The components, including RelationshipComponent and WeaponManager, and
	/// the action machine must exist before SetBehaviourTree and SetWeapon run. The Animator is
	/// read from the prefab and used without a null check.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		statisticComponent = gameObject.AddComponent<StatisticComponent>();
		healthComponent = gameObject.AddComponent<HealthComponent>();

		gameObject.AddComponent<StarvationComponent>();

		animator = GetComponent<Animator>();

		// Mover choice: with root motion and "boss" true it is RootMotionMover, with root motion
		// and no boss it is RootMotionWithPathfindingMover, and without root motion it is
		// CharacterMover.
		if (animator.applyRootMotion)
		{
			if (config.GetBool("boss", false))
			{
				mover = gameObject.AddComponent<RootMotionMover>();
			}
			else
			{
				mover = gameObject.AddComponent<RootMotionWithPathfindingMover>();
			}
		}else{
			mover = gameObject.AddComponent<CharacterMover>();
		}
		gameObject.AddComponent<Sleeper>();
		vision = gameObject.AddComponent<Vision>();

		damageProcessor = gameObject.AddComponent<DamageProcessor>();
		timeManager = gameObject.AddComponent<TimeManagerComponent>();
		DamageEffectProcessor = gameObject.AddComponent<DamageEffectProcessor>();
		gameObject.AddComponent<DamageVisualizer>();
		gameObject.AddComponent<DropManagerComponent>();
		gameObject.AddComponent<CharacterLocator>();
		gameObject.AddComponent<GroupAi>();
		gameObject.AddComponent<ShaderManagerComponent>();

		gdsControl = gameObject.AddComponent<GDSControlScript>();
		gameObject.AddComponent<InteractReceiverComponent>();

		relationship = gameObject.AddComponent<RelationshipComponent>();

		characterController = GetComponent<CharacterController>();

		intentHandler = gameObject.AddComponent<IntentHandler>();
		gameObject.AddComponent<IntentSender>();
		gameObject.AddComponent<IntentReceiver>();

		weaponManager = gameObject.AddComponent<WeaponManager>();
		gameObject.AddComponent<AnimationSpeedModifierComponent>();
		gameObject.AddComponent<LifeStats>();
		__isStatic = false;
		characterClass = config.GetInt("characterClass", 1);

		// Both player death and mech death use one handler, which clears player characters from
		// this enemy's target list.
		GlobalEvents.AttachToEvent("PlayerDead", new Action<string, object[]>(PlayerDeadDelegate));
		GlobalEvents.AttachToEvent("MechDead", new Action<string, object[]>(PlayerDeadDelegate));

		highlightMaterialsComponent = gameObject.AddComponent<HighlightMaterialsComponent>();

		// The idle behaviour starts with a null tree. SetBehaviourTree below fills it, so the
		// machine has to be created first.
		actionMachine = new CharacterActionMachine(new MobActionBehaviour(gameObject, null));

		SetBehaviourTree(behaviourPath);

		activeActionMachine = true;

		// A missing "defaultWeapon" entry passes an empty name to SetWeapon.
		weaponManager.SetWeapon(config.GetString("defaultWeapon", ""), null);

		isAtackable = true;
	}

	/// <summary>
	/// Removes each active player slot character from the "enemy" relation, but only those
	/// currently listed, so the enemy stops hunting them. Inactive enemies skip this.
	/// </summary>
	protected void PlayerDeadDelegate(string eventName, object[] objects)
	{
		if(!gameObject.activeSelf) return;

		CharacterEntity[] characters = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveSlots(false);
		for (int i = 0; i < characters.Length; i++)
		{
			if (relationship.HasInstance("enemy", characters[i]))
			{
				relationship.RemoveInstance("enemy", characters[i]);
			}
		}
	}

	public DamageBlock GetLatestDamageBlock()
	{
		return latestDamageBlock;
	}

	public CharacterActionMachine GetActionMachine()
	{
		return actionMachine;
	}

	public void Scream(Transform target)
	{
		screamTarget = target;
		screamTrigger = true;
	}

	/// <summary>
	/// Brings a pooled or revived enemy back to a clean state. It drops queued actions, restarts
	/// the idle tree, and re-enables the CharacterController that Death and LoadDeath disabled.
	/// </summary>
	public override void OnReset()
	{
		base.OnReset();
		isDeath = false;
		isRespawnable = true;
		if (actionMachine != null)
		{
			actionMachine.Flush();
		}
		ResetFrustumSphere();
		characterController.enabled = true;
		if (actionMachine.GetIdleAction() is SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour)
		{
			(actionMachine.GetIdleAction() as SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour).ResetTree();
		}
		activeActionMachine = true;
	}

	public override bool IsNeedToUpdate()
	{
		// Dead or paused enemies are excluded from per-frame updates.
		return base.IsNeedToUpdate() && !isDeath && !SydaVio.Core.GameController.isPaused;
	}

	public override bool IsNeedToPauseAnimator()
	{
		// Returns false only while a MobAnimationAction is current, so scripted animations keep
		// playing when other actions would pause the animator.
		return !(GetActionMachine().GetCurrentAction() is MobAnimationAction);
	}

	private float oldYposition;
	private float deathMovingTimeout;

	/// <summary>
	/// Each frame that the character from GetSlot(-1) is in the "enemy" relation, _invisibleTimeout
	/// is refilled to invisibleTimeoutMax before the action machine updates.
	/// </summary>
	public override void OnUpdate()
	{
		if (!activeActionMachine) return;
		base.OnUpdate();

		if (actionMachine != null)
		{
			if (GameController.instance != null && GameController.instance.playerEntity != null)
			{
				if (relationship.HasInstance("enemy", GetPlayerManager().GetSlot(-1)))
				{
					_invisibleTimeout = invisibleTimeoutMax;
				}
			}

			actionMachine.Update();
		}
	}

	public override void OnFixedUpdate()
	{
		base.OnFixedUpdate();

		if (actionMachine != null)
		{
			actionMachine.FixedUpdate();
		}
	}

	/// <summary>
	/// On becoming visible it attaches the constant FX and enables every GrounderIK on this object.
	/// On becoming hidden it detaches the FX and disables them.
	/// </summary>
	public override void OnChangeVisibility(bool flag)
	{
		if (flag)
		{
			EnableConstantFxEffects();

			var grounderIktests = GetComponents<GrounderIK>();
			for (var i = 0; i < grounderIktests.Length; i++)
			{
				grounderIktests[i].enabled = true;
			}
		}
		else
		{
			DisableConstantFxEffects();

			var grounderIktests = GetComponents<GrounderIK>();
			for (var i = 0; i < grounderIktests.Length; i++)
			{
				grounderIktests[i].enabled = false;
			}
		}
	}

	public void EnableConstantFxEffects()
	{
		// "constant_fx_effect" lists effect names from the "fxBank" bank; a null or empty list
		// does nothing.
		string[] fx = config.GetStringArray("constant_fx_effect");
		if (fx != null && fx.Length > 0)
		{
			GameController.Service<FXService>().AttachEffects(gameObject, config.GetString("fxBank", ""), fx);
		}
	}

	public void DisableConstantFxEffects()
	{
		string[] fx = config.GetStringArray("constant_fx_effect");
		if (fx != null && fx.Length > 0)
		{
			GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""), fx);
		}
	}

	//ITerrible
	bool SydaVio.Interfaces.ITerrible.IsTerrible()
	{
		// Terrible only while enabled and alive.
		return isEnabled && !isDeath;
	}

	/// <summary>
	/// Timer callback that undoes the 100-unit sink from the death sequence. It acts only while the
	/// entity is not visible; if visible, nothing happens and result.Complete is not called.
	/// </summary>
	public virtual void OnRespawnComplete(TimerResult result)
	{
		if (!isVisible)
		{
			transform.position += Vector3.up*100;
			ResetFrustumSphere();

			result.Complete();
			isDeath = false;
			SendMessage("OnRespawn", SendMessageOptions.DontRequireReceiver);

			if (!animator.applyRootMotion)
			{
				// Root-motion enemies go straight to "Move" and others to "Idle", with zero blend
				// time. The attack layer is reset as well.
				animator.CrossFadeIfExist("Idle", 0f);
			}
			else
			{
				animator.CrossFadeIfExist("Move", 0f);
			}
			animator.PlayIfExist("AttackLayerDefault", -1);
			characterController.enabled = true;
		}
	}

	public virtual bool IsTargetable(GameEntity byEntity = null)
	{
		// Routes through the interface so subclass overrides of IsAttackable decide targetability
		// too.
		return ((IAttackable)this).IsAttackable(byEntity);
	}

	public virtual void OnKillEntity(GameEntity entity)
	{
		relationship.RemoveInstance("enemy", entity);
	}

	/// <summary>
	/// When this enemy is moving and bumps another EnemyEntity, it gets an external force of 5
	/// along its forward direction turned 25° about Y. For forward (0,0,1) that is about (2.11, 0,
	/// 4.53), which makes crowding enemies slide past each other.
	/// </summary>
	public override void OnControllerColliderHit(ControllerColliderHit c)
	{
		base.OnControllerColliderHit(c);

		GameEntity ent = c.gameObject.GetGameEntity();
		if (ent != null)
		{
			EnemyEntity enemy = ent as EnemyEntity;
			if (enemy != null)
			{
				if (mover.IsMoving())
				{
					mover.SetExternalForce(Quaternion.Euler(0f, 25f, 0f) * cachedTransform.forward * 5, 0);
				}
			}
		}
	}

	int ILevelInterface.GetLevel()
	{
		return level;
	}

	/// <summary>
	/// Puts the root node of the idle tree to sleep for the given timeout. Nothing happens if the
	/// idle action is not a MobActionBehaviour.
	/// </summary>
	public void SleepAI(float timeout)
	{
		var action = actionMachine.GetIdleAction();
		if (action != null && action is SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour)
		{
			(action as SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour).GetTree().GetRoot().Sleep(timeout);
		}
	}

	public void SetActiveActionMachine(bool state)
	{
		activeActionMachine = state;
	}

	public void FlushActions()
	{
		actionMachine.Flush();
	}

	/// <summary>
	/// Pushes a reactive behaviour on top of the idle action, leaving the idle tree and
	/// behaviourPath unchanged.
	/// </summary>
	public void PushBehaviour(string path)
	{
		var bt = AIFactory.LoadFromXml(this, path);
		actionMachine.PushAction(new MobActionBehaviourReactive(gameObject, bt));
	}

	public void PushBehaviourXML(string xml)
	{
		var bt = AIFactory.LoadFromXmlContent(this, xml);
		actionMachine.PushAction(new MobActionBehaviourReactive(gameObject, bt));
	}

	/// <summary>
	/// Loads a tree file into the idle behaviour. The two generic "stay" trees are swapped for the
	/// root-motion variant when the Animator applies root motion. Load errors are logged rather
	/// than thrown, and behaviourPath then keeps its old value.
	/// </summary>
	public void SetBehaviourTree(string path)
	{
		if (path == "data/config/behaviours/npc_stay.xml" ||
			path == "data/config/behaviours/stay.xml")
		{
			if (GetComponent<Animator>().applyRootMotion)
			{
				path = "data/config/behaviours/npc_rootmotion_stay.xml";
			}
		}

		try
		{
			var action = actionMachine.GetIdleAction();
			if (action != null && action is SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour)
			{
				var bt = AIFactory.LoadFromXml(this, path);
				(action as SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour).SetTree(bt);
				behaviourPath = path;
				behaviourContent = null;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Error: " + e.Message + " " + e.StackTrace);
			Debug.LogError("Stack: " + e.StackTrace);
		}
	}

	/// <summary>
	/// Like SetBehaviourTree but takes XML text and has no try/catch, so parse errors reach the
	/// caller. The path is set to "" so Save records the content instead.
	/// </summary>
	public void SetBehaviourTreeXML(string xmlContent)
	{
		var action = actionMachine.GetIdleAction();
		if (action != null && action is SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour)
		{
			var bt = AIFactory.LoadFromXmlContent(this, xmlContent);
			(action as SydaVio.Components.ControlSystem.ActionMachine.Actions.MobActionBehaviour).SetTree(bt);
			behaviourContent = xmlContent;
			behaviourPath = "";
		}
	}

	/// <summary>
	/// The following target queries all defer to RelationshipComponent.
	/// </summary>
	public override GameEntity GetPriorityEnemy()
	{
		return relationship.GetPriorityEnemy();
	}

	public override GameEntity GetPriorityAlarmEnemy()
	{
		return relationship.GetPriorityEntity("alarm_entity");
	}

	public override bool IsHaveTarget()
	{
		return relationship.IsHaveTarget("enemy");
	}

	public override GameEntity ScanPriorityEntity()
	{
		return relationship.ScanPriorityEntity("enemy");
	}

	public override GameEntity GetPriorityFood()
	{
		return relationship.GetPriorityFood();
	}

	public override GameEntity GetPriorityBait()
	{
		return relationship.GetPriorityBait();
	}

	/// <summary>
	/// Any entity joins the "enemy" relation. A CharacterEntity also switches music to the "battle"
	/// state and sets the player's battle timeout.
	/// </summary>
	public override void AddTarget(GameEntity gameEntity)
	{
		if (gameEntity is CharacterEntity)
		{
			GameController.instance.serviceManager.GetService<MusicService>().StartState("battle", 8);
			GameController.instance.playerEntity.SetBattleTimeout();
		}
		relationship.AddTarget(gameEntity, "enemy");
	}

	public override void AddAlarmTarget(GameEntity gameEntity)
	{
		relationship.AddTarget(gameEntity, "alarm_entity");
	}

	public virtual bool IsAttackable(GameEntity byEntity = null)
	{
		// All five must hold: enabled, alive, not a friend of byEntity, config "isAttackable" not
		// false, and the isAtackable field set.
		return isEnabled && !isDeath && !IsFriend(byEntity) && config.GetBool("isAttackable", true) && isAtackable;
	}

	/// <summary>
	/// Sends OnFriendCallingHelp to entities of the "friend" tag types within "supportRadius"
	/// (default 0). The shared timeout limits how often any enemy can do this.
	/// </summary>
	public void CallFriendsAgainst(GameEntity target)
	{
		if (globalCallFriendTimeout <= 0)
		{
			List<string> friends = relationship.GetTagTypes("friend");
			GameEntity[] ents = RaycastHelper.GetEntitiesInRadiusByTypes(transform.position, friends, config.GetFloat("supportRadius", 0));
			foreach (var ent in ents)
			{
				ent.SendMessage("OnFriendCallingHelp", target, SendMessageOptions.DontRequireReceiver);
			}
			globalCallFriendTimeout = globalCallFriendTimeoutMax;
		}
	}

	/// <summary>
	/// Receiver of the message above. The target is adopted unless it counts as a friend.
	/// </summary>
	public void OnFriendCallingHelp(GameEntity target)
	{
		if (!IsFriend(target))
		{
			AddTarget(target);
		}
	}

	public override bool IsFriend(GameEntity entity)
	{
		return relationship.IsFriend(entity);
	}

	/// <summary>
	/// Stores the computed level under "internal_level", which Load reads back through config when
	/// present.
	/// </summary>
	public override void Save(SpaceStorage storage)
	{
		base.Save(storage);
		storage.SetInt("internal_level", level);

		storage.SetBool("isDeath", isDeath);
		storage.SetBool("isRespawnable", isRespawnable);
		storage.SetString("behaviourPath", behaviourPath);
		storage.SetString("behaviourContent", behaviourContent);
	}

	public void OnLevelUpdate(int level)
	{
	}

	/// <summary>
	/// Stops shader tasks and lets the running action end before base teardown.
	/// </summary>
	public override void PreDestroy()
	{
		ShaderManagerComponent shaderManagerComponent = GetComponent<ShaderManagerComponent>();
		if (shaderManagerComponent != null)
		{
			shaderManagerComponent.StopAllTasks();
		}
		if (actionMachine.GetCurrentAction() != null)
		{
			actionMachine.GetCurrentAction().OnStopRunning();
		}
		base.PreDestroy();
	}

	/// <summary>
	/// Tracks a running DeathCoroutine so Load can stop it and finish its steps at once through
	/// DeathCoroutineMethod.
	/// </summary>
	private IEnumerator deathCoroutine;
	private bool isCoroutineWork;

	/// <summary>
	/// Order matters. An interrupted death sequence is completed first. Base loading runs with
	/// autoLoadComponents off so isDeath is read before components load. Actions are flushed before
	/// the optional "animationAction" is pushed. Death state is re-applied last, after behaviour,
	/// effects and targets.
	/// </summary>
	public override void Load(SpaceStorage storage)
	{
		if (isCoroutineWork && deathCoroutine != null)
		{
			StopCoroutine(deathCoroutine);
			deathCoroutine = null;
			isCoroutineWork = false;
			DeathCoroutineMethod();
		}

		isShowHealthBar = true;
		autoLoadComponents = false;
		base.Load(storage);

		if (config.GetBool("restoreShaderEffect", true))
		{
			// Resets any leftover death shader look on the model.
			GameController.Service<FXService>().StartShaderEffect(gameObject, "data/config/FX/shaderEffects/", config.GetString("deathShaderEffectReset", "DeathEffectReset"), "Untagged");
		}

		isDeath = storage.GetBool("isDeath", false);

		BaseLoadComponents(storage);
		LoadComponentsFromConfig(storage);

		FlushActions();
		if (!string.IsNullOrEmpty(config.GetString("animationAction", "")))
		{
			actionMachine.PushAction(new MobAnimationAction(gameObject, config.GetString("animationAction", "")));
		}

		// Sets the rotate target one unit ahead so the mover keeps the loaded facing.
		mover.SetRotateTarget(transform.position + transform.forward, 0);

		int glevel = GameController.instance.playerEntity.levelManager.GetLevel();
		// Uses config "internal_level" when set, otherwise player level plus config "level". For
		// example, player level 5 with "level" 2 gives 7 before clamping.
		level = config.GetInt("internal_level", glevel+config.GetInt("level", 0));
		level = GameController.Service<LevelService>().ClampLevel(level);

		healthComponent.OnLevelUpdate(level);
		OnLevelUpdate(level);

		isRespawnable = config.GetString("isRespawnable", "").ToLower() != "false";

		characterController.enabled = config.GetBool("characterEnabled", true);

		// Precedence: stored XML content, then stored behaviourPath, then scatterData "behaviour",
		// then config "behaviour", then the current path. A path is reloaded only when it differs
		// from the current one.
		if (!string.IsNullOrEmpty(storage.GetString("behaviourContent", "")))
		{
			behaviourContent = storage.GetString("behaviourContent", "");
			SetBehaviourTreeXML(behaviourContent);
		}
		else
		{
			string behaviour = config.GetString("behaviour", behaviourPath);

			var hash = storage.GetObject("scatterData") as Hashtable;
			if (hash != null && hash.ContainsKey("behaviour"))
			{
				behaviour = (string)hash["behaviour"];
			}

			behaviour = storage.GetString("behaviourPath", behaviour);
			if (behaviour != behaviourPath)
			{
				SetBehaviourTree(behaviour);
			}
		}

		var _effectProcessor = GetComponent<DamageEffectProcessor>();
		string[] effects = config.GetStringArray("effect");
		for (int i = 0; i < effects.Length; i++)
		{
			_effectProcessor.AddEffect(effects[i]);
		}

		// Config "target" holds GUIDs. Each one resolved by the stream controller becomes a
		// target, and unresolved ones are skipped.
		ProcessLoadTargets();

		if (isDeath)
		{
			// A dead enemy is restored straight into the sunk state without death rewards.
			LoadDeath();
		}
	}

	public void ProcessLoadTargets()
	{
		string[] targets = config.GetStringArray("target");
		for (int i = 0; i < targets.Length; i++)
		{
			GameObject tgl = GameController.instance.streamController.GetObjectByGUID(targets[i]);
			if (tgl != null)
			{
				AddTarget(tgl.GetGameEntity());
			}
		}
	}

	/// <summary>
	/// Animation event where param names a foot bone. The step service gets the bone position if it
	/// is found, and the run sound "Play_&lt;sound key&gt;_RFS" is posted either way.
	/// </summary>
	public virtual void OnFootStepRun(string param)
	{
		if (!isEnabled) return;

		Transform footBone = transform.AdvancedFind(param);
		if (footBone != null)
		{
			GameController.Service<StepService>().OnFootStep(this, footBone.position, param);
		}

		cachedTransform.AudioPostEvent("Play_" + GetSoundKey() + "_RFS");
	}

	public virtual void OnFootStep(string param)
	{
		if (!isEnabled) return;

		Transform footBone = transform.AdvancedFind(param);
		if (footBone != null)
		{
			GameController.Service<StepService>().OnFootStep(this, footBone.position, param);
		}
	}

	public void OnStun(string param)
	{
	}

	/// <summary>
	/// Camera shake happens only when visible. Every event is also forwarded to the current action.
	/// </summary>
	public override void OnAnimationEvent(string data)
	{
		base.OnAnimationEvent(data);

		if (data == "shakecamera" && isVisible)
		{
			CameraEntity.current.Shake();
		}

		BaseAction action = actionMachine.GetCurrentAction();
		if (action != null)
		{
			action.OnEvent(data);
		}
	}

	/// <summary>
	/// data is a '|' separated list of effect names; empty parts are dropped, so "a||b" gives "a"
	/// and "b".
	/// </summary>
	public virtual void OnFxEventStart(string data)
	{
		if (string.IsNullOrEmpty(data)) return;
		GameController.Service<FXService>().AttachEffects(gameObject, config.GetString("fxBank", ""), data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
	}

	/// <summary>
	/// Here data is a config key whose string array lists the effects.
	/// </summary>
	public virtual void OnFxConfigEventStart(string data)
	{
		if (string.IsNullOrEmpty(data)) return;
		GameController.Service<FXService>().AttachEffects(gameObject, config.GetString("fxBank", ""), config.GetStringArray(data));
	}

	public virtual void OnFxConfigEventEnd(string data)
	{
		if (string.IsNullOrEmpty(data)) return;
		GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""), config.GetStringArray(data));
	}

	/// <summary>
	/// Attaches and then detaches the same effects in one call.
	/// </summary>
	public virtual void OnFxEvent(string data)
	{
		if (string.IsNullOrEmpty(data)) return;
		GameController.Service<FXService>().AttachEffects(gameObject, config.GetString("fxBank", ""), data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
		GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""), data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
	}

	public virtual void OnFxEventEnd(string data)
	{
		GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""), data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
	}

	public virtual void OnFxEventEnd()
	{
		GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""));
	}

	/// <summary>
	/// Reacts only to the first switch into STATE_DEATH. It stops the current action, hides the AI
	/// icon, reports ENEMY_KILLED to achievements when a CharacterEntity dealt damage, then runs
	/// Death.
	/// </summary>
	public virtual void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
	{
		if (isDeath || state != HealthComponent.HEALTH_STATE.STATE_DEATH) return;

		if (actionMachine.GetCurrentAction() != null)
		{
			actionMachine.GetCurrentAction().OnStopRunning();
		}

		SendMessage("OnDeathEvent", cachedTransform.position, SendMessageOptions.DontRequireReceiver);
		GameController.Service<AiIconService>().HideIcon(gameObject);

		if(latestHitter!=null && latestHitter.config!=null)
		{
			if (latestHitter is CharacterEntity && latestDamageBlock != null && latestDamageBlock.GetDamageCount() > 0)
			{
				Damage damage = latestDamageBlock.GetDamage(0);

				GameController.Service<AchievementService>().ProcessEvent("ENEMY_KILLED",
						new object[]{
							GetTags(), 
							gameObject.name,
							(latestHitter as CharacterEntity).GetMechType(),
							damage.damageType,
							damage.damageSubType.ToString(),
							latestDamageBlock.sourceWeapon!=null?latestDamageBlock.sourceWeapon.Name:"",
							latestDamageBlock.sourceWeapon!=null?latestDamageBlock.sourceWeapon.GetTags():new string[0],
							(latestHitter as CharacterEntity).isStayAlive,
							GameController.instance.playerEntity.GetAutopilotCount(),
							statisticComponent.i_hit_player,
							(latestHitter as CharacterEntity).GetComponent<DamageEffectProcessor>().GetTags(),
							GameController.instance.playerEntity.GetRoomGroup(),
							statisticComponent.damagesubtypes_used_on_me.ToArray(),
							statisticComponent.weapons_used_on_me.ToArray(),
							statisticComponent.weapontags_used_on_me.ToArray(),
							statisticComponent.punchtypes_used_on_me.ToArray(),
							statisticComponent.mechtypes_used_on_me.ToArray(),
							statisticComponent.damagereceived,
							GameController.Service<WeatherService>().GetRunningWeatherName(),
							GameController.instance.playerEntity.GetKillerTimeout(GUID),
							(latestHitter as CharacterEntity).GetCurrentActionName()
						}
				);
			}
		}

		Death();
	}

	public void OnHitEffect(DamageBlock damageBlock)
	{
		actionMachine.PushAction(new MobActionHit(gameObject));
	}

	/// <summary>
	/// Stuns only if layer 0 has a "stun" or "Stun" state and no stun action is queued. Duration is
	/// the weapon's "stun_timeout"; when that is 0 and the attacker has a MechMakerComponent, its
	/// summed "stun_timeout_value" is used, then the source multiplier applies. Example: 0, then
	/// 1.5 from the mech, times 2 gives 3.
	/// </summary>
	public void OnStunEffect(DamageBlock damageBlock)
	{
		bool isStunExists = animator.HasState(0, Animator.StringToHash("stun")) || animator.HasState(0, Animator.StringToHash("Stun"));
		if (!actionMachine.IsActionExists("stun") && isStunExists)
		{
			float time = damageBlock.GetSourceWeapon().config.GetFloat("stun_timeout", 0);

			MechMakerComponent mechMaker = damageBlock.GetSourceEntity().GetComponent<MechMakerComponent>();
			if (mechMaker != null && time == 0)
			{
				time += mechMaker.GetConfigSumFloatValue("stun_timeout_value", false);
			}

			time *= damageBlock.GetSourceValueMultiplier("stun_timeout", 1);

			actionMachine.PushAction(new MobActionStun(gameObject, time));
		}
	}

	/// <summary>
	/// Same checks, but with a given duration.
	/// </summary>
	public void OnStunEffect(float mTimeout)
	{
		bool isStunExists = animator.HasState(0, Animator.StringToHash("stun")) || animator.HasState(0, Animator.StringToHash("Stun"));
		if (!actionMachine.IsActionExists("stun") && isStunExists)
		{
			float time = mTimeout;
			actionMachine.PushAction(new MobActionStun(gameObject, time));
		}
	}

	public virtual void ShowHealthBar()
	{
		GameController.Service<UIHealthCardManager>().GetCard(this).Show(10);
	}

	/// <summary>
	/// Player hits that deal resistance damage above 0 raise PLAYER_HIT_ENEMY and add rage. A
	/// non-friend source becomes a target, friends are called, and its priority is updated. Source
	/// and block are stored for death handling.
	/// </summary>
	public virtual void OnDamageReceive(DamageBlock damageBlock)
	{
		if (damageBlock.GetSourceEntity() != null)
		{
			if (damageBlock.GetSourceEntity().CheckType("Player") && damageBlock.GetSummaryResistanceDamage() > 0)
			{
				GlobalEvents.Execute("PLAYER_HIT_ENEMY", this);
				GameController.Service<RageCollector>().Increase(damageBlock.GetRage());
			}
		}

		cHighlightMaterialsComponent.Flash(0.3f, 0.5f);

		if (isVisible)
		{
			if (isAtackable)
			{
				ShowHealthBar();
			}
		}

		if (!IsFriend(damageBlock.GetSourceEntity()))
		{
			AddTarget(damageBlock.GetSourceEntity());
			CallFriendsAgainst(damageBlock.GetSourceEntity());
			relationship.UpdateTarget(damageBlock.GetSourceEntity());
		}
		latestHitter = damageBlock.GetSourceEntity();

		latestDamageBlock = damageBlock;
	}

	public void OnNetworkDamageReceive(byte[] bytes)
	{

	}

	/// <summary>
	/// Compares the target's object name against friend tag types; names that match, and this
	/// enemy's own name, are not added as targets.
	/// </summary>
	public virtual void OnDamageSended(DamageBlock damageBlock)
	{
		if (isVisible && isAtackable)
		{
			ShowHealthBar();
		}
		if (!relationship.GetTagTypes("friend").Contains(damageBlock.GetTargetEntity().name) && damageBlock.GetTargetEntity().name != name)
		{
			AddTarget(damageBlock.GetTargetEntity());
		}
	}

	public void OnPushEntity(DamageBlock damageBlock)
	{
		// Pushed only when the Animator has a "Push" state on layer 0.
		if (animator.HasState(0, Animator.StringToHash("Push")))
		{
			actionMachine.PushAction(new MobActionPush(gameObject, damageBlock));
		}
	}

	public void OnHitMinimal(DamageBlock damageBlock)
	{
		// Plays "Hit" on layer 1 without interrupting the current action.
		animator.PlayIfExist("Hit", 1);
	}
	public void Kill()
	{
		Death();
	}

	/// <summary>
	/// Re-applies the dead state after Load without drops, quest events or the death shader
	/// sequence. Respawn is scheduled unless that timer already exists. The body is placed 100
	/// units below terrain height while the frustum sphere stays at ground level.
	/// </summary>
	protected void LoadDeath()
	{
		isDeath = true;
		GameController.Service<AiIconService>().HideIcon(gameObject);
		
		animator.CrossFadeIfExist("Death");
		gameObject.ClearTrails();
		mover.StopExternalForces();
		mover.Stop();
		DamageEffectProcessor.OnReset();
		characterController.enabled = false;

		if (!timeManager.IsHaveAction("OnRespawnComplete"))
		{
			timeManager.Add("OnRespawnComplete", config.GetFloat("respawnTimeout", 1), "", "default");
		}

		transform.position = new Vector3(transform.position.x, GameController.instance.worldFacade.GetHeight(transform.position), transform.position.z) - Vector3.up * 100;
		SetFrustumSpherePosition(transform.position + Vector3.up * 100);
	}

	/// <summary>
	/// OnEnemyDeath is sent and the rest runs only if not already dead. The rest covers drops, a
	/// chance-based crystal drop using the global "enemyCrystalChance", death animation, the
	/// OnDeathComplete timer ("deathTimeout", default 2), quest and global events, and sound.
	/// </summary>
	protected void Death()
	{
		if(!isDeath)
		{
			gameObject.SendMessage("OnEnemyDeath", SendMessageOptions.DontRequireReceiver);
		}


		if (!isDeath)
		{
			isDeath = true;
			GameController.Service<AiIconService>().HideIcon(gameObject);

			DropManagerComponent dropManager = GetComponent<DropManagerComponent>();
			dropManager.Drop();

			if (MathfHelper.Chance(ConfigDatabase.instance.GetSection("globalSettings", "global").GetInt("enemyCrystalChance", 1)))
			{
				DropHelper.DropFromEntity(this, "crystal");
			}

			animator.PlayIfExist("AttackLayerDefault", -1);
			animator.CrossFadeIfExist("Death");
			gameObject.ClearTrails();
			timeManager.Add("OnDeathComplete", config.GetFloat("deathTimeout", 2), "", "default");
			mover.StopExternalForces();
			mover.Stop();
			DamageEffectProcessor.OnReset();

			characterController.enabled = false;

			DeathQuestAction();

			GlobalEvents.Execute("ENEMY_DEATH", this);

			if (latestHitter != null && latestHitter.gameObject.IsPlayer())
			{
				GlobalEvents.Execute("ENEMY_KILLED_BY_PLAYER", this);
			}

			cachedTransform.AudioPostEvent("Play_" + GetSoundKey() + "_Death");

			if (name == "SpiderEntity" || name == "SpiderFemaleEntity")
			{
				GlobalEvents.Execute(TutorialService.KILL_SPIDER);
			}

			Transform fire = transform.AdvancedFind("fire");
			if (fire != null)
			{
				fire.gameObject.GetComponent<ParticleSystem>().Stop();
			}
		}
	}

	/// <summary>
	/// Sends up to three ENEMY_KILLED quest events: the "questEntityName" if set and different from
	/// the object name, then the GUID, then the object name.
	/// </summary>
	private void DeathQuestAction()
	{
		if (GameController.Service<QuestSystem.QuestSystem>() != null)
		{
			string questName = config.GetString("questEntityName", "");
			if (!string.IsNullOrEmpty(questName) && questName != name)
			{
				GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("ENEMY_KILLED", new string[] { questName });
			}

			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("ENEMY_KILLED", new string[] { GUID });
			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("ENEMY_KILLED", new string[] { name });
		}
	}

	/// <summary>
	/// Timer callback that starts the death coroutine and keeps its handle for Load.
	/// </summary>
	public virtual void OnDeathComplete(TimerResult result)
	{
		SendMessage("DeathComplete", SendMessageOptions.DontRequireReceiver);
		result.Complete();

		deathCoroutine = DeathCoroutine();
		StartCoroutine(deathCoroutine);
	}

	/// <summary>
	/// Plays the death shader for 2.7 seconds, then sinks the body 100 units below the height
	/// recorded at the start. It then restores the reset shader and either schedules a respawn or
	/// destroys the entity.
	/// </summary>
	public IEnumerator DeathCoroutine()
	{
		isCoroutineWork = true;

		oldYposition = cachedTransform.position.y;

		GameController.Service<FXService>().StopShaderEffect(gameObject, config.GetString("deathShaderEffectReset", "DeathEffectReset"));
		GameController.Service<FXService>().StartShaderEffect(gameObject, "data/config/FX/shaderEffects/", config.GetString("deathShaderEffect", "DeathEffect"), "Untagged");

		yield return new WaitForSeconds(2.7f);

		transform.position = new Vector3(transform.position.x, oldYposition, transform.position.z) - Vector3.up * 100;
		SetFrustumSpherePosition(transform.position + Vector3.up * 100);

		mover.StopExternalForces();
		mover.Stop();

		GameController.Service<FXService>().StopShaderEffect(gameObject, config.GetString("deathShaderEffect", "DeathEffect"));
		GameController.Service<FXService>().StartShaderEffect(gameObject, "data/config/FX/shaderEffects/", config.GetString("deathShaderEffectReset", "DeathEffectReset"), "Untagged");

		if (isRespawnable)
		{
			timeManager.Add("OnRespawnComplete", config.GetFloat("respawnTimeout", 1), "", "default");
		}else{

			EntityFactory.Destroy(this);
		}

		isCoroutineWork = false;
	}

	/// <summary>
	/// Same steps as DeathCoroutine without the wait, so Load can finish an interrupted death at
	/// once.
	/// </summary>
	private void DeathCoroutineMethod()
	{
		oldYposition = cachedTransform.position.y;

		GameController.Service<FXService>().StopShaderEffect(gameObject, config.GetString("deathShaderEffectReset", "DeathEffectReset"));
		GameController.Service<FXService>().StartShaderEffect(gameObject, "data/config/FX/shaderEffects/", config.GetString("deathShaderEffect", "DeathEffect"), "Untagged");

		transform.position = new Vector3(transform.position.x, oldYposition, transform.position.z) - Vector3.up * 100;
		SetFrustumSpherePosition(transform.position + Vector3.up * 100);

		mover.StopExternalForces();
		mover.Stop();

		GameController.Service<FXService>().StopShaderEffect(gameObject, config.GetString("deathShaderEffect", "DeathEffect"));
		GameController.Service<FXService>().StartShaderEffect(gameObject, "data/config/FX/shaderEffects/", config.GetString("deathShaderEffectReset", "DeathEffectReset"), "Untagged");

		if (isRespawnable)
		{
			timeManager.Add("OnRespawnComplete", config.GetFloat("respawnTimeout", 1), "", "default");
		}
		else
		{
			EntityFactory.Destroy(this);
		}
	}

	/// <summary>
	/// Adds inc, clamps, updates health scaling and flashes the highlight materials.
	/// </summary>
	public void IncreaseLevel(int inc)
	{
		level = GameController.Service<LevelService>().ClampLevel(level + inc);
		healthComponent.OnLevelUpdate(level);
		OnLevelUpdate(level);

		HighlightMaterialsComponent materialComponent = GetComponent<HighlightMaterialsComponent>();
		if (materialComponent != null)
		{
			materialComponent.Flash(1, 0.5f);
		}
	}

	/// <summary>
	/// data is a config key whose value names the effect, taken from the "shaderEffectsBank" bank.
	/// </summary>
	public virtual void OnStartShaderEffect(string data)
	{
		if (!string.IsNullOrEmpty(data))
		{
			GameController.Service<FXService>().StartShaderEffect(gameObject, config.GetString("shaderEffectsBank", ""), config.GetString(data, ""), "Untagged");
		}
	}

	public virtual void OnStopShaderEffect(string data)
	{
		if (!string.IsNullOrEmpty(data))
		{
			GameController.Service<FXService>().StopShaderEffect(gameObject, config.GetString(data, ""), "Untagged");
		}
	}

	public override Color GetHighlightColor()
	{
		return base.GetHighlightColor();
	}
}
}
