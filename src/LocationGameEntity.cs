/*
 * Builds one location from its model and answers grid, placement, pathing, visibility, power and
 * projectile-collision queries while it is loaded. GenerateLocation instantiates a prefab per
 * partition model and RegisterGridInformation records each partition cell under rounded world-grid
 * indices. FinaliseWorldGrid then rebases every cell so the top-left one is model (0,0), with
 * model Y growing towards negative world z, and builds the pathfinder's walkable grid.
 * WorldToModelPosition and ModelToWorldPosition rely on the topLeftBounds kept by those passes.
 * LoadLocation refuses to run while another location is loaded; it generates, sets up the UI and
 * starts a coroutine that clears the visibility, pathing and damaged-power caches every 0.2
 * seconds. UnloadLocation recycles the location's entities and clears the providers and static
 * state.
 */
using Combat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class LocationGameEntity : GameEntity, ICombatWorldCollisionProvider
{
	public bool locationGenerated;

	/// <summary>
	/// Enemies allowed per accessible room before SpawnEnemyFromRandomPortal stops spawning; the
	/// cap is the accessible room count times this value.
	/// </summary>
	public int maxSpawnRate = 1;

	private SectorGameEntity parentSector;

	/// <summary>
	/// Lazily rebuilt by IsPartitionPowerDamaged and emptied by UpdateCaches every 0.2 seconds.
	/// </summary>
	private HashSet<PartitionGameEntity> partitionsWithDamagedPower = new HashSet<PartitionGameEntity>();

	/// <summary>
	/// The single location that static callers reach through CurrentLocation; set by LoadLocation,
	/// by OnAwake when still null, and cleared by UnloadLocation.
	/// </summary>
	private static LocationGameEntity currentLocation;

	private bool inGenerationMode = false;

	/// <summary>
	/// Set when a rebuild of partitionsWithDamagedPower found nothing, so that an empty set is not
	/// rebuilt on every call until UpdateCaches resets it.
	/// </summary>
	private bool noDamagedPowerPartitions;

	/// <summary>
	/// Holds the smallest X index and the largest Y index seen by RegisterGridInformation; both
	/// start at zero, so X never rises above 0 and Y never falls below 0. It is the offset between
	/// world-grid indices and model coordinates.
	/// </summary>
	private Point topLeftBounds = new Point();

	/// <summary>
	/// Makes FinaliseWorldGrid run once per generation; GenerateLocation resets it, and
	/// GenerateLocationOutline returns nothing while it is false.
	/// </summary>
	private bool gridFinalised = false;

	/// <summary>
	/// Before FinaliseWorldGrid this is keyed by rounded world-grid indices (x/increment,
	/// z/increment); afterwards by model coordinates. Values are the world-space cell centres.
	/// </summary>
	private Dictionary<Point, Vector3> locationGrid = new Dictionary<Point, Vector3>();

	/// <summary>
	/// Maps each cell to the identifier of the partition that owns it, using the same keys as
	/// locationGrid before and after finalisation.
	/// </summary>
	private Dictionary<Point, int> partitionOwner = new Dictionary<Point, int>();

	private PathFinder pathFinder;

	/// <summary>
	/// Supplies the dynamically blocked cells for placement and path queries; assigned in
	/// GenerateLocation and set to null on unload.
	/// </summary>
	private IGameEntityPathCollisionProvider pathCollidersProvider;

	private IGameEntityOcclusionProvider visionOcclusionProvider;

	/// <summary>
	/// Filled only by FinaliseWorldGrid, keyed by partition identifier and holding model
	/// coordinates; GetAllCellsInPartition throws for an identifier it never saw.
	/// </summary>
	private Dictionary<int, HashSet<Point>> cellsInPartition = new Dictionary<int, HashSet<Point>>();

	private Dictionary<int, PartitionGameEntity> partitions = new Dictionary<int, PartitionGameEntity>();

	private Dictionary<PartitionGameModel, PartitionGameEntity> partitionsByModel = new Dictionary<PartitionGameModel, PartitionGameEntity>();

	private int mapWidth;

	private int mapHeight;

	/// <summary>
	/// With 5 cells per world unit, GetWorldGridIncrement gives 0.2, so one model cell is 0.2 world
	/// units wide.
	/// </summary>
	private static int worldGridSize = 5;

	/// <summary>
	/// Used for partition placement spacing in GenerateLocation; at 5 it gives the same 0.2
	/// increment as the world grid.
	/// </summary>
	private static int modelGridSize = 5;

	private static bool isLocationLoaded = false;

	/// <summary>
	/// Reused by GetAccessiblePointsAroundPoint to filter out agent positions without allocating a
	/// new set per call.
	/// </summary>
	private HashSet<Point> filterPointSet = new HashSet<Point>();

	/// <summary>
	/// Visibility results keyed by a from/to pair, each holding the visible flag and the
	/// through-diagonal flag; cleared every 0.2 seconds by UpdateCaches.
	/// </summary>
	private Dictionary<PathFinder.PointPair, bool[]> cachedVisibilityPoints = new Dictionary<PathFinder.PointPair, bool[]>(1024);

	/// <summary>
	/// Path results per point pair used by IsPointWithinDistanceAndAccessibleToPoint; UpdateCaches
	/// invalidates the lists rather than removing them.
	/// </summary>
	private Dictionary<PathFinder.PointPair, CacheList<Point>> cachedPathingPoints = new Dictionary<PathFinder.PointPair, CacheList<Point>>(1024);

	[SerializeField]
	private GameObject partitionAnchor;

	[SerializeField]
	private GameObject entityAnchor;

	[SerializeField]
	private GameObject artifactAnchor;

	[SerializeField]
	private GameObject nodeAnchor;

	private PartitionGameEntity startingPartition;

	private bool cachedVisibilityChecks = false;

	private static GameObject corridorPrefab;

	/// <summary>
	/// Partition prefabs keyed "widthxheight"; non-square sizes are registered under both
	/// orientations by InitialisePrefabs.
	/// </summary>
	private static Dictionary<string, GameObject> partitionPrefabs = new Dictionary<string, GameObject>();

	//Wall settings
	private readonly float floorHeight = 0f;

	/// <summary>
	/// A projectile above this height or below floorHeight counts as hitting the ceiling or floor
	/// in CollidesWithWorld.
	/// </summary>
	private readonly float ceilingHeight = 0.25f;

	/// <summary>
	/// One results object shared by every Raycast call, across all locations since it is static.
	/// </summary>
	private static PathFinder.VisResults raycastResult = new PathFinder.VisResults();

	/// <summary>
	/// Partitions that have already played their explosion; it stops the recursive cascade from
	/// exploding a partition twice.
	/// </summary>
	private HashSet<PartitionGameEntity> explodedPartitions = new HashSet<PartitionGameEntity>();

	private bool doingShipDestruction;

	/// <summary>
	/// Tests a projectile against the floor and ceiling heights, the grid boundary and wall cells,
	/// in that order. Any hit first applies structural damage and then reports true. Melee
	/// projectiles always report false.
	/// </summary>
	bool ICombatWorldCollisionProvider.CollidesWithWorld(Projectile projectile)
	{
		//Melee projectiles will work directly on the model grid, so we ignore them.
		if (projectile.SourceAttack is MeleeAttack)
			return false;

		//Check if hit floor or ceiling
		var position = projectile.Position;
		// Example: with the ceiling at 0.25, a projectile at y 0.3 hits the ceiling, and one at y
		// -0.01 hits the floor.
		if (position.y > ceilingHeight || position.y < floorHeight)
		{
			//Hit floor or ceiling
			DamageStructure(projectile);
			return true;
		}

		//Check valid point in the grid (no weird edge collision issues) and no wall
		var point = WorldToModelPosition(position, out bool foundModelPosition, skipCheck: false);
		// A position that maps to no registered cell is treated as a boundary hit; this check also
		// keeps the CollisionGrid index below within the array.
		if (!foundModelPosition)
		{
			//Hit a boundary
			DamageStructure(projectile);
			return true;
		}
		// The collision grid stores true for walkable cells, so false here means a wall or a gap
		// between partitions.
		if (!CollisionGrid[point.X, point.Y])
		{
			//Hit a wall
			DamageStructure(projectile);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Starts the knowledge manager's mission for this location's campaign mission; LoadLocation
	/// calls it right after generation.
	/// </summary>
	public void FirstEncounterSetup()
	{
		var locModel = GetGameModel<LocationGameModel>();
		DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(locModel.CampaignMission, false);
	}

	public Dictionary<Point, ArtifactGameModel> GetSentinelsAtPoints()
	{
		var locModel = GetGameModel<LocationGameModel>();
		// Builds a new dictionary from the artifacts whose HasComponentProperty check passes for
		// the furniture and offensive property types; changing it does not touch the model.
		var sentinelPoints = locModel.ArtifactPositions.Where(pointArtifact =>
			pointArtifact.Value.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)))
			.ToDictionary(p => p.Key, p => p.Value);
		return sentinelPoints;
	}

	public Dictionary<Point, ArtifactGameModel> GetDoorsAtPoints()
	{
		var locModel = GetGameModel<LocationGameModel>();

		// Keeps only door-profile artifacts whose hackable states include OPEN; doors without that
		// state are left out.
		var points = locModel.ArtifactPositions.Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
			.Where(a => a.artifact.Profile == ArtifactTemplateManager.FurnitureProfiles.DOOR && a.artifact.GetHackableStates().Contains(HackableStates.OPEN))
			.Select(a => a.pointArtifact)
			.ToDictionary(p => p.Key, p => p.Value);
		return points;
	}

	public Dictionary<Point, ArtifactGameModel> GetFurnitureAtPoints(bool includeDoors = false)
	{
		// An artifact must pass the furniture inclusion and match none of these excluded property
		// types; doors are also skipped unless includeDoors is true.
		HashSet<Type> inclusions = new HashSet<Type> { typeof(FurnitureProperty) };
		HashSet<Type> exclusions = new HashSet<Type> { typeof(CorpseProperty), typeof(OffensiveProperty), typeof(SpawnProperty), typeof(StartMarkerProperty), typeof(ControllerProperty) };

		var locModel = GetGameModel<LocationGameModel>();

		var points = locModel.ArtifactPositions.Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })				
			.Where(a => (includeDoors || a.artifact.Profile != ArtifactTemplateManager.FurnitureProfiles.DOOR) && a.artifact.HasComponentProperty(inclusions, exclusions))
			.Select(a => a.pointArtifact)
			.ToDictionary(p => p.Key, p => p.Value);
		return points;
	}

	public void PlaceEnemiesAtStartLocations()
	{
		HashSet<Point> placedEnemyPoints = new HashSet<Point>();
		var artifactPositions = GetGameModel<LocationGameModel>().ArtifactPositions;
		// The keys are copied to a list first, so a change to ArtifactPositions during placement
		// cannot break the enumeration. The shared placedEnemyPoints set stops two start markers
		// from being given the same substituted cell.
		foreach (var enemyPoint in artifactPositions.Keys.ToList())
		{
			var model = artifactPositions[enemyPoint];
			if (model.HasComponentProperty(typeof(StartMarkerProperty)))
				CurrentLocation.CreateAndPlaceEnemy(enemyPoint,
					(EnemyAgentGameModel)model.GetAgentOnStartMarker(), placedEnemyPoints);
		}
	}

	/// <summary>
	/// Returns false without placing when a deadnaut occupies the target partition (unless skipped)
	/// or when no free cell can be found. Otherwise it creates the entity, registers knowledge and
	/// records the cell in previousPlacedEnemyPoints. GetPartitionByModelPosition throws for a
	/// point no partition owns.
	/// </summary>
	public bool CreateAndPlaceEnemy(Point point, EnemyAgentGameModel enemyModel, HashSet<Point> previousPlacedEnemyPoints = null, bool skipDeadnautCheck = false, bool outputStats = false)
	{
		var partition = GetPartitionByModelPosition(point);

		//No one in this room
		if (!skipDeadnautCheck && EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Any(x => x.OccupiedPartition == partition))
			return false;

		//Substitute if point is blocked or occupied
		if (!CheckAndSubstitutePlacementPoint(point, out point, previousPlacedEnemyPoints))
			return false;

		//Check the enemy template
		if (enemyModel.template == null)
			throw new Exception("Can't place enemy, no enemy template");

		//Calculate the world spawn position
		var worldSpawnPosition = ModelToWorldPosition(point);
		// Model-to-world conversion always returns y 0, so the spawn height is taken from the
		// entity anchor.
		worldSpawnPosition.y = EntityAnchor.transform.position.y;

		//Create the enemy entity, finalising and registering it to the world
		var newEnemy = EntityManager.GetNewGameEntityForWorld<EnemyAgentGameEntity>(
			EntityAnchor.transform, worldSpawnPosition);
		newEnemy.AssignModel(enemyModel);
		// The entity is finalised before UpdateModelPosition, which gives it its grid cell and
		// places it in the world.
		newEnemy.FinaliseGeneration();
		
		//Setup model position and place agent in world
		newEnemy.UpdateModelPosition(point);
		
		//Register enemy's knowledge models
		if (enemyModel.Knowledge == null)
			DomainGameEntity.CurrentDomain.KnowledgeManager.Register(enemyModel);
		else if (!DomainGameEntity.CurrentDomain.KnowledgeManager.EnemyAgentIndividuals.ContainsKey(enemyModel)) DomainGameEntity.CurrentDomain.KnowledgeManager.EnemyAgentIndividuals.Add(enemyModel, enemyModel.Knowledge);
		// An enemy with no knowledge is registered; one that already has knowledge is added to the
		// individuals table only if missing. Its template is registered separately when the
		// template has no knowledge.
		if (enemyModel.template.Knowledge == null)
			DomainGameEntity.CurrentDomain.KnowledgeManager.Register(enemyModel.template);

		//Add to previous agent points if valid (i.e., not null)
		if (previousPlacedEnemyPoints != null)
			previousPlacedEnemyPoints.Add(point);

		//Give them the primary weapon if they had one equipped
		if (enemyModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY] != null && newEnemy.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK) == null)
			throw new Exception("Primary equipped - " + enemyModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY].name + " but not for attack. ");

		//Outputs stats if asked
		if (outputStats) enemyModel.OutputStatus();

		// The primary-weapon check above runs only after the enemy has been created, placed and
		// registered.
		return true;
	}

	public Dictionary<Point, ArtifactGameModel> GetPowerControllersAtPoints()
	{
		return GetGameModel<LocationGameModel>().GetPowerControllersAtPoints();
	}

	public float GetTotalWatcherPower()
	{
		var powerFactors = GetPowerDistribution();
		var secFactors = GetSecurityDistribution();

		// Security power scaled by a percentage factor. Example: SECURITY power 40 and
		// WATCHER_POWER 25 give 40 × 0.25 = 10. Both indexers throw if the key is absent.
		return (powerFactors[PlacesTemplateManager.PowerFactors.SECURITY] * (secFactors[PlacesTemplateManager.SecurityFactors.WATCHER_POWER] / 100f));
	}

	public float GetSignalDampeningStrength()
	{
		var powerFactors = GetPowerDistribution();
		var secFactors = GetSecurityDistribution();

		// Same formula as GetTotalWatcherPower, using the SIGNAL_DAMP percentage.
		return (powerFactors[PlacesTemplateManager.PowerFactors.SECURITY] * (secFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP] / 100f));
	}

	public float GetSentinelStrengthModifier()
	{
		var powerFactors = GetPowerDistribution();
		var secFactors = GetSecurityDistribution();

		// Same formula again, using the SENTINEL_POWER percentage.
		return (powerFactors[PlacesTemplateManager.PowerFactors.SECURITY] * (secFactors[PlacesTemplateManager.SecurityFactors.SENTINEL_POWER] / 100f));
	}

	public Dictionary<Point, ArtifactGameModel> GetEnemySpawnersAtPoints()
	{
		var locModel = GetGameModel<LocationGameModel>();

		var points = locModel.ArtifactPositions.Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
			.Where(a => a.artifact.HasComponentProperty(typeof(FurnitureProperty), typeof(SpawnProperty)))
			.Select(a => a.pointArtifact)
			.ToDictionary(p => p.Key, p => p.Value);
		return points;
	}

	public Dictionary<Point, ArtifactGameModel> GetMysteriousArtifactsAtPoints()
	{
		var locModel = GetGameModel<LocationGameModel>();

		var points = locModel.ArtifactPositions.Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
			.Where(a => a.artifact.HasComponentProperty(typeof(FurnitureProperty), typeof(ControllerProperty)))
			.Select(a => a.pointArtifact)
			.ToDictionary(p => p.Key, p => p.Value);
		return points;
	}

	public void RemoveArtifactFromModel(ArtifactGameModel artifact)
	{
		var model = GetGameModel<LocationGameModel>();
		model.RemoveArtifact(artifact);
	}

	/// <summary>
	/// Spawn an enemy at an enemy spawn portal, preferring ones not currently in view. Spawned enemies have been set up but not generated. If none available (i.e., all in view), None is returned.
	/// </summary>
	/// <returns>Model that spawned the enemy</returns>
	public ArtifactGameModel SpawnEnemyFromRandomPortal()
	{
		var enemySpawnersArtifactsAtPoints = GetEnemySpawnersAtPoints();
		if (!enemySpawnersArtifactsAtPoints.Any()) return null;

		var locModel = GetGameModel<LocationGameModel>();
		var currentEnems = locModel.Enemies.Count;
		// Example: 3 accessible rooms with maxSpawnRate 1 give a cap of 3. The test is strictly
		// greater, so a spawn still happens at exactly 3 enemies.
		var maxEnems = locModel.PartitionsKnowableAccessibleRoomsOnly.Count * maxSpawnRate;		
		if (currentEnems > maxEnems) return null;

		var enemiesPerRoom = GetPlacedEnemiesPerRoom();
		// Enemy density per room cell used for the per-room cap below.
		float enemiesPerRoomSize = 0.04f;

		// Each spawner's room cap is max(2, ceil(w × h × 0.04)). Example: a 10x10 room allows 4
		// and a 4x6 room gives 0.96, which rounds up to 1 and is then raised to 2. Rooms with no
		// enemies yet always qualify. The PointsToPartitions indexer throws if a spawner's point
		// has no partition.
		var validSpawners = enemySpawnersArtifactsAtPoints.Select(sp => new { sp, spPartition = locModel.PointsToPartitions[sp.Key] })
			.Select(a => new { a, maxPerRoom = Mathf.Max(2, Mathf.CeilToInt(a.spPartition.w * a.spPartition.h * enemiesPerRoomSize)) })
			.Where(a => !enemiesPerRoom.ContainsKey(a.a.spPartition) || 
				(enemiesPerRoom.ContainsKey(a.a.spPartition) && enemiesPerRoom[a.a.spPartition] < a.maxPerRoom))
			.Select(a => a.a.sp);
		if (!validSpawners.Any()) return null;

		// validSpawners is a lazy query, so it is evaluated again here; the result is the same
		// because enemiesPerRoom is not changed in between.
		var spawnEleRand = NumericUtilities.Random(validSpawners);

		var point = spawnEleRand.Key;
		var model = spawnEleRand.Value;

		var enemiesList = model.GetSpawnedAgentTemplates();
		// Chooses a template with probability proportional to its weight in the spawner's list.
		var enemyTemplate = NumericUtilities.RandomElementByWeight(enemiesList, kvp => kvp.Value).Key;
		if (enemyTemplate == null) throw new Exception("Cannot spawn enemy from " + model.name + "; no enemy templates associated with it. ");

		var agent = new EnemyAgentGameModel(enemyTemplate);
 
		// The enemy appears on a free cell next to the spawner rather than on the spawner itself;
		// with no free neighbour, nothing spawns.
		var availablePoints = GetAccessiblePointsAroundPoint(point);

		if (availablePoints.Count() > 0)
		{
			//Add the agent to world and model
			var placementPoint = NumericUtilities.Random(availablePoints);
			// The deadnaut check is skipped, so a spawner can place an enemy in an occupied room;
			// the spawner's model is returned only on success.
			if (CreateAndPlaceEnemy(placementPoint, agent, skipDeadnautCheck: true))
				return model;
			else return null;
		}
		else return null;
	}

	public Dictionary<PlacesTemplateManager.PowerFactors, int> GetPowerDistribution()
	{
		var model = GetGameModel<LocationGameModel>();
		return model.PowerFactors;
	}

	public Dictionary<PlacesTemplateManager.SecurityFactors, int> GetSecurityDistribution()
	{
		var model = GetGameModel<LocationGameModel>();
		return model.SecurityFactors;
	}

	public Dictionary<PlacesTemplateManager.PowerFactors, int> GetPowerDistributionForPartition(PartitionGameEntity partition)
	{
		var locModel = GetGameModel<LocationGameModel>();
		return locModel.GetPowerDistributionInPartition(partition.GetGameModel<PartitionGameModel>());
	}

	public float GetPowerInPartitionAsProportion(PartitionGameEntity partition)
	{
		var locModel = GetGameModel<LocationGameModel>();
		// Partition power as a share of all core power. Example: 50 in the partition with cores of
		// 100 and 150 gives 0.2. A zero total gives a float division by zero, not an exception.
		return (float)locModel.GetPowerInPartition(partition.GetGameModel<PartitionGameModel>()) / 
			(float)locModel.PowerCoreDistribution.Values.Sum();
	}

	public float GetPowerInCoreAsProportion(PartitionGameEntity partition)
	{
		var locModel = GetGameModel<LocationGameModel>();
		if (!locModel.PowerCoreDistribution.TryGetValue(partition.GetGameModel<PartitionGameModel>(), out int power))
			throw new Exception("Cannot get core proportion for partition, not a registered core");

		// The partition must be a registered core or this throws. Example: a core holding 100 out
		// of 250 gives 0.4.
		return (float)power / (float)locModel.PowerCoreDistribution.Values.Sum();
	}

	public void AdjustPowerToCore(PartitionGameEntity partition, bool increase)
	{
		var locModel = GetGameModel<LocationGameModel>();
		// Each adjustment moves 50 units of core distribution; any limits are up to
		// AdjustPowerCoreDistribution.
		locModel.AdjustPowerCoreDistribution(partition.GetGameModel<PartitionGameModel>(), increase ? 50 : -50);

	}

	public int GetPowerInCore(PartitionGameEntity partition)
	{
		var locModel = GetGameModel<LocationGameModel>();
		if (!locModel.PowerCoreDistribution.TryGetValue(partition.GetGameModel<PartitionGameModel>(), out int power))
			throw new Exception("Cannot get core for partition, not a registered core");

		return power;
	}

	/// <summary>
	/// Set the entries of a dictionary of visibility sets (passed in reference) to exclude off-screen, invisible or too-far-away deadnauts, this deadnaut, and to include loaded deadnauts in the same room.
	/// </summary>
	public void GetDeadnautVisibilityGroups(Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> visDict, bool includeSelfInGroup = false)
	{
		// Five world-grid cells, which is 1.0 world units at the 0.2 increment.
		var sensRange = 5 * GetWorldGridIncrement();

		var dn = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));

		// The dictionary is rebuilt from scratch, so dead, destroyed or partitionless deadnauts
		// simply get no entry.
		visDict.Clear();
		foreach (DeadnautAgentGameEntity de1 in dn)
		{
			if (MonoBehaviourBase.IsNullOrDestroyed(de1) || de1.IsDead || de1.GetGameModel<AgentGameModel>().IsDead)
			{
				visDict.Remove(de1);
				continue;
			}
			// An identifier of -1 marks a deadnaut that is outside every partition.
			if (de1.OccupiedPartitionIdentifier == -1)
			{
				visDict.Remove(de1);
				continue;
			}

			if (!visDict.TryGetValue(de1, out HashSet<DeadnautAgentGameEntity> deSet))
			{
				deSet = new HashSet<DeadnautAgentGameEntity>();
				visDict.Add(de1, deSet);
			}
			deSet.Clear();

			foreach (DeadnautAgentGameEntity de2 in dn)
			{
				// Sight and range are measured from de1; deadnauts in the
				// same partition are always grouped, visible or not.
				var canSee = de1.CanSeeGameEntity(de2) && Vector3.Distance(de1.transform.position, de2.transform.position) <= sensRange;
				// Because visibility is measured from de1, the groups need not be symmetric: de1
				// may list de2 while de2 does not list de1.
				if (de1.OccupiedPartitionIdentifier == de2.OccupiedPartitionIdentifier || canSee)
					deSet.Add(de2);

				// de1 always matches its own partition and is added, so it is removed again unless
				// the caller asks to keep it.
				if (!includeSelfInGroup)
					deSet.Remove(de1);
			}
		}
	}

	public bool PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies morphology, Point point)
	{
		// Enemy templates come from the domain's morphology table; an unknown morphology logs a
		// warning and places nothing.
		if (!DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.TryGetValue(morphology, out AgentTemplate template))
		{
			Debug.LogWarning("Could not find template for enemy morphology");
			return false;
		}

		var enemy = new EnemyAgentGameModel(template);
		return CreateAndPlaceEnemy(point, enemy, skipDeadnautCheck: true, outputStats: true);
	}

	public void PlaceSentinelAtCursor(Point point)
	{
		// The template is drawn at random from those with both furniture and combat properties;
		// the cursor point is not checked for blocking here.
		ArtifactTemplate template = NumericUtilities.Random(Singleton<RootTemplateManager>.Instance.artifacts.templatesWithFurnitureAndCombatProperties());
		ArtifactGameModel model = new ArtifactGameModel();
		model.FromTemplate(template);
		GetGameModel<LocationGameModel>().PlaceArtifact(point, model, true);

		// Unlike enemies, the sentinel keeps the y of 0 from ModelToWorldPosition instead of the
		// entity anchor's height.
		EntityManager.GetNewGameEntityForWorld<SentinelGameEntity>(EntityAnchor.transform, ModelToWorldPosition(point), model);
	}

	private Dictionary<PartitionGameModel, int> GetPlacedEnemiesPerRoom()
	{
		var locModel = GetGameModel<LocationGameModel>();
		Dictionary<PartitionGameModel, int> enemiesPerRoom = new Dictionary<PartitionGameModel, int>();
		// Counts enemies per partition model from their recorded points; an enemy whose point has
		// no partition entry is not counted.
		foreach (var kvp in locModel.Enemies)
		{
			PartitionGameModel p = null;
			if(locModel.PointsToPartitions.TryGetValue(kvp.Value, out p))
			{
				if (!enemiesPerRoom.ContainsKey(p))
					enemiesPerRoom.Add(p, 1);
				else enemiesPerRoom[p]++;
			}
		}
		return enemiesPerRoom;
	}

	protected override void OnGameLogicTick()
	{
	}

	public SectorGameEntity ParentSector
	{
		get { return parentSector; }
	}

	public void SetParentSector(SectorGameEntity sector)
	{
		parentSector = sector;
		// The location's transform is reparented under the sector; UnloadLocation reparents it
		// there again on exit.
		transform.parent = parentSector.transform;
	}

	public static LocationGameEntity CurrentLocation
	{
		get { return currentLocation; }
	}

	public static int ModelGridSize
	{
		get { return modelGridSize; }
	}
	
	public bool InGenerationMode
	{
		get { return inGenerationMode; }
	}

	public static bool IsLocationLoaded
	{
		get { return isLocationLoaded; }
	}

	public static void LoadLocation(LocationGameEntity location)
	{
		// Only one location may be loaded; UnloadLocation must run before loading another.
		if (isLocationLoaded)
			throw new Exception("A location is already loaded. Unload it first!");
		if (location.GameModel == null)
			throw new Exception("Location does not have a model, so it cannot be loaded!");
		// The current location is set before generation, so anything that reads CurrentLocation
		// during generation sees this one.
		currentLocation = location;

		//Generate the location
		location.GenerateLocation();

		//Piggyback onto this call for the sake of simplicity
		location.FirstEncounterSetup();

		// The UI steps below run after generation because they read the finished map size,
		// partitions and node graphs.
		currentLocation.gameObject.SetActive(true);

		var locationUI = location.GetUserInterfaceObject<LocationUserInterfaceObject>();
		locationUI.CreateLocationOutlineVisualEffect();
		locationUI.CreateLocationFogOfWar(location.MapWidth, location.MapHeight);
		locationUI.GenerateNodeGraphVisuals();
		locationUI.GenerateLocationSnapshotTextures();

		// The cache-clearing coroutine runs until UnloadLocation stops all coroutines on this
		// location; the loaded flag is set only after every step above has finished.
		currentLocation.StartCoroutine(currentLocation.UpdateCaches());
		isLocationLoaded = true;
	}

	public static void UnloadLocation()
	{
		if (!isLocationLoaded)
			throw new Exception("A location is not loaded!");

		// Stopping coroutines first ends UpdateCaches and any running destruction cascade before
		// the map data they use is torn down.
		currentLocation.StopAllCoroutines();

		TagViewControl.ClearAllTags();
		//Remove all projectiles -- map is gone
		Projectile.DestroyAllProjectiles();
		NodeGameEntity.ClearAllNodeData();
		NetworkNodeUserInterfaceObject.ClearAllNetworkNodeUIData();
		NetworkNodeGameEntity.ClearAllNetworkNodeData();
		PowerNodeGameEntity.ClearAllPowerNodeData();

		//All the entity types to return to their provider task lists
		HashSet<Type> typesToReturn = new HashSet<Type>();
		// Entities of these exact types, or whose direct base type is in this set, are recycled;
		// deeper subclasses and all other entities, deadnauts among them, are left alone.
		typesToReturn.Add(typeof(EnemyAgentGameEntity));
		typesToReturn.Add(typeof(AlienAgentGameEntity));
		typesToReturn.Add(typeof(DoorGameEntity));
		typesToReturn.Add(typeof(ArtifactGameEntity));
		typesToReturn.Add(typeof(PartitionGameEntity));
		typesToReturn.Add(typeof(WatcherGameEntity));
		typesToReturn.Add(typeof(WallGameEntity));
		typesToReturn.Add(typeof(NodeGameEntity));
		typesToReturn.Add(typeof(PowerNodeConnectorGameEntity));
		typesToReturn.Add(typeof(NetworkNodeConnectorGameEntity));
		typesToReturn.Add(typeof(SentinelGameEntity));
		typesToReturn.Add(typeof(EnemySpawnerGameEntity));
		typesToReturn.Add(typeof(PowerControllerGameEntity));
		typesToReturn.Add(typeof(PortalGameEntity));
		typesToReturn.Add(typeof(MysteriousArtifactGameEntity));

		// Clear all the caches - this is not perfect, as we invalidate more than we need to, however, we are furking with things at quite a low-level, and this is to the safe side.
		EntityManager.ClearGameEntityProvidersCaches();

		var allGameEntities = EntityManager.GetAllEntities();

		foreach (var ge in allGameEntities)
		{
			// Only one level of inheritance is checked through BaseType.
			var geType = ge.GetType();

			//Do specified recycling
			if (typesToReturn.Contains(geType) || typesToReturn.Contains(geType.BaseType))
				ge.Recycle(true);
		}

		var locationUI = currentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
		locationUI.DisableLocationFogOfWar();
		locationUI.ClearSubPowerLines();

		//Deactivate all deadnauts that were formerly in the location and move them back to the sector
		var deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
		// Deadnauts survive the unload: they are moved under the current sector and deactivated so
		// they are out of the scene until the next location.
		foreach (var deadnaut in deadnauts)
		{
			deadnaut.gameObject.transform.parent = SectorGameEntity.CurrentSector.transform;
			deadnaut.gameObject.SetActive(false);
		}

		//Reset the collider interfaces for the next location
		currentLocation.pathCollidersProvider = null;
		currentLocation.visionOcclusionProvider = null;

		currentLocation.gameObject.SetActive(false);
		currentLocation.transform.parent = currentLocation.ParentSector.transform;

		currentLocation = null;

		isLocationLoaded = false;
	}

	public float GetPowerInPartitionAsPercentage(PartitionGameEntity partition, bool scaleByMax = true)
	{
		if (partition == null)
			return 0f;

		// Returns a 0–1 fraction despite the name. Example: power 150 against max 100 clamps to 1,
		// and with scaleByMax false the divisor is a fixed 100.
		float power = GetGameModel<LocationGameModel>().GetPowerInPartition(partition.GetGameModel<PartitionGameModel>());
		float max = 100f;
		if (scaleByMax)
			max = GetGameModel<LocationGameModel>().MaxPossibleCoreOutput;

		return Mathf.Clamp01(power / max);
	}

	public bool IsPartitionPowerDamaged(PartitionGameEntity partition)
	{
		// The damaged set is rebuilt lazily after UpdateCaches clears it. Once a rebuild finds
		// nothing, this flag stays set and lookups return false until the next cache refresh.
		if (noDamagedPowerPartitions)
			return false;

		if (partitionsWithDamagedPower.Count == 0)
		{
			// The damaged-partition collection is disposed after use; only entity references are
			// kept in the set.
			using (var damagedPartitions = GetGameModel<LocationGameModel>().GetDamagedPowerPartitions())
			{
				// Every damaged model must have an entity in PartitionsByModel, or the indexer
				// throws.
				partitionsWithDamagedPower.UnionWith(damagedPartitions.Select(x => PartitionsByModel[x]));
			}
			if (partitionsWithDamagedPower.Count == 0)
			{
				noDamagedPowerPartitions = true;
				return false;
			}
		}

		return partitionsWithDamagedPower.Contains(partition);
	}

	private IEnumerator UpdateCaches()
	{
		// One WaitForSeconds object is reused for every wait.
		var wfs = new WaitForSeconds(0.2f);
		while (true)
		{
			// Every cycle forgets visibility results, marks all cached paths invalid and resets
			// the damaged-power state, so cached answers are at most about 0.2 seconds old.
			cachedVisibilityPoints.Clear();
			foreach (var list in cachedPathingPoints.Values)
			{
				list.Invalidate();
			}
			partitionsWithDamagedPower.Clear();
			noDamagedPowerPartitions = false;
			yield return wfs;
		}
	}

	public int MapWidth
	{
		get { return mapWidth; }
	}

	public int MapHeight
	{
		get { return mapHeight; }
	}

	public GameObject PartitionAnchor
	{
		get { return partitionAnchor; }
	}

	public GameObject EntityAnchor
	{
		get { return entityAnchor; }
	}

	public GameObject ArtifactAnchor
	{
		get { return artifactAnchor; }
	}

	public GameObject NodeAnchor
	{
		get { return nodeAnchor; }
	}

	public Dictionary<Point, Vector3> LocationGrid
	{
		get { return locationGrid; }
	}

	/// <summary>
	/// The world x and z of the grid's top-left corner (the model origin) as boundsMin, and of its
	/// bottom-right corner as boundsMax. Model rows run towards negative z, so boundsMin.y is the
	/// larger z. Both are zero while the grid is empty.
	/// </summary>
	public void GetLocationWorldBounds(out Vector2 boundsMin, out Vector2 boundsMax)
	{
		boundsMin = Vector2.zero;
		boundsMax = Vector2.zero;
		bool first = true;
		// Model rows map to decreasing world z, so the top edge takes the largest z and the bottom
		// edge the smallest.
		foreach (Vector3 worldPosition in locationGrid.Values)
		{
			if (first)
			{
				boundsMin = new Vector2(worldPosition.x, worldPosition.z);
				boundsMax = boundsMin;
				first = false;
				continue;
			}
			boundsMin.x = Mathf.Min(boundsMin.x, worldPosition.x);
			boundsMin.y = Mathf.Max(boundsMin.y, worldPosition.z);
			boundsMax.x = Mathf.Max(boundsMax.x, worldPosition.x);
			boundsMax.y = Mathf.Min(boundsMax.y, worldPosition.z);
		}
	}

	public Dictionary<Point, int> PartitionOwners
	{
		get { return partitionOwner; }
	}

	public Dictionary<int, PartitionGameEntity> Partitions
	{
		get { return partitions; }
	}

	public PartitionGameEntity StartingPartition
	{
		get { return startingPartition; }
	}

	public Dictionary<PartitionGameModel, PartitionGameEntity> PartitionsByModel
	{
		get { return partitionsByModel; }
	}

	public int GetPartitionIdentifierByModelPosition(Point point)
	{
		// Uses the dictionary indexer, so a point no partition owns throws KeyNotFoundException.
		return partitionOwner[point];
	}

	public PartitionGameEntity GetPartitionByModelPosition(Point point)
	{
		// Both lookups are indexers and throw on an unowned point or an unknown identifier;
		// GetPartitionForModelPoint is the variant that returns null instead.
		return partitions[partitionOwner[point]];
	}

	public IEnumerable<PartitionGameEntity> GetPartitionsByExplorationState(PartitionGameEntity.ExplorationStates state)
	{
		return partitions.Values.Where(x => x.ExplorationState == state);
	}

	/// <summary>
	/// Door cells and their surroundings are always left out here, because checkForDoors is passed
	/// as true.
	/// </summary>
	public IEnumerable<Point> GetAllAvailableCellsInLocation()
	{
		List<Point> cells = new List<Point>(256);
		foreach (var partition in partitions.Values)
		{
			cells.AddRange(GetAvailableCellsInPartition(partition, true));
		}
		return cells;
	}

	public IEnumerable<Point> GetAllCellsInPartition(PartitionGameEntity partition) 
	{
		return GetAllCellsInPartition(partition.PartitionIdentifier);
	}

	public IEnumerable<Point> GetAllCellsInPartition(int partitionID)
	{
		return cellsInPartition[partitionID];
	}

	public IEnumerable<Point> GetAvailableCellsInPartition(PartitionGameEntity partition, bool checkForDoors = false)
	{
		return GetAvailableCellsInPartition(partition.PartitionIdentifier, checkForDoors);
	}

	public IEnumerable<Point> GetAvailableCellsInPartition(int partitionID, bool checkForDoors)
	{
		// Copies the partition's cells so that removing from the copy leaves cellsInPartition
		// unchanged.
		List<Point> availablePoints = new List<Point>(cellsInPartition[partitionID]);

		var blockedPoints = pathCollidersProvider.GetBlockedPoints();
		// Iterates backwards so that RemoveAt does not shift any entry that has not been checked
		// yet.
		for (int i = availablePoints.Count - 1; i >= 0; --i)
		{
			if (pathFinder.IsBlocked(availablePoints[i], blockedPoints))
				availablePoints.RemoveAt(i);
		}

		if (checkForDoors)
		{
			PartitionGameEntity partition = partitions[partitionID];
			var doors = EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(x => x.ConnectedPartitions.Contains(partition));
			foreach (var door in doors)
			{
				// Each door's own cell and every accessible cell around it are removed, which
				// keeps placements off the doors and their approaches.
				var cells = new[] { WorldToModelPosition(door.transform.position) };
				if (cells.Count() > 0)
				{
					foreach (var cell in cells)
					{
						var accessibleAroundDoor = GetAccessiblePointsAroundPoint(cell);
						availablePoints.Remove(cell);
						availablePoints.RemoveAll(p => accessibleAroundDoor.Contains(p));
					}
				}
			}
		}

		return availablePoints;
	}

	public PartitionGameEntity GetPartitionForWorldPosition(Vector3 position)
	{
		return GetPartitionForModelPoint(WorldToModelPosition(position));
	}

	public PartitionGameEntity GetPartitionForModelPoint(Point point)
	{
		// Returns null for a point outside every partition instead of throwing.
		if (!partitionOwner.TryGetValue(point, out int partitionID))
			return null;
		if (!partitions.TryGetValue(partitionID, out PartitionGameEntity partition))
			return null;
		return partition;
	}

	public IEnumerable<Point> GetPointsInPartitionNextToWall(int partitionID)
	{
		// A cell qualifies when exactly one of the points returned by GetPointsAroundPoint(point,
		// true) is blocked; counting stops at two, since two or more already rules the cell out.
		var availablePoints = GetAvailableCellsInPartition(partitionID, true);
		HashSet<Point> pointsNextToWall = new HashSet<Point>();
		foreach (var point in availablePoints)
		{
			// This IsBlocked call gets no dynamic blocked set, unlike the filtering in
			// GetAvailableCellsInPartition.
			var aroundPoints = pathFinder.GetPointsAroundPoint(point, true);
			int walls = 0;
			Point wall = Point.Empty;
			foreach (var aroundPoint in aroundPoints)
			{
				if (pathFinder.IsBlocked(aroundPoint))
				{
					++walls;
					wall = aroundPoint;
					if (walls >= 2)
						break;
				}
			}
			if (walls == 1)
				pointsNextToWall.Add(point);
		}
		return pointsNextToWall;
	}

	public IEnumerable<Point> GetCornersInPartition(int partitionID)
	{
		var availablePoints = GetAvailableCellsInPartition(partitionID, true);
		HashSet<Point> cornerPoints = new HashSet<Point>();
		//Corner = At least 3 in 2x2 must be not blocked
		var blocked = pathCollidersProvider.GetBlockedPoints();
		foreach (var point in availablePoints)
		{
			var aroundPoints = pathFinder.GetPointsAroundPoint(point, false);
			// A 3x3 table of blocked flags around the cell; neighbours that GetPointsAroundPoint
			// does not return stay false.
			bool[,] pointSet = new bool[3, 3]; //blocked
			foreach (var aroundPoint in aroundPoints)
			{
				// The index is point - neighbour + (1,1). Example: a neighbour at point + (1,1)
				// lands at [0,0], and one at point + (0,1) lands at [1,0].
				var difference = (point - aroundPoint) + new Point(1, 1);
				pointSet[difference.X, difference.Y] = pathFinder.IsBlocked(aroundPoint, blocked);
			}
			// A corner is a cell where, in one of the four quadrants, both side neighbours and the
			// diagonal between them are blocked, forming an L of walls.
			if ((pointSet[0, 0] && pointSet[1, 0] && pointSet[0, 1]) ||
				(pointSet[1, 0] && pointSet[2, 0] && pointSet[2, 1]) ||
				(pointSet[2, 2] && pointSet[2, 1] && pointSet[1, 2]) ||
				(pointSet[0, 2] && pointSet[1, 2] && pointSet[0, 1]))
				cornerPoints.Add(point);
		}
		return cornerPoints;
	}

	public Point GetWallVectorForModelPosition(Point modelPosition)
	{
		var vectors = new Point[]{ new Point(0, 1),
			new Point(1, 0),
			new Point(0, -1),
			new Point(-1, 0)};
		// Neighbours are tested in the order (0,1), (1,0), (0,-1), (-1,0); the first blocked one
		// is returned as the direction towards the wall, and Point.Empty means none was found.
		foreach (var vec in vectors)
		{
			var aroundPoint = modelPosition + vec;
			if (pathFinder.IsBlocked(aroundPoint))
				return vec;
		}
		return Point.Empty;
	}

	public IEnumerable<Point> GetAllPointsAroundPoint(Point point)
	{
		return pathFinder.GetPointsAroundPoint(point, false);
	}

	public bool GetRandomPositionInPartitionNextToWall(int partitionID, out Vector3 randomPosition, out Point vector, HashSet<Point> excludedPoints = null, bool addPointToExclusionList = true)
	{
		var availablePoints = GetAvailableCellsInPartition(partitionID, true);
		vector = Point.Empty;
		randomPosition = Vector3.zero;
		if (availablePoints.Count() == 0)
		{
			return false;
		}
		//Shuffle points
		availablePoints = availablePoints.Shuffle();
		// Cells are visited in shuffled order, so the chosen wall cell is random. Excluded cells
		// are skipped, and the first cell with exactly one blocked neighbour wins.
		foreach (Point point in availablePoints)
		{
			if (excludedPoints != null && excludedPoints.Contains(point)) continue; //Excluded, skip
			var aroundPoints = pathFinder.GetPointsAroundPoint(point, true);
			int walls = 0;
			Point wall = Point.Empty;
			foreach(var aroundPoint in aroundPoints)
			{
				if (pathFinder.IsBlocked(aroundPoint))
				{
					++walls;
					wall = aroundPoint;
					if (walls >= 2)
						break;
				}
			}
			if (walls == 1)
			{
				// Example: a wall at (5,3) next to cell (4,3) gives the vector (1,0), pointing
				// from the cell into the wall.
				vector = wall - point;
				randomPosition = locationGrid[point];
				if (excludedPoints != null && addPointToExclusionList)
					excludedPoints.Add(point);
				return true;
			}
		}
		return false;
	}

	public bool GetRandomPositionInPartition(int partitionID, bool checkForDoors, out Vector3 randomPosition, HashSet<Point> excludedPoints = null, bool addPointToExclusionList = true)
	{
		var availablePoints = GetAvailableCellsInPartition(partitionID, checkForDoors);
		// The filter is lazy; the exclusion set is only added to after the pick below, so it
		// cannot change the candidates mid-selection.
		if (excludedPoints != null)
			availablePoints = availablePoints.Where(x => !excludedPoints.Contains(x));
		randomPosition = Vector3.zero;
		if (availablePoints.Count() == 0)
		{
			return false;
		}
		// The chosen cell is added to the exclusion set so that repeated calls with the same set
		// do not pick it again.
		Point point = NumericUtilities.Random(availablePoints);
		if (excludedPoints != null && addPointToExclusionList)
			excludedPoints.Add(point);
		randomPosition = locationGrid[point];
		return true;
	}

	public bool CheckAndSubstitutePlacementPoint(Point startPoint, out Point replacementPoint, HashSet<Point> excludedPoints = null)
	{
		// Without a free start cell there are two fallbacks: a free neighbour of the start, then
		// any free cell in the start's partition. Excluded cells are avoided in both, and false
		// means the whole partition is full.
		replacementPoint = startPoint;

		//First attempt to place on start point
		var blocked = pathCollidersProvider.GetBlockedPoints();
		// The start point itself is not checked against the exclusion list, only against blocking.
		if (!pathFinder.IsBlocked(startPoint, blocked))
			return true;
		//If blocked, substitute with adjacent path in the same room but not in excluded points
		var points = GetAccessiblePointsAroundPoint(startPoint).Where(x => excludedPoints == null || !excludedPoints.Contains(x));
		// Neighbours come from GetAccessiblePointsAroundPoint, which already drops blocked cells.
		if (points.Count() > 0)
		{
			replacementPoint = NumericUtilities.Random(points);
			return true;
		}
		//If still blocked, place randomly around the room
		var pointsByChance = GetAvailableCellsInPartition(GetPartitionByModelPosition(startPoint), false).Where(x => excludedPoints == null || !excludedPoints.Contains(x));
		// Door cells are not removed in this fallback because checkForDoors is false.
		if (pointsByChance.Count() > 0)
		{
			replacementPoint = NumericUtilities.Random(pointsByChance);
			return true;
		}
		return false;
	}

	public bool GetGameEntitiesAtPosition(Point point, HashSet<Type> excludedTypes, ICollection<GameEntity> entitiesAtPoint)
	{
		if (entitiesAtPoint == null)
			return false;

		// The caller's collection is cleared first, so it holds only this call's matches; the
		// return value tells whether any were found.
		entitiesAtPoint.Clear();

		var gameEntities = EntityManager.GetUncastEntitiesOfType<GameEntity>();
		foreach (var entity in gameEntities)
		{
			// Exclusion matches the exact runtime type, so subclasses of an excluded type are
			// still returned.
			if (excludedTypes.Contains(entity.GetType()))
				continue;

			if (point == this.WorldToModelPosition(entity.transform.position))
				entitiesAtPoint.Add(entity);
		}

		return entitiesAtPoint.Count > 0;
	}

	public GameEntity GetGameEntityAtPosition(Point point, HashSet<Type> excludedTypes)
	{
		var gameEntities = EntityManager.GetUncastEntitiesOfType<GameEntity>();
		foreach (var entity in gameEntities)
		{
			if (excludedTypes.Contains(entity.GetType()))
				continue;

			if (point == this.WorldToModelPosition(entity.transform.position))
				return entity;
		}
		return null;
	}

	public T GetGameEntityAtPosition<T, X>(Point point, T excludeEntity = null) where T : GameEntity where X : GameEntity
	{
		var gameEntities = EntityManager.GetUncastEntitiesOfType<T>();
		foreach (var entity in gameEntities)
		{
			if (entity == excludeEntity)
				continue;

			// Entities of type X and the structural types listed here (partitions, locations,
			// domains, sectors, node and connector entities) are never returned; the first
			// remaining entity on the cell wins.
			if (entity is X || entity is PartitionGameEntity || entity is LocationGameEntity || entity is DomainGameEntity || entity is SectorGameEntity || entity is PowerNodeGameEntity || entity is NetworkNodeGameEntity || entity is NetworkNodeConnectorGameEntity || entity is PowerNodeConnectorGameEntity)
				continue;

			if (point == WorldToModelPosition(entity.transform.position))
				return entity as T;
		}
		return default(T);
	}

	public T GetGameEntityAtPosition<T>(Point point, T excludeEntity = null) where T : GameEntity
	{
		var gameEntities = EntityManager.GetUncastEntitiesOfType<T>();
		foreach (var entity in gameEntities)
		{
			if (entity == excludeEntity)
				continue;

			if (point == WorldToModelPosition(entity.transform.position))
				return entity as T;
		}
		return default(T);
	}

    public GameEntity GetGameEntityAtPosition(Vector3 position, GameEntity excludeEntity = null)
    {
        var gameEntities = EntityManager.GetEntitiesOfType(typeof(GameEntity));
	    // Both positions are snapped to model cells, so any two points within the same 0.2-unit
	    // cell match.
	    var modelPos = WorldToModelPosition(position);
        foreach (var entity in gameEntities)
        {
            if (entity == excludeEntity)
                continue;
			var entityModelPos = WorldToModelPosition(entity.transform.position);
            if (modelPos == entityModelPos)
                return entity;
		}
        return null;
    }

	public bool[,] CollisionGrid
	{
		get { return pathFinder.CollisionGrid; }
	}

	/// <summary>
	/// Example: with 5 cells per unit this returns 0.2.
	/// </summary>
	public static float GetWorldGridIncrement()
	{
		return 1f / (float)worldGridSize;
	}
	
	public static float GetModelGridIncrement()
	{
		return 1f / modelGridSize;
	}

	public IEnumerable<Point> GetAccessiblePointsAroundPoint(Point point, bool removeDiagonals = false, bool removeAgents = false)
	{
		// Returns an empty sequence when no location has been generated or it has been unloaded.
		if (pathCollidersProvider == null)
			return new Point[0];

		var points = pathCollidersProvider.GetBlockedPoints();
		IEnumerable<Point> availablePoints = pathFinder.GetAccessiblePointsAroundPoint(point, points, removeDiagonals);
		if (removeAgents)
		{
			filterPointSet.Clear();
			// Every agent's cell is filtered out except those of aliens that are moving. The
			// returned sequence is lazy and reads the shared filterPointSet, so enumerate it
			// before another call with removeAgents clears that set.
			filterPointSet.UnionWith(EntityManager.GetUncastEntitiesOfType<AgentGameEntity>().Where(
				x => (!(x is AlienAgentGameEntity) || ((x as AgentGameEntity).IsMoving == false)))
				.Select(x => (x as AgentGameEntity).ModelPosition));
			availablePoints = availablePoints.Where(x => !(filterPointSet.Contains(x)));
		}
		return availablePoints;
	}

	public void EnableCachedVisibilityChecks()
	{
		cachedVisibilityChecks = true;
		// Hands the pathfinder the current occluded points to cache; DisableCachedVisibilityChecks
		// turns that caching off again.
		pathFinder.EnableDynamicCollisionCaching(visionOcclusionProvider.GetOccludedPoints());
	}

	public void DisableCachedVisibilityChecks()
	{
		cachedVisibilityChecks = false;
		pathFinder.DisableDynamicCollisionCaching();
	}

	public bool AreModelPointsVisible(Point from, Point to, out bool throughDiagonal)
	{
		bool[] visBuf;

		//Cached, so a bit of a faff
		PathFinder.PointPair key = new PathFinder.PointPair(from, to);

		//Generate the projection if it doesn't exist
		if (!cachedVisibilityPoints.TryGetValue(key, out visBuf))
		{
			// On a miss the visibility is computed against the currently occluded points and
			// stored as [visible, throughDiagonal] for the rest of the current 0.2-second cache
			// cycle.
			visBuf = new bool[2];
			visBuf[0] = pathFinder.IsVisible(from, to, out throughDiagonal, visionOcclusionProvider.GetOccludedPoints());
			visBuf[1] = throughDiagonal;
			cachedVisibilityPoints.Add(key, visBuf);
		}
		else
			throughDiagonal = visBuf[1];

		// On a hit both flags come from the cache, so occluder changes appear only after
		// UpdateCaches clears it.
		return visBuf[0];
	}

	public bool AreWorldPointsVisible(Vector3 from, Vector3 to,  out bool throughDiagonal)
	{
		throughDiagonal = false;
		var exists = true;
		// skipCheck lets off-grid positions through as raw model points instead of rejecting them.
		Point fromModelPoint = WorldToModelPosition(from, out exists, skipCheck: true);
		if (!exists) return false;
		Point toModelPoint = WorldToModelPosition(to, out exists, skipCheck: true);
		if (!exists) return false;
		return AreModelPointsVisible(fromModelPoint, toModelPoint, out throughDiagonal);
	}

	public void Raycast(IList<Point> points, Point from, Point to, bool ignoreCollision)
	{
		// The caller's list receives the cells between the two points; diagonal steps do not end
		// the trace, and ignoreCollision is passed through.
		pathFinder.PointsBetween(points, from, to, raycastResult, abortOnDiagonal: false, ignoreCollision: ignoreCollision);
	}

	protected override void OnAwake()
	{
		// The first location to wake becomes current when none is set; LoadLocation sets it again
		// explicitly.
		if (currentLocation == null)
			currentLocation = this;
	}

	private void FinaliseWorldGrid()
	{
		// The guard keeps a second call from rebasing keys that are already model coordinates.
		if (gridFinalised)
			return;
		gridFinalised = true;

		//first order by y to give all points a row, then order by x to give all points a column
		var newLocationGrid = new Dictionary<Point, Vector3>();
		var newPartitionOwner = new Dictionary<Point, int>();
		Vector2 maxValues = Vector2.zero;
		foreach (var kvp in locationGrid)
		{
			var point = kvp.Key;
			var worldPos = kvp.Value;
			var owner = partitionOwner[point];
			// Rebases raw indices into model coordinates. Example: raw (2,-3) with topLeftBounds
			// (-4,2) becomes (6,5). Raw Y is never above topLeftBounds.Y, so the absolute value is
			// topLeftBounds.Y minus Y.
			var newPoint = new Point(point.X - topLeftBounds.X, Mathf.Abs(point.Y - topLeftBounds.Y));
			if (newPoint.X >= maxValues.x)
				maxValues.x = newPoint.X;
			if (newPoint.Y >= maxValues.y)
				maxValues.y = newPoint.Y;
			newLocationGrid.Add(newPoint, worldPos);
			newPartitionOwner.Add(newPoint, owner);
			if(!cellsInPartition.ContainsKey(owner))
				cellsInPartition.Add(owner, new HashSet<Point>());
			cellsInPartition[owner].Add(newPoint);
		}
		
		locationGrid = newLocationGrid;
		partitionOwner = newPartitionOwner;

		//Create a grid balanced by the grid divider
		pathFinder.GridDivider = 1;

		// The grid spans from 0 to the largest model X and Y, so cells spanning X 0–11 and Y 0–7
		// give a 12x8 array. Only registered cells are true; gaps between partitions stay false
		// and act as walls.
		var cg = new bool[Mathf.RoundToInt(maxValues.x) + 1, Mathf.RoundToInt(maxValues.y) + 1];
		foreach (var kvp in locationGrid)
		{
			cg[kvp.Key.X, kvp.Key.Y] = true;
		}
		pathFinder.CollisionGrid = cg;

		// MapWidth and MapHeight are set from the collision grid size; LoadLocation uses them for
		// the fog of war.
		this.mapWidth = cg.GetUpperBound(0) + 1;
		this.mapHeight = cg.GetUpperBound(1) + 1;
	}

	public List<PartitionGameEntity> GetPartitionsBetweenPartitions(PartitionGameEntity startPartition, PartitionGameEntity endPartition, bool dropLastIfCorridor = false)
	{
		//Setup models because this is significantly faster
		var dijkSolver = new DijkstraSolver<PartitionGameModel>(
			GetGameModel<LocationGameModel>().Partitions.ToArray(),
			x => x.connections.ToArray(),
			(x, y) => (int)(Vector2.Distance(x.centrePoint, y.centrePoint) * 100f)
			);

		// Dijkstra runs over partition models, with each edge costing the distance between centres
		// times 100 as an int; centres 3.2 apart cost 320.
		var path = dijkSolver.GetShortestPath(startPartition.GetGameModel<PartitionGameModel>(), endPartition.GetGameModel<PartitionGameModel>());
		HashList<PartitionGameEntity> pathPartitions = new HashList<PartitionGameEntity>(path.Length);
		
		//Convert them back to entity, and skip any already added so we do not get repeats
		pathPartitions.Add(startPartition);
		// When no path is found, the result holds only the start partition.
		if (path.Length != 0)
		{
			for (int i = 0; i < path.Length; ++i)
			{
				var p = partitionsByModel[path[i]];
				if (!pathPartitions.Contains(p))
					pathPartitions.Add(p);
			}
			// The end partition is appended if the solver's path left it out; when
			// dropLastIfCorridor is set, a corridor at the end is removed afterwards.
			if (!pathPartitions.Contains(endPartition))
				pathPartitions.Add(endPartition);

			if (dropLastIfCorridor && (pathPartitions.Last.IsCorridor))
				pathPartitions.Remove(pathPartitions.Last);
		}
		return pathPartitions.ToList();
	}

	public IEnumerable<Point> GenerateLocationOutline()
	{
		// Needs the finalised collision grid, so nothing is produced before generation.
		if (!gridFinalised)
			return new Point[0];

		// In the loops below, x indexes the second array dimension (model Y) and y the first
		// (model X), despite their names.
		bool[,] grid = pathFinder.CollisionGrid;

		int upperBoundX = grid.GetUpperBound(0); //same

		int upperBoundY = grid.GetUpperBound(1); //height
		
		// For each model X column, the first and the later model Y where a cell exists, kept in
		// the X and Y fields of a Point.
		bool[] seenYValues = new bool[upperBoundX + 1];
		Point[] seenYValueStartEnd = new Point[upperBoundX + 1];

		bool setSeenXValue = false;
		Point xPoints = new Point();

		HashSet<Point> set = new HashSet<Point>();

		Point centre = new Point();

		// Only fill in the borders in the X axis, filling by Y
		for (int x = 0; x <= upperBoundY; ++x)
		{
			// Per model row, the span from its first to its last existing cell is filled in
			// completely, which closes gaps between partitions in that row.
			xPoints.X = -1;
			xPoints.Y = -1;
			setSeenXValue = false;

			for (int y = 0; y <= upperBoundX; ++y)
			{
				if (grid[y, x] == true)
				{
					//Set start
					if (!seenYValues[y])
					{
						seenYValues[y] = true;
						seenYValueStartEnd[y].X = x;
					}
					else
						//Set stop
						seenYValueStartEnd[y].Y = x;
					if (!setSeenXValue)
					{
						setSeenXValue = true;
						xPoints.X = y;
					}
					else
						xPoints.Y = y;
				}
			}
			//Add in between
			if (setSeenXValue)
			{
				// Fills every cell from the row's first to its last occupied column into the
				// outline set.
				for (var iter = xPoints.X; iter <= xPoints.Y; ++iter)
				{
					var point = new Point(iter, x);
					set.Add(point);
					centre += point;
				}
			}
		}

		//Add in remaining 'Y' lines, because otherwise edge folds over
		for (int i = 0; i <= upperBoundX; ++i)
		{
			// A second pass fills each column's span the same way, so concave gaps are closed
			// along both axes.
			if (!seenYValues[i])
				continue;
			for (int j = seenYValueStartEnd[i].X; j <= seenYValueStartEnd[i].Y; ++j)
			{
				var point = new Point(i, j);
				if (!set.Contains(point))
				{
					set.Add(point);
					centre += point;
				}
			}
		}

		// A default Bounds is centred at the origin with zero size, so the encapsulated result
		// always includes the origin as well as every partition renderer.
		Bounds locationBounds = new Bounds();
		//Assume that the partitions are a full rectangle
		foreach(var partition in Partitions.Values)
		{
			var bounds = partition.GetUserInterfaceObject<UserInterfaceObject>().renderer.bounds;
			locationBounds.Encapsulate(bounds);
		}

		HashSet<Point> centreSet = new HashSet<Point>();
		foreach(var point in set)
		{
			Vector3 worldPoint = ModelToWorldPosition(point);
			Vector3 pos = new Vector3(worldPoint.x, worldPoint.y, worldPoint.z);
			// Each point is also added reflected across the bounds' centre z, which makes the
			// filled shape symmetric top to bottom.
			if (worldPoint.z > locationBounds.center.z)
			{
				pos.z = locationBounds.center.z - Mathf.Abs(worldPoint.z - locationBounds.center.z);
			}
			else
			{
				pos.z = locationBounds.center.z + Mathf.Abs(worldPoint.z - locationBounds.center.z);
			}
			
			var p = WorldToModelPosition(worldPoint);
			var p2 = WorldToModelPosition(pos);
			if (!centreSet.Contains(p))
				centreSet.Add(p);
			if (!centreSet.Contains(p2))
				centreSet.Add(p2);
		}

		HashSet<Point> boundaryPoints = new HashSet<Point>();
		foreach(var p in centreSet)
		{
			// A cell is on the boundary when any of the 3x3 cells around it is missing from the
			// filled set; checking stops at the first missing one.
			bool isBoundary = false;
			for (int i = -1; i < 2; ++i)
			{ //x
				for (int j = -1; j < 2; ++j)
				{ //y
					var point = new Point(p.X + i, p.Y + j);
					if (!centreSet.Contains(point))
					{
						isBoundary = true;
						break;
					}
				}
				if (isBoundary)
					break;
			}
			if (isBoundary)
				boundaryPoints.Add(p);
		}

		return boundaryPoints;
	}

	public bool CanReachPositionFromPosition(Vector3 startPosition, Vector3 endPosition)
	{
		// Only the end position must map to a grid cell; the start is converted without a check.
		var startModelPosition = WorldToModelPosition(startPosition);
		bool exists = false;
		var endModelPosition = WorldToModelPosition(endPosition, out exists , false);
		if (!exists)
			return false;
		return CanReachPositionFromPosition(startModelPosition, endModelPosition);
	}

	public bool CanReachPositionFromPosition(Point startModelPosition, Point endModelPosition)
	{
		// A blocked destination is rejected at once, without building a path.
		var blocked = pathCollidersProvider.GetBlockedPoints();
		if (blocked.Contains(endModelPosition))
			return false; //Can never reach a collider point

		// The debug option can turn path optimisation off; the pooled path is disposed after its
		// count is read.
		using (var path = pathFinder.CreatePath(startModelPosition, endModelPosition, !Singleton<DebugManager>.Instance.MapDebugOptions.DisablePathOptimisation, blocked))
		{
			return path.Count > 0;
		}
	}

	public bool IsPointBlocked(Point point)
	{
		// Combines the pathfinder's static walls with the current dynamic blockers.
		var blocked = pathCollidersProvider.GetBlockedPoints();
		return pathFinder.IsBlocked(point, blocked);
	}

	/// <summary>
	/// Whether the location at world coordinates is blocked.
	/// </summary>
	public bool IsPositionBlocked(Vector3 position)
	{
		var modelPoint = WorldToModelPosition(position);
		return IsPointBlocked(modelPoint);
	}

	public PooledList<Vector3> GetPathToWorldPositionFromPosition(Vector3 startPosition, Vector3 endPosition, bool disablePathOptimisation = false, bool disableDynamicCollision = false, bool ignoreDoors = false)
	{
		//Snap go position to point to make sure the destination is actually available
		var startModelPosition = WorldToModelPosition(startPosition);
		// exists becomes false when the end lies off the grid or on a blocked cell; either way an
		// empty list is returned.
		bool exists = false;
		var endModelPosition = WorldToModelPosition(endPosition, out exists , false);

		HashSet<Point> blocked;
		if (!disableDynamicCollision)
		{
			blocked = pathCollidersProvider.GetBlockedPoints();
			// Door cells are removed from the blocked set used for this search, so the path may
			// pass through closed doors.
			if (ignoreDoors)
			{
				var doors = new HashSet<Point>(EntityManager.GetEntitiesOfType<DoorGameEntity>().Select(x => WorldToModelPosition(x.transform.position)));
				blocked.ExceptWith(doors);
			}
			if (blocked.Contains(endModelPosition))
			{
				exists = false;
			}
		}
		else
		{
			blocked = new HashSet<Point>();
		}

		// With dynamic collision disabled, the search uses an empty blocked set and only static
		// walls apply.
		if (!exists)
			return new PooledList<Vector3>();

		//Enable path calculation and the world point exists, so calculate the path
		PooledList<Point> points;
		// The debug switch overrides the caller: when set, paths are never optimised.
		bool pathOpt = true;
		if (Singleton<DebugManager>.Instance.MapDebugOptions.DisablePathOptimisation)
			pathOpt = false;
		else pathOpt = !disablePathOptimisation;
		points = pathFinder.CreatePath(startModelPosition, endModelPosition, pathOpt, blocked);

		//Convert each of the path nodes to world coordinates
		var pathForAgent = new PooledList<Vector3>();
		for (int i = 0; i < points.Count; i++)
		{
			pathForAgent.Add(ModelToWorldPosition(points[i]));
		}
		// The intermediate point list is returned to its pool here; the returned world list
		// belongs to the caller.
		points.Dispose();
		return pathForAgent;
	}

	public PooledList<Point> GetPathToWorldPositionFromPosition(Point startPosition, Point endPosition, bool disablePathOptimisation = false, bool disableDynamicCollision = false)
	{
		// Same flow as the world-space overload, but without an off-grid check or door handling.
		// The pathfinder's pooled list is returned directly for the caller to dispose.
		bool exists = true;

		HashSet<Point> blocked;
		if (!disableDynamicCollision)
		{
			blocked = pathCollidersProvider.GetBlockedPoints();
			if (blocked.Contains(endPosition))
			{
				exists = false;
			}
		}
		else
		{
			blocked = new HashSet<Point>();
		}

		if (!exists)
			return new PooledList<Point>();

		//Enable path calculation and the world point exists, so calculate the path
		bool pathOpt = true;
		if (Singleton<DebugManager>.Instance.MapDebugOptions.DisablePathOptimisation)
			pathOpt = false;
		else pathOpt = !disablePathOptimisation;

		var points = pathFinder.CreatePath(startPosition, endPosition, pathOpt, blocked);

		return points;
	}

	public bool IsPointWithinDistanceAndAccessibleToPoint(Point startPoint, Point endPoint, int maximumDistance, bool excludeDynamicColliders = false)
	{
		int pathLength = 0;
		PathFinder.PointPair pair = new PathFinder.PointPair(startPoint, endPoint);
		CacheList<Point> pathList;
		// The cached path is reused only when it exists, is still valid and dynamic colliders are
		// counted; ignoring colliders always recomputes.
		bool polledCache = cachedPathingPoints.TryGetValue(pair, out pathList);
		// When excludeDynamicColliders is set, a null blocked set goes to the pathfinder.
		if (!polledCache || pathList.IsInvalid || excludeDynamicColliders)
		{
			HashSet<Point> blocked = null;
			if (!excludeDynamicColliders)
			{
				blocked = pathCollidersProvider.GetBlockedPoints();
			}
			using (var path = pathFinder.CreatePath(startPoint, endPoint, false, blocked))
			{
				if (polledCache)
				{
					pathList.AddRange(path);
				}
				else
				{
					pathList = new CacheList<Point>(path);
				}
				pathLength = pathList.Count;
			}
		}
		else
		{
			pathLength = pathList.Count;
		}

		// The length counts path points, so maximumDistance + 1 points are allowed. Example: a
		// limit of 3 accepts paths of 1 to 4 points, and an empty path means unreachable.
		return pathLength > 0 && !(pathLength > (maximumDistance + 1));
	}

	public bool GetClosestAccessiblePointNextToPointFromPoint(Point startPoint, Point endPoint, out Point closestPoint)
	{
		using (var pointsNextTo = new PooledList<Point>(8))
		{
			// Direct neighbours of the target, diagonals dropped, sorted by straight-line distance
			// from the start; the first one with a real path wins.
			pointsNextTo.AddRange(GetAccessiblePointsAroundPoint(endPoint, true).OrderBy(x => Point.Distance(startPoint, x)));
			if (pointsNextTo.Count > 0)
			{
				for (int i = 0; i < pointsNextTo.Count; i++)
				{
					var point = pointsNextTo[i];
					if (CanReachPositionFromPosition(startPoint, point))
					{
						closestPoint = point;
						return true;
					}
				}
			}
		}

		closestPoint = Point.Empty;
		return false;
	}

	public Point WorldToModelPositionRelativeToPartition(Vector3 worldPosition, PartitionGameEntity partition)
	{
		bool exists = false;
		// Gives the cell relative to the partition's top-left: world cell minus the partition
		// centre's cell plus half the size. Example: a 4x6 partition centred at (10,8) maps cell
		// (9,7) to (1,2).
		var worldModelPos = WorldToModelPosition(worldPosition, out exists, skipCheck: true);
		Point partitionOffset = WorldToModelPosition(partition.transform.position, out exists, skipCheck: true);
		Point centre = GetPartitionRelativeCentre(partition);

		return worldModelPos - partitionOffset + centre;
	}

	/// <summary>
	/// Converts a model position to world coordinates, with the world position relative to the location centre
	/// </summary>
	public Vector3 ModelToWorldPositionRelativeToLocation(Point modelPosition, PartitionGameEntity partition)
	{
		Point partitionOffset = WorldToModelPosition(partition.transform.position);
		Point centre = GetPartitionRelativeCentre(partition);
		// Inverse of WorldToModelPositionRelativeToPartition: partition centre cell minus half the
		// size plus the local position, converted to world space.
		return ModelToWorldPosition(partitionOffset - centre + modelPosition);
	}

	public Point ModelToModelPositionRelativeToPartition(Point modelPosition, PartitionGameEntity partition)
	{
		bool exists = false;
		var partitionOffset = WorldToModelPosition(partition.transform.position, out exists , skipCheck: true);
		var centre = GetPartitionRelativeCentre(partition);

		// Same conversion as WorldToModelPositionRelativeToPartition, but starting from a model
		// point instead of a world position.
		return modelPosition - partitionOffset + centre; 
	}

	public Point ModelToModelPositionRelativeToLocation(Point modelPosition, PartitionGameEntity partition)
	{
		Point partitionOffset = WorldToModelPosition(partition.transform.position);
		Point centre = GetPartitionRelativeCentre(partition);
		// Inverse of ModelToModelPositionRelativeToPartition. Example: local (1,2) in a 4x6
		// partition centred at (10,8) gives (9,7).
		return partitionOffset - centre + modelPosition;
	}

	public Point GetPartitionRelativeCentre(PartitionGameEntity partition)
	{
		var rm = partition.GetGameModel<PartitionGameModel>();
		// Halves use integer division after rounding, so a width of 5 gives 2.
		Point centre = new Point(Mathf.RoundToInt(rm.w) / 2, Mathf.RoundToInt(rm.h) / 2);
		return centre;
	}

	public Vector3 SnapWorldPosition(Vector3 worldPosition)
	{
		// Snaps to the nearest cell centre; the returned y is always 0.
		return ModelToWorldPosition(WorldToModelPosition(worldPosition));
	}

	/// <summary>
	/// Converts a world position to a model position.
	/// </summary>
	public Point WorldToModelPosition(Vector3 worldPosition)
	{
		bool exists = false;
		return WorldToModelPosition(worldPosition, out exists);
	}

	/// <summary>
	/// Converts a model position to a world position.
	/// </summary>
	public Vector3 ModelToWorldPosition(Point modelPosition)
	{
		float increment = GetWorldGridIncrement();
		// Example: model (6,5) with topLeftBounds (-4,2) at increment 0.2 gives x = 1.2 - 0.8 =
		// 0.4 and z = -(1.0 - 0.4) = -0.6.
		Vector3 worldPosition = new Vector3(modelPosition.X * increment + topLeftBounds.X * increment,
			0.0f,
			-(modelPosition.Y * increment - topLeftBounds.Y * increment));

		return worldPosition;
	}

	/// <summary>
	/// Converts a world position to a model position.
	/// </summary>
	/// /// <param name="exists">Whether the model position is within the model grid</param>
	/// /// <param name="skipCheck">Whether to skip checking if the position given is within the grid. Use with caution since it will attempt to return an invalid position.</param>
	public Point WorldToModelPosition(Vector3 worldPosition, out bool exists, bool skipCheck = false)
	{
		float increment = GetWorldGridIncrement();

		// Inverse of ModelToWorldPosition. Example: world (0.4, -0.6) with topLeftBounds (-4,2)
		// gives (2 + 4, 3 + 2) = (6,5).
		Point modelPosition = new Point(Mathf.RoundToInt(worldPosition.x / increment) - topLeftBounds.X,
			Mathf.RoundToInt(-worldPosition.z / increment) + topLeftBounds.Y);

		// With the check, exists reports whether the cell belongs to the map; with skipCheck it is
		// always true, and the point can be out of range.
		if (!skipCheck)
			exists = locationGrid.ContainsKey(modelPosition);
		else exists = true;

		return modelPosition;
	}

	public void UpdateStaticCollision(IEnumerable<Point> points, bool isCollision)
	{
		// The collision grid stores true for walkable cells, so a collision is written as false.
		isCollision = !isCollision;
		// All updates are queued between Begin and End, so the pathfinder applies them as one
		// batch.
		pathFinder.BeginCollisionUpdate();

		foreach (var point in points)
		{
			pathFinder.QueueCollisionUpdate(point, isCollision);
		}

		pathFinder.EndCollisionUpdate();
	}

	private void GenerateGridInformation(PartitionGameEntity partition)
	{
		// Cells are laid out around a local origin and moved through the partition's transform, so
		// its position and rotation both apply.
		Vector3 anchor = Vector3.zero;
		float increment = GetWorldGridIncrement();
		float halfIncrement = increment / 2f;
		var model = partition.GetGameModel<PartitionGameModel>();
		int partitionWidth = (int) model.w; //x
		int partitionHeight = (int) model.h; //y

		//If the partition is rotated, we need to switch the width and height
		if (partition.transform.rotation.y != 0)
		{
			// A non-zero y in the rotation quaternion marks a 90-degree turn, so width and height
			// are swapped.
			GeneralUtilities.Swap(ref partitionWidth, ref partitionHeight);
		}

		//This point is what the top left of the partition is 
		var tl = new Vector3(anchor.x - partitionWidth * increment / 2f + halfIncrement,
			0.0f,
			anchor.z + partitionHeight * increment / 2f - halfIncrement);

		// Cell centres sit half an increment in from the edges. Example: a width of 4 gives local
		// x -0.3, -0.1, 0.1 and 0.3.
		Vector3[,] grid = new Vector3[partitionWidth, partitionHeight];
		for (int w = 0; w < partitionWidth; w++)
		{
			for (int h = 0; h < partitionHeight; h++)
			{
				var offset = new Vector3(w * increment, 0.0f, h * -increment);
				// Rows advance towards negative z, matching the model's downward Y.
				grid[w, h] = partition.transform.TransformPoint(tl + offset);
			}
		}

		RegisterGridInformation(grid, partition.PartitionIdentifier);
	}

	static void InitialisePrefabs()
	{
		// Prefabs are loaded once into static fields and shared by every location.
		if (corridorPrefab == null)
			corridorPrefab = Resources.Load<GameObject>("Prefabs/Partitions/Corridor");
		if (partitionPrefabs.Count == 0)
		{
			//All prefabs contained in this folder (and sub-folders) are partitions
			GameObject[] loadedPartitions = Resources.LoadAll<GameObject>("Prefabs/Partitions");
			foreach (var loadedPartition in loadedPartitions)
			{
				if (loadedPartition.name == "Corridor")
					continue;

				// The size is read from the text after the last space in the prefab name. Example:
				// a name ending " 4x6" gives "4" and "6" and is registered as "4x6" and "6x4". Two
				// prefabs of the same size make Add throw.
				var partitionWidthHeight = loadedPartition.name.Substring(loadedPartition.name.LastIndexOf(" ")).Trim().Split('x');
				partitionPrefabs.Add(partitionWidthHeight[0] + "x" + partitionWidthHeight[1], loadedPartition);
				if (partitionWidthHeight[0] != partitionWidthHeight[1])
					partitionPrefabs.Add(partitionWidthHeight[1] + "x" + partitionWidthHeight[0], loadedPartition);
			}
		}
	}

    private void GenerateLocation()
    {
    	//Initialise everything
		inGenerationMode = true;

        // Generation builds the partitions, then FinaliseWorldGrid, then providers and content;
        // the content steps need the finalised grid.
        InitialisePrefabs();

        LocationGameModel locationModel = GetGameModel<LocationGameModel>();

        //Get model increment
        float increment = GetModelGridIncrement();
		Vector3 centre = Vector3.zero;
		Vector3 rematch = Vector3.zero;

		bool firstPartition = true;

		// All partition and grid lookups are reset, a fresh pathfinder is made and the bounds
		// return to zero, so regenerating starts clean.
		partitions.Clear();
		partitionsByModel.Clear();
		partitionOwner.Clear();
		locationGrid.Clear();
		cellsInPartition.Clear();
		partitions.Clear();

		gridFinalised = false;
		pathFinder = new PathFinder();
		topLeftBounds = Point.Empty;

		//Create the partitions
		var startPartitionModel = locationModel.HatchRooms.First();
		// The start partition is the first hatch room; a location with none makes First throw.
		foreach (var partitionModel in locationModel.Partitions)
		{
			GameObject prefab;
			// A partition one cell wide or tall is a corridor and uses the stretchable corridor
			// prefab; other sizes need an exact "wxh" prefab.
			if (partitionModel.w == 1 || partitionModel.h == 1)
			{
				prefab = Instantiate(corridorPrefab);
				prefab.name = corridorPrefab.name;
				prefab.GetComponent<PartitionUserInterfaceObject>().SetCorridorLength(partitionModel.h > partitionModel.w ? partitionModel.h : partitionModel.w);
			}
			else
			{
				string lookup = partitionModel.w + "x" + partitionModel.h;
				try
				{
					prefab = partitionPrefabs[lookup];
				}
				catch
				{
					throw new KeyNotFoundException("Prefab not found for partition size: " + lookup);
				}

				prefab = Instantiate(prefab);
				prefab.name = partitionPrefabs[lookup].name;
			}
			prefab.transform.parent = partitionAnchor.transform;
			var partitionGameEntity = prefab.GetComponent<PartitionGameEntity>();
			partitionGameEntity.SetPartitionIdentifier();
			
			//Assign model
			partitionGameEntity.AssignModel(partitionModel);

			//Calculate the partition relative to the map anchor
			//We need to 'snap' it to the world position (the IModelPositionable function wants a 1x1 grid snap)
			var partitionPosition = centre;
			//We only want to do this if we've passed the first partition (i.e., moving through the list of partitions which are automatically ordered by x1, then y1).
			if (!firstPartition)
			{
				// Later partitions are placed at their model centre minus the first partition's
				// centre, so the first one sits at the origin. Example: first centre (0.4,0,-0.6)
				// and a room centred at (1.2,0,-0.6) land at (0.8,0,0).
				partitionPosition = new Vector3(
					(partitionModel.x1 + (partitionModel.w / 2f))  * increment,
					0f,
					-((partitionModel.y1 + (partitionModel.h / 2f)) * increment)) - rematch;
			}
			else
			{
				// The first partition stays at the origin, and its model centre becomes the offset
				// subtracted from every later one.
				rematch = new Vector3(
					(partitionModel.x1 + (partitionModel.w / 2f)) * increment,
					0f,
					-((partitionModel.y1 + (partitionModel.h / 2f)) * increment));
			}

			firstPartition = false;

			// A square corridor gives no orientation from its size, so its connections decide.
			if (partitionGameEntity.IsCorridor && partitionModel.w == partitionModel.h)
			{
				//This is an odd case, and we need to detect manually if we want to rotate the corridor
				//We need to detect distance from a corridor to a room on the X or Y axis
				foreach (var connection in partitionModel.connections)
				{
					if (connection == null) continue;
					// The corridor turns 90 degrees when its y1 falls within a connected
					// partition's y1–y2 span, meaning that neighbour lies beside it along the x
					// axis.
					if (partitionModel.y1 >= connection.y1 && partitionModel.y1 <= connection.y2)
					{
						prefab.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
						break;
					}
				}
			}
			else if (partitionModel.w > partitionModel.h)
			{
				prefab.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			}

			// Rotation and position must be set before GenerateGridInformation, which reads the
			// transform to place the cells.
			prefab.transform.localPosition = partitionPosition;
			
			partitionGameEntity.SetParentLocation(this);
			GenerateGridInformation(partitionGameEntity);
			partitions.Add(partitionGameEntity.PartitionIdentifier, partitionGameEntity);
			partitionsByModel.Add(partitionModel, partitionGameEntity);

			if (partitionModel == startPartitionModel)
				startingPartition = partitionGameEntity;
		}

		//The location currently holds our pathing and viz collision data, instead of needing to go to the Singleton
		pathCollidersProvider = Singleton<EntityManager>.Instance;
		// The entity manager answers both the blocked-cell and the occluded-cell queries.
		visionOcclusionProvider = Singleton<EntityManager>.Instance;

		//Complete the transformation for occludedPositions
		FinaliseWorldGrid();

		//Create map items that should be on the world i.e., Artifacts, Furniture, Corpses
		DoorGameEntity.AddDoorsToLocation(this);
		// Doors, artifacts, corpses, sentinels, walls and the node graphs are added only after the
		// grid is finalised, since their placement uses model coordinates.
		ArtifactGameEntity.AddArtifactsToLocation(this);
        AlienAgentGameEntity.AddCorpsesToLocation(this);
		SentinelGameEntity.AddSentinelsToLocation(this);

        WallGameEntity.AddWallsToLocation(this);

		//Initialise the network and then power nodes
    	NodeGameEntity.GenerateNodeGraphNew<NetworkNodeGameEntity>(this, locationModel.NetworkGraph);
		NodeGameEntity.GenerateNodeGraphNew<PowerNodeGameEntity>(this, locationModel.PowerGraph);
		// InGenerationMode is true from the start of generation until the node graphs are built.
		inGenerationMode = false;
	}

	private void RegisterGridInformation(Vector3[,] grid, int partitionID)
	{
		float increment = GetWorldGridIncrement();
		foreach (Vector3 worldPosition in grid)
		{
			// Raw keys use rounded world x and z indices; overlapping partitions give duplicate
			// keys, and Add then throws.
			var worldGridPosition = new Point(Mathf.RoundToInt(worldPosition.x / increment),
				Mathf.RoundToInt(worldPosition.z / increment));
			locationGrid.Add(worldGridPosition, worldPosition);
			partitionOwner.Add(worldGridPosition, partitionID);

			// Tracks the leftmost X index and the topmost (largest z) Y index for the rebasing in
			// FinaliseWorldGrid.
			if (worldGridPosition.X <= topLeftBounds.X)
				topLeftBounds.X = worldGridPosition.X;

			if (worldGridPosition.Y >= topLeftBounds.Y)
				topLeftBounds.Y = worldGridPosition.Y;
		}
	}

	public void TeleportSelectedDeadnautsToCursor(Point modelPosition)
	{
		// The target must be a free cell of a partition; door cells are allowed here because
		// checkForDoors is false.
		var partition = GetPartitionByModelPosition(modelPosition);
		if (partition == null)
			return;
		var available = GetAvailableCellsInPartition(partition, false);
		if (!available.Contains(modelPosition))
			return;
		var selectedDeadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
		if (selectedDeadnauts.Count > 0)
		{
			var pos = ModelToWorldPosition(modelPosition);
			// Every selected deadnaut goes to the same cell centre at the first one's height.
			pos.y = selectedDeadnauts.First().transform.position.y;
			selectedDeadnauts.ForEach(x => x.transform.position = pos);
		}
	}

	private void DamageStructure(Projectile projectile)
	{
		//Enemies cannot damage structure
		if (projectile.Attacker is SentinelGameEntity || projectile.Attacker is EnemyAgentGameEntity)
			return;

		//Partitions can never have 2 ids in the same spot, and there are no damageable objects that do not have an entry in the model grid (this might change when doors are added)
		var source = GetPartitionForWorldPosition(projectile.Position);

		// The damage method defaults to melee; the first model-penetration key wins, and otherwise
		// the attack's type decides.
		ArtifactTemplateManager.DamageMethods damageTypeUsed = ArtifactTemplateManager.DamageMethods.MELEE;
		//Search in the attack type instead			
		if (projectile.SourceAttack != null && projectile.SourceAttack.HasSeparateModelAttackData && projectile.SourceAttack.ModelPenetrations.Count > 0)
			damageTypeUsed = projectile.SourceAttack.ModelPenetrations.First().Key;
		else
		{
			if (projectile.SourceAttack != null)
			{
				if (projectile.SourceAttack is MeleeAttack)
					damageTypeUsed = ArtifactTemplateManager.DamageMethods.MELEE;
				else if (projectile.SourceAttack is BallisticAttack)
					damageTypeUsed = ArtifactTemplateManager.DamageMethods.BALLISTIC;
				else if (projectile.SourceAttack is BeamAttack)
					damageTypeUsed = ArtifactTemplateManager.DamageMethods.BEAM;
				else if (projectile.SourceAttack is BlastAttack)
					damageTypeUsed = ArtifactTemplateManager.DamageMethods.BLAST;
			}
			else
			{
				damageTypeUsed = ArtifactTemplateManager.DamageMethods.MELEE;
			}
		}

		bool done = false;
		// Damage goes to the partition under the projectile. If there is none, it goes to the
		// partition of each accessible neighbouring cell, so one partition can be damaged once per
		// neighbour it owns.
		if (source != null)
		{
			source.DoStructuralDamage(damageTypeUsed, projectile.Attacker as DeadnautAgentGameEntity);
			done = true;
		}
		else
		{
			var adjacent = GetAccessiblePointsAroundPoint(WorldToModelPosition(projectile.Position));
			foreach (var adj in adjacent)
			{
				source = GetPartitionByModelPosition(adj);
				if (source != null)
				{
					source.DoStructuralDamage(damageTypeUsed, projectile.Attacker as DeadnautAgentGameEntity);
					done = true;
				}
			}
		}

		// Only blast damage that reached a partition shakes the camera.
		if (done && damageTypeUsed == ArtifactTemplateManager.DamageMethods.BLAST)
			TransitionManager.DoGameCameraShake(0.5f, 0.05f);
	}

	public bool DoingShipDestruction
	{
		get { return doingShipDestruction; }
	}

	public void DoShipDestruction()
	{
		// Repeated calls are ignored while destruction runs.
		if (doingShipDestruction)
			return;

		doingShipDestruction = true;

		// Queue global destruct as the only task
		TransitionManager.AddRunningTransitionEffect("explodeLocation", () => !doingShipDestruction);

		// Node graphs, overlay text, tags, projectiles and effects are cleared before the cascade
		// starts.
		NodeGameEntity.SetNodeGraphVisibility<PowerNodeGameEntity>(false);
		NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(false);
		PartitionUserInterfaceObject.ShowPartitionOverlayText = false;
		foreach (PartitionGameEntity partition in EntityManager.GetEntitiesOfType<PartitionGameEntity>())
		{
			partition.GetUserInterfaceObject<PartitionUserInterfaceObject>().UpdateOverlayTextVisibility();
		}
		TagViewControl.ClearAllTags();

		//Remove all projectiles -- map is gone
		Projectile.DestroyAllProjectiles();
		SpecialEffectsManager.DestroyAllSpecialEffects();
		
		// The transition effect added above lasts until the cascade clears doingShipDestruction.
		StartCoroutine(CascadingLocationDestructor());
	}

	private IEnumerator CascadingLocationDestructor()
	{
		// Game time is paused for the whole sequence.
		TimeManager.PauseTime();
		TransitionManager.DoWorldCameraShake(2.5f, 0.05f);

		// The cascade starts from the partition with the highest structural integrity and spreads
		// through its connections.
		PartitionGameEntity currentPartition = Partitions.OrderByDescending(x => x.Value.GetGameModel<PartitionGameModel>().StructuralIntegrity).First().Value;
        var locationUI = GetUserInterfaceObject<LocationUserInterfaceObject>();
		locationUI.ExplodeHull();
		StartCoroutine(ExplodePartitionAndConnectingPartitions(currentPartition));

		GlitchManager.SetSpikeGlitchingState(false);
		GlitchManager.SetSignalOverride(0.8f);

		while (true)
		{
			//Fade out the fog of war while the partitions explode
			float fogAlpha = LocationUserInterfaceObject.FogOfWarAlpha;
			// Fog fades towards zero at one alpha unit per second each frame while partitions
			// explode.
			LocationUserInterfaceObject.SetFogOfWarOpacity(Mathf.MoveTowards(fogAlpha, 0f, 1f * Time.deltaTime));

			// Each frame waits until every partition reports HasExploded, then forces the fog
			// fully transparent.
			bool allExploded = true;
			foreach (PartitionGameEntity partition in Partitions.Values)
			{
				if (!partition.HasExploded)
				{
					allExploded = false;
					break;
				}
			}
			if (allExploded)
				break;
			yield return null;
		}
		LocationUserInterfaceObject.SetFogOfWarOpacity(0f);

		// Clearing the flag ends the transition effect and allows DoShipDestruction to run again.
		doingShipDestruction = false;
	}

	private IEnumerator ExplodePartitionAndConnectingPartitions(PartitionGameEntity partition)
	{
		// A partition plays its effect once; after a random 0.25–0.4 second delay the cascade
		// moves on to its connections.
		if (!explodedPartitions.Contains(partition))
		{
			explodedPartitions.Add(partition);
			partition.GetUserInterfaceObject<PartitionUserInterfaceObject>().DoPartitionExplosionEffect();
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 0.4f));
		}
		// Each connection without an explosion yet gets its own coroutine, so the cascade spreads
		// breadth-wise through the connection graph.
		foreach (PartitionGameModel connection in partition.GetGameModel<PartitionGameModel>().connections)
		{
			PartitionGameEntity connectionGE = PartitionsByModel[connection];
			// The check happens when the coroutine is started, so a partition reached twice can
			// get a second coroutine, which skips the effect and only walks the connections.
			if (!explodedPartitions.Contains(connectionGE))
			{
				StartCoroutine(ExplodePartitionAndConnectingPartitions(connectionGE));
			}
		}
	}
}
