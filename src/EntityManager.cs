/*
 * Keeps an index of live GameEntity objects by runtime type and by each base type, pools recycled
 * entities by name, and supplies combat targets, blocked points and occluded points to other
 * systems. RegisterGameEntity and UnregisterGameEntity update the type index and the three
 * interface sets, then rebuild the point caches. Start also schedules that rebuild on a timer.
 * GetNewGameEntityForWorld reuses a pooled entity when one is waiting under the generated name;
 * otherwise it loads a prefab from Resources, caches it and instantiates it. RecycleEntity either
 * destroys an entity or returns it to that pool, and the type queries add an empty entry for any
 * type they have not seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Combat;

/// <summary>
/// GameEntity manager.
/// </summary>
public sealed class EntityManager : Singleton<EntityManager>, ICombatTargetsProvider, IGameEntityPathCollisionProvider, IGameEntityOcclusionProvider
{
    GameObject entityPoolObject;
    /// <summary>
    /// An entity is added under its own class and under every base class above MonoBehaviourBase,
    /// so a lookup by a base type also returns its subclasses; being sets, they ignore repeat
    /// registrations.
    /// </summary>
    Dictionary<Type, HashSet<GameEntity>> entities = new Dictionary<Type, HashSet<GameEntity>>(ReflectionUtilities.TypeComparer.Comparer);
    /// <summary>
    /// Stacks of inactive entities keyed by GameObject name. RecycleEntity pushes under entity.name
    /// and GetNewGameEntityForWorld pops under the generated hierarchy name, so the two match only
    /// because new instances are given that hierarchy name.
    /// </summary>
    Dictionary<string, Stack<GameEntity>> entityPools = new Dictionary<string, Stack<GameEntity>>(StringComparer.Ordinal);
    /// <summary>
    /// Filled lazily by ModelToEntity and cleared per entity in Unregister.
    /// </summary>
    Dictionary<GameModel, GameEntity> modelToEntity = new Dictionary<GameModel, GameEntity>();

    private HashSet<IGameEntityOccluder> visionOccluders = new HashSet<IGameEntityOccluder>();
    private HashSet<IGameEntityPathCollider> pathColliders = new HashSet<IGameEntityPathCollider>();
    private HashSet<ICombatTarget> combatTargets = new HashSet<ICombatTarget>();

    /// <summary>
    /// Static, so loaded prefabs are shared by every EntityManager instance; each prefab is loaded
    /// from Resources at most once per entity type and prefab name.
    /// </summary>
    private static Dictionary<Type, Dictionary<string, GameObject>> gameEntityPrefabCache = new Dictionary<Type, Dictionary<string, GameObject>>(ReflectionUtilities.TypeComparer.Comparer);

    /// <summary>
    /// The provider interfaces hand out these same sets, so callers see their contents change in
    /// place on each rebuild rather than receiving a copy.
    /// </summary>
    private HashSet<Point> cachedPathColliders = new HashSet<Point>();
    private HashSet<Point> cachedOccluders = new HashSet<Point>();

    //ICombatTargetsProvider
    IEnumerable<ICombatTarget> ICombatTargetsProvider.GetAvailableCombatTargets() => combatTargets;
    //IGameEntityPathCollisionProvider
    HashSet<Point> IGameEntityPathCollisionProvider.GetBlockedPoints() => cachedPathColliders;
    //IGameEntityOcclusionProvider
    HashSet<Point> IGameEntityOcclusionProvider.GetOccludedPoints() => cachedOccluders;

    void Start()
    {
        // The pool root is created inactive, so recycled entities parented under it are hidden
        // from the scene.
        if(Instance.entityPoolObject == null)
        {
            var poolObject = new GameObject();
            poolObject.name = "Entity Pool";
            poolObject.transform.position = Vector3.zero;
            poolObject.transform.rotation = Quaternion.identity;
            poolObject.SetActive(false);
            Instance.entityPoolObject = poolObject;
        }

        // Entity positions and flags can change without any registration call, so the caches are
        // also rebuilt every 0.05 seconds after a one-second delay; the string must match the
        // method name.
        InvokeRepeating("UpdateGameEntityProviderCaches", 1f, 0.05f);
    }

    /// <summary>
    /// Recurses up the class chain. For a class X deriving from GameEntity, which derives from
    /// MonoBehaviourBase, the entity is added to the X set, then to the GameEntity set, and the
    /// walk stops there.
    /// </summary>
    void Register(GameEntity entity, Type entityType = null)
    {
        if(entityType == null)
        {
            entityType = entity.GetType();
        }

        if(!entities.ContainsKey(entityType))
        {
            entities.Add(entityType, new HashSet<GameEntity>());
        }
        entities[entityType].Add(entity);

        if(entityType.BaseType != typeof(MonoBehaviourBase))
        {
            Register(entity, entityType.BaseType);
        }
    }

    /// <summary>
    /// Mirrors Register level by level. The model mapping is removed at every level of the
    /// recursion; repeating that removal has no further effect.
    /// </summary>
    void Unregister(GameEntity entity, Type entityType = null)
    {
        if (entityType == null)
        {
            entityType = entity.GetType();
        }

        if (entities.ContainsKey(entityType))
        {
            entities[entityType].Remove(entity);
        }

        if (entityType.BaseType != typeof(MonoBehaviourBase))
        {
            Unregister(entity, entityType.BaseType);
        }

        if(entity.GameModel != null)
        {
            modelToEntity.Remove(entity.GameModel);
        }
    }

    /// <summary>
    /// Registers a game entity.
    /// </summary>
    /// <param name="entity">The entity to register.</param>
    public static void RegisterGameEntity(GameEntity entity)
    {
        Instance.Register(entity);
        Instance.AddCombatTarget(entity);
        Instance.AddPathCollider(entity);
        Instance.AddVisionOccluders(entity);

        // Rebuilt at once so a newly registered collider or occluder counts straight away instead
        // of after the next timer tick.
        Instance.UpdateGameEntityProviderCaches();
    }

    /// <summary>
    /// Unregisters a game entity.
    /// </summary>
    /// <param name="entity">The entity to unregister.</param>
    public static void UnregisterGameEntity(GameEntity entity)
    {
        Instance.Unregister(entity);
        Instance.RemoveCombatTarget(entity);
        Instance.RemovePathCollider(entity);
        Instance.RemoveVisionOccluder(entity);

        Instance.UpdateGameEntityProviderCaches();
    }

    /// <summary>
    /// Gets all entities of a specified type including sub-types.
    /// </summary>
    /// <typeparam name="T">The type of entity to get.</typeparam>
    /// <returns>List of entities.</returns>
    public static IEnumerable<T> GetEntitiesOfType<T>() where T : GameEntity
    {
        // Returns a new set of cast entities, so callers may register or unregister entities while
        // iterating over the result.
        HashSet<GameEntity> list;
        if(!Instance.entities.TryGetValue(typeof(T), out list))
        {
            list = new HashSet<GameEntity>();
            Instance.entities.Add(typeof(T), list);
        }
        return new HashSet<T>(list.Cast<T>());
    }

    /// <summary>
    /// Returns the live set with no copy; registering or unregistering an entity of that type while
    /// enumerating it makes HashSet enumeration throw.
    /// </summary>
    public static IEnumerable<GameEntity> GetUncastEntitiesOfType<T>() where T : GameEntity
    {
        HashSet<GameEntity> list;
        if (!Instance.entities.TryGetValue(typeof(T), out list))
        {
            list = new HashSet<GameEntity>();
            Instance.entities.Add(typeof(T), list);
        }
        return list;
    }

    public static IEnumerable<GameEntity> GetEntitiesOfType(Type type)
    {
        HashSet<GameEntity> list;
        if (!Instance.entities.TryGetValue(type, out list))
        {
            list = new HashSet<GameEntity>();
            Instance.entities.Add(type, list);
        }
        return list;
    }

    /// <summary>
    /// The target is cleared first and the fastest add path is chosen by its concrete type. With a
    /// List, an entity matching two of the given types, such as a type and its base, appears twice;
    /// a HashSet keeps it once.
    /// </summary>
    public static void GetEntitiesOfTypes(ICollection<GameEntity> entityList, params Type[] types)
    {
        entityList.Clear();

        if (types == null || types.Length == 0) return;

        var castAsList = entityList as List<GameEntity>;
        var castAsHashSet = entityList as HashSet<GameEntity>;

        for (int i = 0; i < types.Length; i++)
        {
            var listOfEntities = GetEntitiesOfType(types[i]);
            if (castAsList != null)
            {
                castAsList.AddRange(listOfEntities);
            }
            else if (castAsHashSet != null)
            {
                castAsHashSet.UnionWith(listOfEntities);
            }
            else
            {
                foreach (var entity in listOfEntities)
                {
                    entityList.Add(entity);
                }
            }
        }
    }

    /// <summary>
    /// Gets a single entity of the specified type.
    /// </summary>
    /// <typeparam name="T">Type of entity to get.</typeparam>
    /// <returns>The first entity found or null if none found.</returns>
    public static T GetSingleEntityOfType<T>() where T : GameEntity
    {
        if (!Instance.entities.ContainsKey(typeof(T)))
        {
            Instance.entities.Add(typeof(T), new HashSet<GameEntity>());
        }
        // HashSet order is undefined, so when several entities of the type exist, which one is
        // returned is not fixed.
        var entity = (T)Instance.entities[typeof(T)].FirstOrDefault();
        return entity;
    }

    public static bool DoesEntityExist(GameEntity entity)
    {
        HashSet<GameEntity> list;
        // Looks only in the set for the entity's exact runtime type, which holds every registered
        // instance of that type.
        if (Instance.entities.TryGetValue(entity.GetType(), out list))
        {
            return list.Contains(entity);
        }
        return false;
    }

    /// <summary>
    /// Finds the entity from a GameModel.
    /// </summary>
    /// <param name="model">The GameModel associated with the entity.</param>
    /// <param name="typeHint">If the type is known, pass it in for faster results.</param>
    /// <returns>The GameEntity associated with the GameModel, if one exists.</returns>
    public static GameEntity ModelToEntity(GameModel model, Type typeHint = null)
    {
        GameEntity entity;
        // On a cache miss, scans all entities, or only those of typeHint, and caches the first
        // match. A miss is not cached, so repeated lookups for an unmatched model rescan each
        // time. The model must not be null, since it is a dictionary key.
        if (!Instance.modelToEntity.TryGetValue(model, out entity))
        {
            var entities = typeHint == null ? GetEntitiesOfType<GameEntity>() : GetEntitiesOfType(typeHint);
            foreach (var modelEntity in entities)
            {
                if (modelEntity.GameModel == model)
                {
                    entity = modelEntity;
                    Instance.modelToEntity.Add(model, entity);
                    break;
                }
            }
        }
        return entity;
    }

    public static T ModelToEntity<T>(GameModel model) where T : GameEntity
    {
        return ModelToEntity(model, typeof(T)) as T;
    }

    /// <summary>
    /// Gets all entities that exist.
    /// </summary>
    /// <returns>A iterable of all entities.</returns>
    public static IEnumerable<GameEntity> GetAllEntities()
    {
        return GetEntitiesOfType<GameEntity>();
    }

    public static void RecycleEntity(GameEntity entity, bool destroy)
    {
        if(entity == null)
        {
            return;
        }

        // Deactivated before unregistering and before it is either destroyed or parked in the
        // pool.
        entity.gameObject.SetActive(false);

        UnregisterGameEntity(entity);

        if(destroy)
        {
            Destroy(entity.gameObject);
        }
        else
        {
            Stack<GameEntity> poolStack;
            // The pool key is the object's current name, which GetNewGameEntityForWorld set to the
            // hierarchy name.
            if(!Instance.entityPools.TryGetValue(entity.name, out poolStack))
            {
                poolStack = new Stack<GameEntity>();
                Instance.entityPools.Add(entity.name, poolStack);
            }
            // Parenting under the inactive pool root keeps the entity hidden until it is reused.
            entity.transform.parent = Instance.entityPoolObject.transform;
            entity.transform.position = Vector3.zero;
            poolStack.Push(entity);
        }
    }

    public static T GetNewGameEntityForWorld<T>(Transform parent, Vector3 position = new Vector3(), GameModel model = null, string subTypeName = null) where T : GameEntity
    {
        return (T)GetNewGameEntityForWorld(typeof(T), parent, position, model, subTypeName);
    }

    public static GameEntity GetNewGameEntityForWorld(Type entityType, Transform parent, Vector3 position = new Vector3(), GameModel model = null, string subTypeName = null)
    {
        string hierarchyName;
        string prefabName;
        // For type EnemyGameEntity with subTypeName "Boss", hierarchyName is "BossEnemy" and
        // prefabName is "BossEnemyPrefab", loaded from "Prefabs/BossEnemyPrefab".
        GenerateInternalNames(entityType, subTypeName, out hierarchyName, out prefabName);

        Stack<GameEntity> poolStack;
        if(Instance.entityPools.TryGetValue(hierarchyName, out poolStack) && poolStack.Count > 0)
        {
            var poolEntity = poolStack.Pop();
            poolEntity.transform.parent = parent;
            poolEntity.transform.position = position;
            // Pooled path: the entity is placed, reset and registered, then its model is cleared
            // and set, and the object is activated last.
            poolEntity.ResetGameEntity();

            UserInterfaceObject uiObject = poolEntity.GetUserInterfaceObject();
            // Pooled entities are expected to have a UI object, since its result is used without a
            // null check.
            uiObject.ResetUserInterfaceObject();

            EntityManager.RegisterGameEntity(poolEntity);

            poolEntity.AssignModel(null);
            poolEntity.AssignModel(model);
            poolEntity.gameObject.SetActive(true);

            return poolEntity;
        }

        Dictionary<string, GameObject> prefabList;
        // Each type gets its own prefab dictionary, so the same prefab name under two types is
        // loaded and stored separately.
        if(!gameEntityPrefabCache.TryGetValue(entityType, out prefabList))
        {
            prefabList = new Dictionary<string, GameObject>(StringComparer.Ordinal);
            gameEntityPrefabCache.Add(entityType, prefabList);
        }

        GameObject entityPrefab;
        if(!prefabList.TryGetValue(prefabName, out entityPrefab))
        {
            entityPrefab = (GameObject)Resources.Load("Prefabs/" + prefabName);
            // Fails loudly when no prefab exists at that path, instead of handing back a null
            // entity.
            if (entityPrefab == null)
            {
                throw new Exception("Prefab does not exist for GameEntity type - " + prefabName);
            }
            prefabList.Add(prefabName, entityPrefab);
        }

        var newEntityObject = Instantiate(entityPrefab);
        // Naming the object with hierarchyName lets RecycleEntity pool it under the key this
        // method pops from later.
        newEntityObject.name = hierarchyName;
        var newEntity = newEntityObject.GetComponent<GameEntity>();
        newEntity.AssignModel(model);
        newEntityObject.transform.parent = parent;
        newEntityObject.transform.position = position;

        return newEntity;
    }

    private static void GenerateInternalNames(Type type, string subTypeName, out string hierarchyName, out string prefabName)
    {
        if(!string.IsNullOrEmpty(subTypeName))
        {
            // Replace removes every occurrence of "GameEntity" in the type name, not only a
            // suffix.
            hierarchyName = subTypeName + type.Name.Replace("GameEntity", string.Empty);
        }
        else
        {
            hierarchyName = type.Name.Replace("GameEntity", string.Empty);
        }

        prefabName = hierarchyName + "Prefab";
    }

    void AddVisionOccluders(GameEntity entity)
    {
        var occluder = entity as IGameEntityOccluder;
        if (occluder != null)
        {
            visionOccluders.Add(occluder);
        }
    }

    void RemoveVisionOccluder(GameEntity entity)
    {
        var occluder = entity as IGameEntityOccluder;
        if (occluder != null)
        {
            visionOccluders.Remove(occluder);
        }
    }

    void AddPathCollider(GameEntity entity)
    {
        var collider = entity as IGameEntityPathCollider;
        if (collider != null)
        {
            pathColliders.Add(collider);
        }
    }

    void RemovePathCollider(GameEntity entity)
    {
        var collider = entity as IGameEntityPathCollider;
        if (collider != null)
        {
            pathColliders.Remove(collider);
        }
    }

    /// <summary>
    /// Removes only the collider entry; the cached blocked point stays until the next rebuild.
    /// </summary>
    public static void UnregisterPathCollider(GameEntity entity)
    {
        Instance.RemovePathCollider(entity);
    }

    void AddCombatTarget(GameEntity entity)
    {
        var combatTarget = entity as ICombatTarget;
        if (combatTarget != null)
        {
            combatTargets.Add(combatTarget);
        }
    }

    void RemoveCombatTarget(GameEntity entity)
    {
        var combatTarget = entity as ICombatTarget;
        if (combatTarget != null)
        {
            combatTargets.Remove(combatTarget);
        }
    }

    /// <summary>
    /// Adds only the combat target entry; the type index and the other sets are untouched.
    /// </summary>
    public static void RegisterCombatTarget(GameEntity target)
    {
        Instance.AddCombatTarget(target);
    }

    /// <summary>
    /// Empties the source sets but not the cached point sets, which become empty at the next
    /// UpdateGameEntityProviderCaches call.
    /// </summary>
    public static void ClearGameEntityProvidersCaches()
    {
        Instance.pathColliders.Clear();
        Instance.visionOccluders.Clear();
        Instance.combatTargets.Clear();
    }

    void UpdateGameEntityProviderCaches()
    {
        // Only colliders with IsCollidable set add their Position, and several at the same Point
        // collapse into one entry.
        cachedPathColliders.Clear();
        foreach(var collider in pathColliders)
        {
            if(collider.IsCollidable)
            {
                cachedPathColliders.Add(collider.Position);
            }
        }

        cachedOccluders.Clear();
        foreach (var occluder in visionOccluders)
        {
            // Occluders with IsOccluding set add their Position, duplicates collapsing as with the
            // colliders above.
            if (occluder.IsOccluding)
            {
                cachedOccluders.Add(occluder.Position);
            }
        }
    }
}
