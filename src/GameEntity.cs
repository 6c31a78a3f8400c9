/*
 * Base class for world entities on Unity objects, with a two-way visibility graph: each entity
 * keeps the entities it sees and the entities that see it. SeeGameEntity, UnSeeGameEntity and
 * ClearVisibilityInformation update both sides together. Awake finds the UI component, caches the
 * shared time manager, registers with EntityManager and calls OnAwake. Update counts down
 * persisted sightings and runs the tick hooks only while time is not paused. Player visibility is
 * derived from the handling mode, the seen state and whether any DeadnautAgentGameEntity sees the
 * entity. Recycle stops lifetime coroutines, clears visibility and hands the entity back to
 * EntityManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public abstract class GameEntity : MonoBehaviourBase
{
	public delegate void GenerationFinalisedDelegate();
	/// <summary>
	/// Starts as an empty delegate, so FinaliseGeneration can raise it with no null check.
	/// </summary>
	public event GenerationFinalisedDelegate OnPostGenerationFinalisation = delegate {};
	
	public enum SeenStates
	{
		None,
		Partial,
		Full
	}
	
	/// <summary>
	/// Shared by all entities and set by the first Awake; Update reads it every frame.
	/// </summary>
	private static TimeManager cachedTimeManager;
	
	/// <summary>
	/// Only ever raised by SeeGameEntity, and lowered back to None only by ResetSeenState.
	/// </summary>
	private GameEntity.SeenStates seenState;
	/// <summary>
	/// Set the first time the Visibility getter yields Visible, or forced by ResetSeenState(true).
	/// </summary>
	private bool seenOnce;
	
	public GameEntity.GameEntityVisibilityHandling VisibilityHandling;
	
	[SerializeField]
	private bool requiresFullSeenState;
	
	private GameModel gameModel;
	private UserInterfaceObject uiObject;
	
	[SerializeField]
	private bool noUserInterfaceObject;
	[SerializeField]
	private bool destroyOnRecycle;
	
	/// <summary>
	/// Entities this one sees; mirrored by gameEntitiesVisibleTo on the other side.
	/// </summary>
	private HashSet<GameEntity> visibleGameEntities = new HashSet<GameEntity>();
	private HashSet<GameEntity> gameEntitiesVisibleTo = new HashSet<GameEntity>();
	/// <summary>
	/// Seconds left during which UnSeeGameEntity is ignored for that seen entity; counted down in
	/// Update.
	/// </summary>
	private Dictionary<GameEntity, float> persistVisibility = new Dictionary<GameEntity, float>();
	
	/// <summary>
	/// One reused array: every GetPointsVisibleFrom call overwrites its single element and returns
	/// the same instance.
	/// </summary>
	private Vector3[] defaultVisiblePoints = new Vector3[1];
	
	/// <summary>
	/// Keyed by iterator instance, so the same IEnumerator object is started only once.
	/// </summary>
	private HashSet<IEnumerator> entityCoroutines = new HashSet<IEnumerator>();
	
	protected GameEntity()
	{
	}
	
	public GameEntity.SeenStates SeenState
	{
		get
		{
			return this.seenState;
		}
	}
	
	/// <summary>
	/// Returns true only when the entity was not already seen. The seen state only goes up: seeing
	/// as Full and then as Partial leaves it Full. A positive persistDuration replaces any existing
	/// timer; the default -1 leaves an existing timer as it is.
	/// </summary>
	public bool SeeGameEntity(GameEntity gameEntity, float persistDuration = -1f, GameEntity.SeenStates newSeenState = GameEntity.SeenStates.Full)
	{
		if (gameEntity == this)
		{
			return false;
		}
		if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled)
		{
			return false;
		}

		bool result = this.visibleGameEntities.Add(gameEntity);
		gameEntity.gameEntitiesVisibleTo.Add(this);
		if (newSeenState > gameEntity.seenState)
		{
			gameEntity.seenState = newSeenState;
		}
		if (persistDuration > 0f)
		{
			this.persistVisibility.Remove(gameEntity);
			this.persistVisibility.Add(gameEntity, persistDuration);
		}
		return result;
	}
	
	public void UnSeeGameEntity(GameEntity gameEntity)
	{
		if (gameEntity == this)
		{
			return;
		}
		if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled)
		{
			return;
		}
		// While a persistence timer runs, the link is kept.
		if (this.persistVisibility.Count > 0 && this.persistVisibility.ContainsKey(gameEntity))
		{
			return;
		}
		if (this.visibleGameEntities.Count > 0)
		{
			this.visibleGameEntities.Remove(gameEntity);
		}
		if (gameEntity.gameEntitiesVisibleTo.Count > 0)
		{
			gameEntity.gameEntitiesVisibleTo.Remove(this);
		}
	}
	
	public bool SeenOnceByPlayer
	{
		get
		{
			return this.seenOnce;
		}
	}
	
	/// <summary>
	/// Passing true marks the entity as already seen by the player, so a StaysVisible entity
	/// reports Visible at once.
	/// </summary>
	public void ResetSeenState(bool overrideDefault = false)
	{
		this.seenState = GameEntity.SeenStates.None;
		this.seenOnce = overrideDefault;
	}
	
	/// <summary>
	/// Reading this has a side effect: the first time it yields Visible, it sets seenOnce and calls
	/// OnFirstSightingByPlayer. Disabled always wins. StaysVisible stays Visible after any
	/// sighting. Default, and StaysVisible before a sighting, need enough seen state and a
	/// DeadnautAgentGameEntity among the watchers.
	/// </summary>
	public GameEntity.GameEntityVisibilityStates Visibility
	{
		get
		{
			if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled)
			{
				return GameEntity.GameEntityVisibilityStates.NotVisible;
			}
			if (this.seenOnce && this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.StaysVisible)
			{
				return GameEntity.GameEntityVisibilityStates.Visible;
			}
			GameEntity.GameEntityVisibilityStates result = GameEntity.GameEntityVisibilityStates.NotVisible;
			if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.AlwaysVisible)
			{
				result = GameEntity.GameEntityVisibilityStates.Visible;
			}
			else if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.NeverVisible)
			{
				result = GameEntity.GameEntityVisibilityStates.NotVisible;
			}
			else
			{
				// For example, with requiresFullSeenState set and seenState at Partial, this is
				// false.
				bool seenEnough = !this.requiresFullSeenState || (this.requiresFullSeenState && this.seenState == GameEntity.SeenStates.Full);
				if (seenEnough && this.gameEntitiesVisibleTo.Count > 0 && this.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.Visible)
				{
					result = GameEntity.GameEntityVisibilityStates.Visible;
				}
			}
			if (!this.seenOnce && result == GameEntity.GameEntityVisibilityStates.Visible)
			{
				this.seenOnce = true;
				this.OnFirstSightingByPlayer();
			}
			return result;
		}
	}
	
	public bool CanSeeGameEntity(GameEntity entity)
	{
		return this.visibleGameEntities.Contains(entity);
	}
	
	/// <summary>
	/// Visible when any watcher is a T or a subclass of T, because of the is test.
	/// </summary>
	public GameEntity.GameEntityVisibilityStates GetVisibilityToEntityType<T>() where T : GameEntity
	{
		if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled)
		{
			return GameEntity.GameEntityVisibilityStates.NotVisible;
		}
		foreach (GameEntity gameEntity in this.gameEntitiesVisibleTo)
		{
			if (gameEntity is T)
			{
				return GameEntity.GameEntityVisibilityStates.Visible;
			}
		}
		return GameEntity.GameEntityVisibilityStates.NotVisible;
	}
	
	/// <summary>
	/// Both list overloads clear and refill the caller's list, ignore Disabled handling and do
	/// nothing for null.
	/// </summary>
	public void GetVisibleGameEntities(List<GameEntity> entities)
	{
		if (entities != null)
		{
			entities.Clear();
			entities.AddRange(this.visibleGameEntities);
		}
	}
	
	public void GetVisibleGameEntities<T>(List<T> entities) where T : GameEntity
	{
		if (entities != null)
		{
			entities.Clear();
			entities.AddRange(this.visibleGameEntities.OfType<T>());
		}
	}
	
	public GameEntity[] GetVisibleGameEntities()
	{
		// Returns a new empty array on each call in these cases.
		if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled || this.visibleGameEntities.Count == 0)
		{
			return new GameEntity[0];
		}
		return this.visibleGameEntities.ToArray<GameEntity>();
	}
	
	public GameEntity[] GetGameEntitiesVisibleTo()
	{
		if (this.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled || this.gameEntitiesVisibleTo.Count == 0)
		{
			return new GameEntity[0];
		}
		return this.gameEntitiesVisibleTo.ToArray<GameEntity>();
	}
	
	/// <summary>
	/// First removes this entity from each partner's mirror set, so no other entity keeps a link to
	/// it, then clears its own sets and resets the seen state and seenOnce.
	/// </summary>
	public void ClearVisibilityInformation()
	{
		foreach (GameEntity gameEntity in this.gameEntitiesVisibleTo)
		{
			gameEntity.visibleGameEntities.Remove(this);
		}
		foreach (GameEntity gameEntity2 in this.visibleGameEntities)
		{
			gameEntity2.gameEntitiesVisibleTo.Remove(this);
		}
		this.persistVisibility.Clear();
		this.gameEntitiesVisibleTo.Clear();
		this.visibleGameEntities.Clear();
		this.ResetSeenState(false);
	}
	
	public virtual Vector3[] GetPointsVisibleFrom()
	{
		this.defaultVisiblePoints[0] = base.transform.position;
		return this.defaultVisiblePoints;
	}
	
	public GameModel GameModel
	{
		get
		{
			return this.gameModel;
		}
	}
	
	public T GetGameModel<T>() where T : GameModel
	{
		return this.gameModel as T;
	}
	
	public T GetUserInterfaceObject<T>() where T : UserInterfaceObject
	{
		// Direct cast: it throws InvalidCastException when the UI object is another type, and
		// yields null when there is none.
		return (T)this.uiObject;
	}
	
	public UserInterfaceObject GetUserInterfaceObject()
	{
		return this.uiObject;
	}
	
	private void Awake()
	{
		if (base.gameObject != null)
		{
			this.uiObject = base.gameObject.GetComponent<UserInterfaceObject>();
			// Setting noUserInterfaceObject silences this error for entities with no UI component.
			if (this.uiObject == null && !this.noUserInterfaceObject)
			{
				Debug.LogError("Game entity " + base.name + " can't find user interface object. If this object has no UI object, set noUserInterfaceObject to true.");
			}
		}
		if (GameEntity.cachedTimeManager == null)
		{
			GameEntity.cachedTimeManager = Singleton<TimeManager>.Instance;
		}
		EntityManager.RegisterGameEntity(this);
		this.OnAwake();
	}
	
	private void Start()
	{
		this.OnStart();
	}
	
	private void Update()
	{
		this.OnUpdate();
		// OnUpdate runs even while paused; the timers and tick hooks do not.
		if (GameEntity.cachedTimeManager.TimePaused)
		{
			return;
		}
		if (this.persistVisibility.Count > 0)
		{
			// Iterates over a copy of the keys, because the loop removes and writes dictionary
			// entries.
			using (var gameEntities = new PooledList<GameEntity>(this.persistVisibility.Keys))
			{
				for (int i = 0; i < gameEntities.Count; i++)
				{
					GameEntity gameEntity = gameEntities[i];
					float remainingTime = 0f;
					if (this.persistVisibility.TryGetValue(gameEntity, out remainingTime))
					{
						// For example, a 2 second timer at a DeltaTime of 0.5 reaches 0 on the
						// fourth unpaused frame and its entry is removed.
						remainingTime -= 1f * TimeManager.DeltaTime;
						if (remainingTime <= 0f)
						{
							this.persistVisibility.Remove(gameEntity);
						}
						else
						{
							this.persistVisibility[gameEntity] = remainingTime;
						}
					}
				}
			}
		}
		// Logic tick runs before the game tick on each unpaused frame.
		this.OnGameLogicTick();
		this.OnGameTick();
	}
	
	protected virtual void OnGameTick()
	{
	}
	
	protected virtual void OnGameLogicTick()
	{
	}
	
	protected virtual void OnAwake()
	{
	}
	
	protected virtual void OnStart()
	{
	}
	
	protected virtual void OnUpdate()
	{
	}
	
	public void FinaliseGeneration()
	{
		// Subclass finalisation runs before subscribers are notified.
		this.FinaliseEntityGeneration();
		this.OnPostGenerationFinalisation();
	}
	
	protected virtual void FinaliseEntityGeneration()
	{
	}
	
	public virtual void OnFirstSightingByPlayer()
	{
	}
	
	public virtual void ResetGameEntity()
	{
		// Default reset falls back to running OnStart again, with a warning.
		Debug.LogWarning("GameEntity " + (base.GetType()).Name + " does not have a ResetGameEntity implementation! Calling OnStart instead.");
		this.OnStart();
	}
	
	public bool DestroyOnRecycle
	{
		get
		{
			return this.destroyOnRecycle;
		}
	}
	
	public void Recycle(bool forceDestroyEntity = false)
	{
		foreach (IEnumerator coroutine in this.entityCoroutines)
		{
			this.StopSelfEnablingCoroutine(coroutine);
		}
		this.entityCoroutines.Clear();
		this.ClearVisibilityInformation();
		// A forced destroy always wins; otherwise the serialized destroyOnRecycle flag decides.
		if (!forceDestroyEntity)
		{
			forceDestroyEntity = this.DestroyOnRecycle;
		}
		EntityManager.RecycleEntity(this, forceDestroyEntity);
	}
	
	public virtual void Delete()
	{
		Debug.LogWarning("Delete called on Entity that does not support it.");
	}
	
	/// <summary>
	/// Sets the model only when none is held, and null clears it. Any other model, including the
	/// same one again, logs an error and keeps the old model.
	/// </summary>
	public void AssignModel(GameModel model)
	{
		if (this.gameModel == null)
		{
			this.gameModel = model;
		}
		else if (model == null)
		{
			this.gameModel = null;
		}
		else
		{
			Debug.LogError("Attempted to assign model to entity that already has a model!");
		}
	}
	
	public void StartEntityLifetimeCoroutine(IEnumerator coroutine)
	{
		// Each call of an iterator method returns a new IEnumerator, so this blocks only repeat
		// starts of the same instance.
		if (!this.entityCoroutines.Contains(coroutine))
		{
			this.entityCoroutines.Add(coroutine);
			this.StartSelfEnablingCoroutine(coroutine);
		}
	}
	
	protected bool DoHitCheckOnGameEntity(Combat.Projectile projectile)
	{
		Collider ownCollider = base.GetComponent<Collider>();
		if (ownCollider == null)
		{
			return false;
		}
		// The hit point is pushed along the flight direction by the offset. For example, position
		// (0,0,2), direction (0,0,1) and offset 0.5 give (0,0,2.5).
		Vector3 collisionPosition = projectile.Position + projectile.Direction * projectile.CollisionPositionOffset;
		// Floor of 0.001 keeps the ray length positive when the projectile has not moved.
		float maxDistance = Mathf.Max(0.001f, Vector3.Distance(projectile.PreviousPosition, collisionPosition));
		Ray ray = new Ray(collisionPosition, projectile.ReverseDirection);
		// A point inside the bounding box counts as a hit before any ray test.
		if (ownCollider.bounds.Contains(collisionPosition))
		{
			return true;
		}
		// A zero reverse direction gives no ray to cast, so this is a miss.
		if (projectile.ReverseDirection == Vector3.zero)
		{
			return false;
		}
		RaycastHit raycastHit;
		// Casts backwards from the hit point toward the previous position, to catch colliders
		// passed through within one step.
		return ownCollider.Raycast(ray, out raycastHit, maxDistance);
	}
	
	public enum GameEntityVisibilityStates
	{
		NotVisible,
		Visible
	}
	
	public enum GameEntityVisibilityHandling
	{
		Default,
		AlwaysVisible,
		NeverVisible,
		StaysVisible,
		Disabled
	}
}
