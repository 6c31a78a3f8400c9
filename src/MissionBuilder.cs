/*
 * Builds and tunes mission content on a ship location model. It places corpses, sentinels, enemy
 * start markers, spawners and controller artifacts, edits doors, power and security, ranks
 * partitions by threat and criticality, orders crew by relationship, and assembles random flavour
 * text for logs. Every method is static and works on the LocationGameModel, partition and agent
 * objects passed in, the shared RootTemplateManager singleton and the current domain's
 * KnowledgeManager. Placement follows one pattern: gather candidate points, return false when none
 * fit, build an ArtifactGameModel from a template, then place it at a random candidate. The
 * partition-less PlaceCorpse and PlaceSentinel try partitions in shuffled order until one
 * succeeds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;

/// <summary>
/// The class is static and non-generic, which C# requires for SortByRelationship to be declared as
/// an extension method on AlienAgentGameModel.
/// </summary>
public static class MissionBuilder
{
    //OBJECT CREATION

    /// <summary>
    /// If KM is left null, uses the current KM.
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="km"></param>
    public static void AddShipLogToBridge(LocationGameModel locModel, KnowledgeManager km = null)
    {
        // Defaulting binds the clue to whichever domain is current at call time, so pass km
        // explicitly when preparing a location for another domain.
        if (km == null)
            km = DomainGameEntity.CurrentDomain.KnowledgeManager;

        // The clue is created before the bridge lookups, so when either lookup throws the clue is
        // dropped and nothing is attached.
        BridgeClue bridgeClue = new BridgeClue(km);

        // Matching is a case-insensitive substring test on the partition name, so "Main Bridge"
        // and "bridgeAft" both qualify and the first one in Partitions order wins.
        PartitionGameModel bridge = locModel.Partitions.FirstOrDefault(p => p.name.ToLower().Contains("bridge"));

        if (bridge == null)
            throw new Exception("Could not find bridge");

        // The computer is the first artifact in that partition whose own name also contains
        // "bridge" in any case.
        ArtifactGameModel bridgeComputer = locModel.GetArtifactsInPartition(bridge).FirstOrDefault(a => a.name.ToLower().Contains("bridge"));

        if (bridgeComputer == null)
            throw new Exception("Could not find bridge computer in bridge");

        bridgeComputer.AttachClue(bridgeClue);
    }

    public static bool PlaceCorpse(LocationGameModel locModel, AlienAgentGameModel crewMember, bool includeLog = true,
        bool checkExisting = false, bool replaceExisting = false)
    {
        // success stays false when Partitions is empty, so the method reports failure rather than
        // throwing.
        bool success = false;
        // Shuffling spreads corpses across the ship, and the loop stops at the first partition
        // whose overload returns true. With checkExisting set and replaceExisting clear, an
        // existing corpse for the same crew member makes every attempt return false, so all
        // partitions are tried and the result is false.
        foreach (PartitionGameModel p in locModel.Partitions.Shuffle())
        {
            success = PlaceCorpse(locModel, p, crewMember, includeLog, checkExisting, replaceExisting);
            if (success)
                break;
        }
        return success;
    }

    public static bool PlaceCorpse(LocationGameModel locModel, PartitionGameModel partitionModel, AlienAgentGameModel crewMember, bool includeLog = true, 
        bool checkExisting = false, bool replaceExisting = false)
    {
        // Inaccessible partitions are refused before any points are searched.
        if (partitionModel.InAccessible)
            return false;

        Point[] corpsePoints = locModel.FindAvailablePoints(partitionModel, PlacesTemplateManager.PartitionZones.VACANT, false);

        if (!corpsePoints.Any())
            return false;

        // The scan covers every placed artifact in the whole location, not only this partition,
        // looking for a corpse whose reference is this crew member.
        if (checkExisting)
        {
            foreach (KeyValuePair<Point, ArtifactGameModel> a in locModel.ArtifactPositions)
            {
                if (a.Value.HasComponentProperty(typeof(CorpseProperty)) && a.Value.GetCorpseReference() == crewMember)
                {
                   // With replaceExisting the old corpse is removed, so the crew member ends up
                   // with one corpse; without it the call returns false and nothing is placed.
                   if (replaceExisting)
                        locModel.RemoveArtifact(a.Value);
                   else
                        return false;
                }
            }
        }

        // The first corpse template is taken, so every corpse built here shares one template.
        ArtifactTemplate corpseTemp = Singleton<RootTemplateManager>.Instance.artifacts.templatesOfCorpses().FirstOrDefault();

        ArtifactGameModel corpseModel = new ArtifactGameModel();
        corpseModel.FromTemplate(corpseTemp);

        // The CrewClue is tied to the current domain's KnowledgeManager and attached together with
        // the crew member, linking the corpse to that member.
        CrewClue corpseClue = new CrewClue(DomainGameEntity.CurrentDomain.KnowledgeManager);
        corpseModel.AttachClue(corpseClue, crewMember);

        // The crew member's log goes onto the corpse only when includeLog is set and the member
        // has a log; a null CrewLog is skipped.
        if (includeLog)
        {
            if (crewMember.CrewLog != null)
            {
                crewMember.CrewLog.AttachToArtifact(corpseModel);
            }
        }

        // The member is marked dead here, so the living filters in GetKnownCrewMembers and the
        // methods built on it leave them out afterwards.
        crewMember.IsDead = true;

        locModel.PlaceArtifact(corpsePoints.Random(), corpseModel);

        return true;
    }

    public static bool PlaceSentinel(LocationGameModel locModel, int strengthAdjustment = 0, int maxSentinelsPerPartition = 2, bool excludeStartRoom = true)
    {
        bool success = false;
        foreach (PartitionGameModel p in locModel.Partitions.Shuffle())
        {
            if (excludeStartRoom && p == locModel.MissionOrigin)
                continue;

            success = PlaceSentinel(locModel, p, strengthAdjustment, maxSentinelsPerPartition);
            if (success)
                break;
        }
        return success;
    }

    public static bool PlaceSentinel(LocationGameModel locModel, PartitionGameModel partitionModel, int strengthAdjustment = 0, int maxSentinels = 2)
    {
        // Sentinels use VACANT points with the third argument true, whereas corpses pass false.
        Point[] sentinelPoints = locModel.FindAvailablePoints(partitionModel, PlacesTemplateManager.PartitionZones.VACANT, true);

        if (!sentinelPoints.Any())
            return false;

        // Sentinels are recognised as the artifacts GetArtifactsWithProperty returns for
        // FurnitureProperty and OffensiveProperty; the same query identifies them in the upgrade
        // and room-listing methods.
        var sentinels = locModel.GetArtifactsInPartition(partitionModel).GetArtifactsWithProperty(new [] {typeof(FurnitureProperty), typeof(OffensiveProperty) });

        // A partition at or over the cap is refused: with maxSentinels 2 and two sentinels already
        // present the call returns false even though vacant points remain.
        if (sentinels.Count() >= maxSentinels)
            return false;

        // A template is drawn at random for each sentinel, so sentinels in one ship can differ.
        ArtifactTemplate sentinelTemp = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithFurnitureAndCombatProperties().Random();

        ArtifactGameModel sentinelModel = new ArtifactGameModel();
        sentinelModel.FromTemplate(sentinelTemp);

        locModel.PlaceArtifact(sentinelPoints.Random(), sentinelModel);

        return true;
    }

    public static List<PartitionGameModel> GetAvailableRoomsForSentinels(LocationGameModel locModel, int minSentinelsRequiredToPlace = 1, int maxSentinels = 3)
    {
        // Rooms are shuffled and then sorted by vacant-point count, most first; LINQ ordering is
        // stable, so rooms with equal counts stay in random order. A room passes with at least
        // minSentinelsRequiredToPlace vacant points and fewer than maxSentinels sentinels: with
        // the defaults, a room with 4 points and 2 sentinels passes, one with 3 sentinels does
        // not. The default cap here is 3, while PlaceSentinel defaults to 2.
        return locModel.Partitions.Shuffle()
        .Select(p => new
        {
            p,
            availableSpots = locModel.FindAvailablePoints(p, PlacesTemplateManager.PartitionZones.VACANT, true).Count()
        }).Where(a => a.availableSpots >= minSentinelsRequiredToPlace 
        && locModel.GetArtifactsInPartition(a.p).GetArtifactsWithProperty(new[] { typeof(FurnitureProperty), typeof(OffensiveProperty) }).Count()
            < maxSentinels)
        .OrderByDescending(a => a.availableSpots)
        .Select(a => a.p).ToList();
    }

    /// <summary>
    /// Levels up a sentinel.
    /// </summary>
    /// <param name="sentinel"></param>
    /// <param name="component"></param>
    public static void UpgradeSentinel(ArtifactGameModel sentinel, ComponentGameModel component)
    {
        sentinel.AddComponent(component);
    }

    /// <summary>
    /// Level up all sentinels in a ship.
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="component"></param>
    public static void UpgradeSentinels(LocationGameModel locModel, ComponentGameModel component)
    {
        // The same component object is handed to every sentinel in the location.
        foreach (ArtifactGameModel s in locModel.ArtifactPositions.Values.GetArtifactsWithProperty(new []{typeof(FurnitureProperty), typeof(OffensiveProperty) }))
        {
            UpgradeSentinel(s, component);
        }
    }

    /// <summary>
    /// Level up all sentinels in a partition
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="partitionModel"></param>
    /// <param name="component"></param>
    public static void UpgradeSentinels(LocationGameModel locModel, PartitionGameModel partitionModel, ComponentGameModel component)
    {
        // Only sentinels standing on this partition's points are upgraded.
        foreach (ArtifactGameModel s in locModel.GetArtifactsInPartition(partitionModel).GetArtifactsWithProperty(new[] { typeof(FurnitureProperty), typeof(OffensiveProperty) }))
        {
            UpgradeSentinel(s, component);
        }
    }

    public static void AdjustSentinel(ArtifactGameModel sentinel, ArtifactTemplateManager.DamageMethods method, int strength)
    {
        // Sets the bonus for the one given damage method to strength.
        sentinel.SetOffensiveDamageMethodBonus(method, strength);
    }

    /// <summary>
    /// Returns all doors in or around a given partition
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="partition"></param>
    /// <returns></returns>
    public static HashSet<ArtifactGameModel> GetDoorsInAndAroundPartition(LocationGameModel locModel, PartitionGameModel partition)
    {
        // Doors inside the partition form the starting set, and the HashSet keeps a door that is
        // also found from a neighbour from appearing twice.
        HashSet<ArtifactGameModel> doors = new HashSet<ArtifactGameModel>(GetDoorsInPartition(locModel, partition));

        // Each connected partition contributes at most one door.
        foreach (PartitionGameModel neighbors in partition.connections)
        {
            // A door is an artifact on a neighbour's point that has a FurnitureProperty with
            // profile DOOR and whose hackable states include OPEN. Of those, the one nearest this
            // partition's centre point wins: doors 3 and 7 units away yield the 3-unit one. On
            // equal distance, the first in PartitionPoints order is kept.
            ArtifactGameModel nextDoor = (from a in
                (from p in locModel.PartitionPoints[neighbors]
                 where locModel.ArtifactPositions.ContainsKey(p)
                 select new { p, artifact = locModel.ArtifactPositions[p] })
                .Where(a => a.artifact != null && a.artifact.ComponentsWithProperty.ContainsKey(typeof(FurnitureProperty)) &&
                        a.artifact.GetHackableStates().Contains(HackableStates.OPEN))
               from prop in a.artifact.ComponentsWithProperty[typeof(FurnitureProperty)].SelectMany(comp => comp.PropertiesOfType[typeof(FurnitureProperty)])
               select new { a, prop })
                .Where(a => ((FurnitureProperty)a.prop).profile == ArtifactTemplateManager.FurnitureProfiles.DOOR)
                .OrderBy(a => Point.Distance(partition.centrePoint.ToPoint(), a.a.p)).Select(a => a.a.artifact).FirstOrDefault();

            // A neighbour with no qualifying door adds nothing.
            if (nextDoor != null)
                doors.Add(nextDoor);
        }
        return doors;
    }

    /// <summary>
    /// Get all of the doors in a partition
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="partition"></param>
    /// <returns></returns>
    private static HashSet<ArtifactGameModel> GetDoorsInPartition(LocationGameModel locModel, PartitionGameModel partition)
    {
        // Same door test as the neighbour search but without the distance pick, so every door on
        // the partition's points is returned. An artifact carrying several DOOR properties yields
        // repeated entries, which ToHashSet collapses.
        return (from a in
                 (from p in locModel.PartitionPoints[partition]
                  where locModel.ArtifactPositions.ContainsKey(p)
                  select new { p, artifact = locModel.ArtifactPositions[p] })
                .Where(a => a.artifact != null && a.artifact.ComponentsWithProperty.ContainsKey(typeof(FurnitureProperty)) &&
                        a.artifact.GetHackableStates().Contains(HackableStates.OPEN))
                from prop in a.artifact.ComponentsWithProperty[typeof(FurnitureProperty)].SelectMany(comp => comp.PropertiesOfType[typeof(FurnitureProperty)])
                select new { a, prop })
                .Where(a => ((FurnitureProperty)a.prop).profile == ArtifactTemplateManager.FurnitureProfiles.DOOR)
                .Select(a => a.a.artifact).ToHashSet();
    }

    /// <summary>
    /// Update the doors by adjusting the hacking challenge in and around the partition
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="partition"></param>
    /// <param name="strength"></param>
    public static void AdjustDoorsAroundPartition(LocationGameModel locModel, PartitionGameModel partition, int strength)
    {
        // The set holds the partition's own doors plus the nearest door in each connected
        // partition.
        HashSet<ArtifactGameModel> doors = GetDoorsInAndAroundPartition(locModel, partition);

        foreach (ArtifactGameModel door in doors)
        {
            // Each door's HACK challenge is set to strength.
            door.SetManipulationChallenge(ActionManager.ACTIONS.HACK, strength);
        }
    }

    /// <summary>
    /// Update the doors by changing their hack state in and around the partition
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="partition"></param>
    /// <param name="newHackState"></param>
    public static void AdjustDoorsAroundPartition(LocationGameModel locModel, PartitionGameModel partition, HackableStates newHackState)
    {
        HashSet<ArtifactGameModel> doors = GetDoorsInAndAroundPartition(locModel, partition);

        foreach (ArtifactGameModel door in doors)
        {
            // Each door gets the new hack state, with false passed as the second argument.
            door.SetHackState(newHackState, false);
        }
    }

    private static bool AddEnemyToPoint(Point point, LocationGameModel locModel, EnemyAgentGameModel enemyModel, bool moveEnemyIfExists = true)
    {
        // An enemy owns at most one start marker here. With moveEnemyIfExists the old marker is
        // removed from the location so the enemy is relocated; otherwise the call returns false.
        // Every public AddEnemy overload passes true.
        if (enemyModel.StartMarker != null)
        {
            if (moveEnemyIfExists)
                locModel.RemoveArtifact(enemyModel.StartMarker);
            else
                return false;
        }

        // First throws if the template manager has no start-marker template.
        ArtifactTemplate enemyTemp = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithStartMarkerProperties().First();

        ArtifactGameModel enemyStartMarker = new ArtifactGameModel();
        enemyStartMarker.FromTemplate(enemyTemp);
        enemyStartMarker.name = "Enemy start marker: " + enemyModel.template;
        // The marker and the enemy reference each other: the marker carries the agent and the
        // enemy stores the marker, which is what the StartMarker check above reads on a later
        // call.
        enemyStartMarker.AttachAgentToStartMarker(enemyModel);

        enemyModel.StartMarker = enemyStartMarker;
        PartitionGameModel partition = locModel.PointsToPartitions[point];

        // A point zoned WALL raises an exception instead of returning false, so callers must pass
        // non-wall points.
        if (partition.ZoneToLocationCoord[point] == PlacesTemplateManager.PartitionZones.WALL)
            throw new Exception("Tried to place a startmarker on a wall");

        locModel.PlaceArtifact(point, enemyStartMarker);
        return true;
    }

    /// <summary>
    /// Add an enemy anywhere with empty vacant points.
    /// </summary>
    /// <param name="enemyModel"></param>
    /// <param name="locModel"></param>
    /// <returns></returns>
    public static bool AddEnemy(EnemyAgentGameModel enemyModel, LocationGameModel locModel)
    {
        // Candidates come from every partition at once, with false and true passed as the two
        // flags.
        Point[] start = locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.VACANT, false, true);

        if (!start.Any())
            return false;

        Point point = start.Random();
        return AddEnemyToPoint(point, locModel, enemyModel, true);
    }

    /// <summary>
    /// Generates and adds an enemy anywhere with empty vacant points.
    /// </summary>
    /// <param name="enemyTemplate"></param>
    /// <param name="locModel"></param>
    /// <returns></returns>
    public static bool AddGeneratedEnemy(AgentTemplate enemyTemplate, LocationGameModel locModel)
    {
        EnemyAgentGameModel enemyModel = new EnemyAgentGameModel(enemyTemplate);
        return AddEnemy(enemyModel, locModel);
    }

    /// <summary>
    /// Add an enemy to a partition as long as there are empty vacant points.
    /// Returns false if enemy not added. 
    /// Select a high vacantPointsRequired to indicate a relatively large room.
    /// </summary>
    /// <param name="enemyModel"></param>
    /// <param name="locModel"></param>
    /// <param name="partition"></param>
    /// <param name="vacantPointsRequired"></param>
    /// <returns></returns>
    public static bool AddEnemy(EnemyAgentGameModel enemyModel, LocationGameModel locModel, PartitionGameModel partition, int vacantPointsRequired = 5)
    {
        // Only VACANT points inside the given partition are considered.
        Point[] start = locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.VACANT, false);

        // This check still refuses an empty partition when vacantPointsRequired is 0 or negative.
        if (!start.Any())
            return false;

        // The partition must offer at least vacantPointsRequired points: with the default 5, a
        // partition with 4 vacant points returns false.
        if (start.Count() < vacantPointsRequired)
            return false;

        Point point = start.Random();
        return AddEnemyToPoint(point, locModel, enemyModel, true);
    }

    /// <summary>
    /// Generates and adds an enemy to a partition with empty vacant points.
    /// </summary>
    /// <param name="enemyTemplate"></param>
    /// <param name="locModel"></param>
    /// <returns></returns>
    public static bool AddGeneratedEnemy(AgentTemplate enemyTemplate, LocationGameModel locModel, PartitionGameModel partition)
    {
        EnemyAgentGameModel enemyModel = new EnemyAgentGameModel(enemyTemplate);
        // The default requirement of 5 vacant points applies.
        return AddEnemy(enemyModel, locModel, partition);
    }

    public static bool AddSpawner(LocationGameModel locModel, AgentTemplate agentToSpawn = null)
    {
        // Spawner candidates pool GENERAL and SPECIAL zone points across the location; this
        // overload filters out neither inaccessible partitions nor the mission origin.
        Point[] p = locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.GENERAL, false, true);
        p = p.Concat(locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.SPECIAL, false, true)).ToArray();

        if (!p.Any())
            return false;

        ArtifactTemplate artifactTemp = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithSpawnerProperties().Random();

        ArtifactGameModel artifactModel = new ArtifactGameModel();
        artifactModel.FromTemplate(artifactTemp);
        // Without agentToSpawn the spawner keeps what its template defines; otherwise that agent
        // template is added with the value 100.
        if (agentToSpawn != null)
        {
            artifactModel.AddSpawnedAgentTemplate(agentToSpawn, 100);
        }
            

        locModel.PlaceArtifact(p.Random(), artifactModel);
        return true;
    }

    public static bool AddSpawner(LocationGameModel locModel, PartitionGameModel partition, AgentTemplate agentToSpawn)
    {
        Point[] p = locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.GENERAL, false);
        p = p.Concat(locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.SPECIAL, false)).ToArray();

        // The accessibility test runs after the point search, so an inaccessible partition returns
        // false even when it has points.
        if (!p.Any() || partition.InAccessible)
            return false;

        ArtifactTemplate artifactTemp = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithSpawnerProperties().Random();

        ArtifactGameModel artifactModel = new ArtifactGameModel();
        artifactModel.FromTemplate(artifactTemp);
        // In this overload the agent template is always added with the value 100.
        artifactModel.AddSpawnedAgentTemplate(agentToSpawn, 100);

        locModel.PlaceArtifact(p.Random(), artifactModel);
        return true;
    }

    public static bool AddControllerArtifact(LocationGameModel locModel, IEnumerable<EnemyAgentGameModel> enemies)
    {
        Point[] points = locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.GENERAL, false, true);
        points = points.Concat(locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.SPECIAL, false, true)).ToArray();

        // Points in the MissionOrigin partition or in an inaccessible one are dropped, so a
        // controller never starts in the start room.
        points = points.Where(p => locModel.PointsToPartitions[p] != locModel.MissionOrigin && !locModel.PointsToPartitions[p].InAccessible).ToArray();

        if (!points.Any())
            return false;

        PlaceControllerArtifactAtPoint(points.Random(), locModel, enemies);
        return true;
    }

    public static bool AddControllerArtifact(LocationGameModel locModel, PartitionGameModel partition, IEnumerable<EnemyAgentGameModel> enemies)
    {
        Point[] points = locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.GENERAL, false);
        points = points.Concat(locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.SPECIAL, false)).ToArray();

        // All points belong to the given partition, so this filter either keeps them all or, when
        // that partition is the origin or inaccessible, removes them all and the method returns
        // false.
        points = points.Where(p => locModel.PointsToPartitions[p] != locModel.MissionOrigin && !locModel.PointsToPartitions[p].InAccessible).ToArray();

        if (!points.Any())
            return false;

        PlaceControllerArtifactAtPoint(points.Random(), locModel, enemies);
        return true;
    }

    private static void PlaceControllerArtifactAtPoint(Point point, LocationGameModel locModel, IEnumerable<EnemyAgentGameModel> enemies)
    {
        ArtifactTemplate artifactTemplate = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithControllerProperties().Random();

        ArtifactGameModel artifact = new ArtifactGameModel();
        artifact.FromTemplate(artifactTemplate);
        // Every enemy in the sequence is attached to this single controller before placement; an
        // empty sequence places a controller with no enemies attached.
        foreach (EnemyAgentGameModel enemy in enemies)
        {
           artifact.AttachEnemyForControl(enemy);
        }
        locModel.PlaceArtifact(point, artifact);
    }

    ///////////////////
    /// Sector Runner specific
    //////////////////////

    public static List<PartitionGameModel> GetLowThreatLowCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        // includeCorridors switches the candidates between accessible rooms only and accessible
        // rooms plus corridors.
        HashSet<PartitionGameModel> partitions = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;
        
        // Every partition in the chosen set must be a key of both dictionaries, because the
        // Dictionary indexer throws KeyNotFoundException for a missing key. Criticality is
        // measured between MissionOrigin and MissionDestination.
        Dictionary<PartitionGameModel, int> threatDict = locModel.GetPartitionHostilities();
        Dictionary<PartitionGameModel, float> critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination, false);

        // Lowest threat first, with lower criticality breaking ties: threats 0, 0, 2 with
        // criticality 0.8, 0.1, 0.0 give the 0.1 room, then the 0.8 room, then the threat-2 room.
        return partitions.OrderBy(p => threatDict[p])
            .ThenBy(p => critDict[p]).ToList();
    }

    public static List<PartitionGameModel> GetLowThreatHighCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        HashSet<PartitionGameModel> partitions = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;

        Dictionary<PartitionGameModel, int> threatDict = locModel.GetPartitionHostilities();
        Dictionary<PartitionGameModel, float> critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination, false);

        // Same primary order, but among equal threat the more critical rooms come first.
        return partitions.OrderBy(p => threatDict[p])
            .ThenByDescending(p => critDict[p]).ToList();
    }

    public static List<PartitionGameModel> GetHighThreatLowCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        HashSet<PartitionGameModel> partitions = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;

        Dictionary<PartitionGameModel, int> threatDict = locModel.GetPartitionHostilities();
        Dictionary<PartitionGameModel, float> critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination, false);

        // Most hostile first, with the least critical first among equal hostility.
        return partitions.OrderByDescending(p => threatDict[p])
            .ThenBy(p => critDict[p]).ToList();
    }

    public static List<PartitionGameModel> GetHighThreatHighCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        HashSet<PartitionGameModel> partitions = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;

        Dictionary<PartitionGameModel, int> threatDict = locModel.GetPartitionHostilities();
        Dictionary<PartitionGameModel, float> critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination, false);

        // Most hostile first and, among equal hostility, most critical first.
        return partitions.OrderByDescending(p => threatDict[p])
            .ThenByDescending(p => critDict[p]).ToList();
    }

    /// <summary>
    /// Adjust a power factor on a ship, shifting its values in proportion to each other
    /// Maximum of 90%, minimum of 10%;
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="factor"></param>
    /// <param name="increment"></param>
    public static void AdjustPower(LocationGameModel locModel, PlacesTemplateManager.PowerFactors factor, int increment)
    {
        var dummy = locModel.PowerFactors[factor];

        locModel.PowerFactors.AdjustValuesProportionally(factor, increment, 10, 90);
    }

    /// <summary>
    /// Adjust a security factor on a ship, shifting its values in proportion to each other
    /// Maximum of 90%, minimum of 10%;
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="factor"></param>
    /// <param name="increment"></param>
    public static void AdjustSecurity(LocationGameModel locModel, PlacesTemplateManager.SecurityFactors factor, int increment)
    {
        var dummy = locModel.SecurityFactors[factor];

        locModel.SecurityFactors.AdjustValuesProportionally(factor, increment, 10, 90);
    }

    /// <summary>
    /// Adjust a power factor on a ship, shifting its values in proportion to each other
    /// Maximum of 95%, minimum of 5%;
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="factor"></param>
    /// <param name="multiplier"></param>
    public static void AdjustPower(LocationGameModel locModel, PlacesTemplateManager.PowerFactors factor, float multiplier)
    {
        var current = locModel.PowerFactors[factor];

        // The multiplier is turned into an integer step from the current value. With current 40, a
        // multiplier of 1.5 gives CeilToInt(60 - 40) = 20, and 0.74 gives CeilToInt(-10.4) = -10,
        // because CeilToInt rounds toward positive infinity.
        locModel.PowerFactors.AdjustValuesProportionally(factor,
            Mathf.CeilToInt((current * multiplier) - current),
            5, 95);
    }

    /// <summary>
    /// Adjust a security factor on a ship, shifting its values in proportion to each other
    /// Maximum of 80%, minimum of 20%;
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="factor"></param>
    /// <param name="multiplier"></param>
    public static void AdjustSecurity(LocationGameModel locModel, PlacesTemplateManager.SecurityFactors factor, float multiplier)
    {
        var current = locModel.SecurityFactors[factor];

        // Same conversion for security: with current 30, a multiplier of 2.0 gives a step of 30,
        // passed with the bounds 20 and 80.
        locModel.SecurityFactors.AdjustValuesProportionally(factor,
            Mathf.CeilToInt((current * multiplier) - current),
            20, 80);
    }

    /// <summary>
    /// Adjust a room's power by +/- adjustment
    /// </summary>
    /// <param name="locModel"></param>
    /// <param name="partition"></param>
    /// <param name="adjustment"></param>
    public static void AdjustPower(LocationGameModel locModel, PartitionGameModel partition, int adjustment)
    {
        // adjustment may be negative; the work is done by AdjustPowerToRoom.
        locModel.AdjustPowerToRoom(partition, adjustment);
    }


    public static List<PartitionGameModel> GetCriticalRooms(LocationGameModel loc, float minCriticalityPercent = 0)
    {
        // The start room is the partition with the smallest x1, and the end is the first whose
        // name contains "bridge" in any case. First throws when there are no partitions or no such
        // room.
        PartitionGameModel start = loc.Partitions.OrderBy(room => room.x1).First();
        PartitionGameModel end = loc.Partitions.First(room => room.name.ToLower().Contains("bridge"));
        var crits = loc.GetPartitionCriticality(start, end, false);

        // Max throws when the criticality dictionary is empty.
        float max = crits.Values.Max();
        // The threshold is a fraction of the highest criticality: with max 8 and
        // minCriticalityPercent 0.5 it is 4.
        float minCrit = minCriticalityPercent * max;

        // Only rooms strictly above the threshold are kept, least critical first; with the default
        // 0, only rooms above zero remain.
        List<PartitionGameModel> rooms = crits.Where(kvp => kvp.Value > minCrit).OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key).ToList();
        return rooms;
    }

    public static List<AlienAgentGameModel> GetKnownCrewMembers(AlienAgentGameModel crewMember, bool living = true)
    {
        // Relationship keys are cast to AlienAgentGameModel, and that cast throws for a key of
        // another type. With living set, dead members are dropped. A fresh Guid per element is the
        // primary sort key, so the order changes from call to call.
        return crewMember.Relationships.Select(c => new { c, otherC = (AlienAgentGameModel)c.Key })
                .Where(a => living ? !a.otherC.IsDead : true)
                .OrderBy(a => Guid.NewGuid())
                .ThenByDescending(a => a.c.Value)
                .Select(a => a.otherC).ToList();
    }

    public static List<AlienAgentGameModel> GetKnownCrewMembers(AlienAgentGameModel crewMember,
        IEnumerable<AlienAgentGameModel> exclusions = null, bool living = true)
    {
        // Adds an exclusions filter to the previous overload; a null exclusions sequence excludes
        // nobody.
        return crewMember.Relationships.Select(c => new { c, otherC = (AlienAgentGameModel)c.Key })
                .Where(a => (living ? !a.otherC.IsDead : true)
                && (exclusions != null ? !exclusions.Contains(a.otherC) : true))
                .OrderBy(a => Guid.NewGuid())
                .ThenByDescending(a => a.c.Value)
                .Select(a => a.otherC).ToList();
    }

    public static List<AlienAgentGameModel> GetKnownOrAnyCrewMembers(AlienAgentGameModel crewMember, IEnumerable<AlienAgentGameModel> crew,
        IEnumerable<AlienAgentGameModel> exclusions = null, bool living = true)
    {
        // Known crew lead the result.
        List<AlienAgentGameModel> known = GetKnownCrewMembers(crewMember, exclusions, living);

        // The rest of the crew follows in random order, kept only if not already known and if they
        // pass the same exclusion and living filters.
        List<AlienAgentGameModel> randos = crew.Where(c => !known.Contains(c) &&
        (exclusions != null ? !exclusions.Contains(c) : true)
                && (living ? !c.IsDead : true))
                .OrderBy(c => Guid.NewGuid()).ToList();

        return known.Concat(randos).ToList();
    }

    public static List<AlienAgentGameModel> GetKnownSubordinates(AlienAgentGameModel crewMember,
        IEnumerable<AlienAgentGameModel> exclusions = null, bool alive = true)
    {
        // Keeps the known crew whose rank reports to this member's rank, then sorts them by
        // relationship value, lowest first; the stable sort keeps the random order among equal
        // values.
        return GetKnownCrewMembers(crewMember, exclusions, alive)
            .Where(c => c.Rank.reportsTo == crewMember.Rank)
            .OrderBy(c => crewMember.Relationships[c]).ToList();
    }

    public static List<AlienAgentGameModel> GetKnownSubordinatesOrAny(AlienAgentGameModel crewMember, IEnumerable<AlienAgentGameModel> crew,
        IEnumerable<AlienAgentGameModel> exclusions = null, bool alive = true)
    {
        List<AlienAgentGameModel> subords = GetKnownSubordinates(crewMember, exclusions, alive);
        // Subordinates are removed from the wider list so nobody appears twice when the two lists
        // are joined.
        List<AlienAgentGameModel> others = GetKnownOrAnyCrewMembers(crewMember, crew, exclusions, alive)
            .Where(c => !subords.Contains(c)).ToList();

        return subords.Concat(others).ToList();
    }

    public static List<AlienAgentGameModel> SortByRelationship(this AlienAgentGameModel focusAgent, 
        IEnumerable<AlienAgentGameModel> others, bool desc = true)
    {
        List<AlienAgentGameModel> knowns = new List<AlienAgentGameModel>();
        List<AlienAgentGameModel> unknowns = new List<AlienAgentGameModel>();

        // Shuffling first randomises the order of unknown crew and, since the sorts below are
        // stable, the order among known crew with equal relationship values.
        foreach (AlienAgentGameModel other in others.Shuffle())
        {
            // The focus agent is never included in its own result.
            if (other == focusAgent)
                continue;

            if (focusAgent.Relationships.ContainsKey(other))
                knowns.Add(other);
            else
                unknowns.Add(other);
        }

        // With desc, the strongest relationships come first; in either direction, unknown crew
        // always follow the known ones.
        if (desc)
            return knowns.OrderByDescending(c => focusAgent.Relationships[c]).ToList().Concat(unknowns).ToList();
        
        return knowns.OrderBy(c => focusAgent.Relationships[c]).ToList().Concat(unknowns).ToList();

    }

    public static string GetOpeningLine(AlienAgentGameModel author, LocationGameModel loc)
    {
        // Produces "This is {rank name} {full name} of the {location template name} {location
        // name}."
        return string.Format("This is {0} {1} of the {2} {3}.",
            author.Rank.name,
            author.FullName,
            loc.template.name,
            loc.Name);
    }

    public static string GetPeripheralMissionPurpose(PeripheralMissionTypes? pType, LocationGameModel destination)
    {
        StringBuilder sb = new StringBuilder();

        // Only CARGO_PICKUP and CARGO_DROP get cargo text naming the destination's sector
        // coordinate and ship; null or any other type falls back to the general purpose with no
        // campaign category.
        if (pType == PeripheralMissionTypes.CARGO_PICKUP)
        {
            // The cargo phrase joins a random species name and a commodity, such as a generated
            // name followed by "wine".
            sb.AppendFormat("We're enroute to {0}. We're scheduled to rendezvous with the {1} to pick up some special {2}. ",
                destination.sector.Coord, destination.template.name + " " + destination.Name, GetRandomSpeciesName() + " " + GetRandomCommodity());
        }
        else if (pType == PeripheralMissionTypes.CARGO_DROP)
        {
            sb.AppendFormat("We're enroute to {0}. We're scheduled to rendezvous with the {1} to deliver some special {2}. ",
                destination.sector.Coord, destination.template.name + " " + destination.Name, GetRandomSpeciesName() + " " + GetRandomCommodity());
        }
        else
            sb.Append(GetGeneralMissionPurpose(destination.sector, destination, null));
        return sb.ToString();
    }

    public static string GetGeneralMissionPurpose(SectorGameModel sector, LocationGameModel location, CampaignTemplateManager.CampaignCategories? assignedCategory)
    {
        StringBuilder sb = new StringBuilder();

        // The sector sentence is always written; location types not handled below add nothing
        // more.
        sb.Append("We're enroute to " + sector.Name + ". ");

        switch(location.template.locationType)
        {
            case PlacesTemplateManager.LocationTypes.FREIGHTER:
                // Each branch builds a pool of lines and appends one at random. Every line in a
                // pool is formatted first, so the random word generators also run for lines that
                // are then discarded.
                string[] fMsg = new string[1];
                // A MANHATTAN freighter gets the single confidential-cargo line; any other
                // category, including null, gets the two commodity lines.
                if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    fMsg = new[] {
                        "We're carrying some specialised cargo. Its purpose is highly confidential. "};
                else
                    fMsg = new[] {
                        string.Format("The cargo holds are full of {0} for one of the outer colonies. ", GetRandomSpeciesName() + " " + GetRandomCommodity()),
                        string.Format("One of the new starbases is in need of some {0}. ", GetRandomSpeciesName() + " " + GetRandomCommodity())};

                sb.Append(fMsg.Random());
                break;

            case PlacesTemplateManager.LocationTypes.RESEARCH:
                string[] rMsg = new string[1];
                // PORTAL and MANHATTAN each have their own pool, and every other category gets the
                // routine exploration lines.
                if (assignedCategory == CampaignTemplateManager.CampaignCategories.PORTAL)
                    rMsg = new[] {
                        "The technicians are itching to get started on their new propulsion experiment. ",
                        "Our researchers are investigating a new transportation system. Last time they did that, the ship disappeared. They tell me they've worked out the kinks. "};
                else if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    rMsg = new[] {
                        "We're about to engage in some highly classified research. ",
                        "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. "};
                else
                    rMsg = new[] {
                        "Just a routine exploration mission. ",
                        "There have been reports of odd things in the sector. Probably nothing, as always. ",
                        "Apparently several ships have gone missing around here. Might be nothing, and it usually is. "};

                sb.Append(rMsg.Random());
                break;

            // MEDICAL uses the same three pools as RESEARCH.
            case PlacesTemplateManager.LocationTypes.MEDICAL:
                string[] mMsg = new string[1];
                if (assignedCategory == CampaignTemplateManager.CampaignCategories.PORTAL)
                    mMsg = new[] {
                        "The technicians are itching to get started on their new propulsion experiment. ",
                        "Our researchers are investigating a new transportation system. Last time they did that, the ship disappeared. They tell me they've worked out the kinks. "};
                else if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    mMsg = new[] {
                        "We're about to engage in some highly classified research. ",
                        "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. "};
                else
                    mMsg = new[] {
                        "Just a routine exploration mission. ",
                        "There have been reports of odd things in the sector. Probably nothing, as always. ",
                        "Apparently several ships have gone missing around here. Might be nothing, and it usually is. "};

                sb.Append(mMsg.Random());
                break;

            case PlacesTemplateManager.LocationTypes.MINING:
                // MINING ignores the campaign category, and mineral names are lower-cased inside
                // the sentence.
                var msg = new[] {
                    string.Format("Prospectors have discovered a new mineral resource near {0} territory. We'll need to be careful. ", GetRandomSpeciesName()),
                    string.Format("Apparently, the {0} are expanding. They'll be looking for {1}. We could make a tidy profit out of this. ", GetRandomSpeciesName(), GetRandomMineral().ToLower()),
                    string.Format("Command seems to be interested in {0}. Nobody likes being all the way out here, but we can't turn down this kind of work. ", GetRandomMineral().ToLower())};

                sb.Append(msg.Random());
                break;

            case PlacesTemplateManager.LocationTypes.CRUISER:
                string[] crMsg = new string[1];
                // CRUISER and BATTLESHIP share pools: MANHATTAN gets the classified-research
                // lines, and every other category gets border and combat lines with species names
                // and a three-word tech phrase.
                if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    crMsg = new[] {
                        "We're about to engage in some highly classified research. ",
                        "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. "};
                else
                    crMsg = new[] {
                        string.Format("I can't say I'm happy about being so close to the {0} border. ", GetRandomSpeciesName()),
                        string.Format("It's quiet around here. A good thing, too. Our last run in with {0} rattled the crew. Took weeeks to repair the {1}. ", GetRandomSpeciesName(), GetRandomTechJargon(true)),
                        string.Format("The crew seems eager to see some action. No doubt it's related to our recent victory against the {0}. ", GetRandomSpeciesName())};

                sb.Append(crMsg.Random());
                break;

            case PlacesTemplateManager.LocationTypes.BATTLESHIP:
                string[] bsMsg = new string[1];
                if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    bsMsg = new[] {
                        "We're about to engage in some highly classified research. ",
                        "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. "};
                else
                    bsMsg = new[] {
                        string.Format("I can't say I'm happy about being so close to the {0} border. ", GetRandomSpeciesName()),
                        string.Format("It's quiet around here. A good thing, too. Our last run in with {0} rattled the crew. Took weeeks to repair the {1}. ", GetRandomSpeciesName(), GetRandomTechJargon(true)),
                        string.Format("The crew seems eager to see some action. No doubt it's related to our recent victory against the {0}. ", GetRandomSpeciesName())};

                sb.Append(bsMsg.Random());
                break;
        }
        return sb.ToString();
    }

    public static string GetRandomSpeciesName()
    {
        //One of the theme types

        int type = UnityEngine.Random.Range(1, 14);
        // The int overload of UnityEngine.Random.Range excludes its maximum, so type runs from 1
        // to 13; the chosen generator's word is requested with lengths 4 and 10, then title-cased.
        TextGenerator.ThemedWords twg = Singleton<RootTemplateManager>.Instance.themedWordGenerators[type];
        return twg.GenerateWord(4, 10, true).StringToTitleCase();
    }

    public static string GetRandomCommodity()
    {
        // One of seven fixed strings, returned lower-case.
        var comm = new[] { "wine", "weapons", "computer modules", "livestock", "medicine", "reactors", "machinery" };

        return comm.Random();
    }

    public static string GetRandomMineral()
    {
        // Always theme 14, with a length range of 4 to 16; the word is title-cased here, and
        // GetGeneralMissionPurpose lower-cases it again.
        int type = 14;
        TextGenerator.ThemedWords twg = Singleton<RootTemplateManager>.Instance.themedWordGenerators[type];
        return twg.GenerateWord(4, 16, true).StringToTitleCase();
    }

    public static string GetRandomTechJargon(bool threeWordPhrase = true)
    {
        //Themes 15, 16, 17

        string tech = string.Empty;

        // With threeWordPhrase a theme-15 word leads, giving three words such as "A B C";
        // otherwise two words, one each from themes 16 and 17.
        if (threeWordPhrase)
            tech += Singleton<RootTemplateManager>.Instance.themedWordGenerators[15].RandomSourceWord() + " ";

        tech += Singleton<RootTemplateManager>.Instance.themedWordGenerators[16].RandomSourceWord();
        tech += " " + Singleton<RootTemplateManager>.Instance.themedWordGenerators[17].RandomSourceWord();
        return tech;
    }

    public static string GenerateCultistChant()
    {
        //From theme 1, select a random 4-10 character words separated by commas or spaces in a sentence, and
        //for emphasis, title case some words in the sentence. Throw in some BANGs!, too.

        TextGenerator.ThemedWords twg = Singleton<RootTemplateManager>.Instance.themedWordGenerators[1];
        List<string> words = new List<string>();

        // The first word is added as GenerateWord returns it, skipping the loop's lower-casing, so
        // the chant holds wordCount + 1 words.
        words.Add(twg.GenerateWord(4, 10, true));
        // Range excludes its int maximum, so wordCount is 7 to 11.
        int wordCount = UnityEngine.Random.Range(7, 12);
        // The comma position runs from half of wordCount rounded up to wordCount - 3: for 7 that
        // is Range(4, 5), always 4, and for 11 it is Range(6, 9), giving 6 to 8. Since the first
        // word precedes the loop, index i ends up at list position i + 1.
        int insertComma = UnityEngine.Random.Range(Mathf.CeilToInt(wordCount / 2f), wordCount - 2);

        for (int i = 0; i < wordCount; i++)
        {
            string word = twg.GenerateWord(4, 10, true).ToLower();
            // A loop word is title-cased only when RollD6 returns more than 5.
            if (Dice.RollD6() > 5)
                word = word.StringToTitleCase();
            if (i == insertComma)
                word += ",";
            words.Add(word);
        }

        string sentence = words.JoinAsString(" ", false);

        // The exclamation is two title-cased words ending in "! ", and it is appended twice, so
        // the chant ends with the same phrase repeated, like "... words. Xx Yy! Xx Yy! ".
        string exclam = twg.GenerateWord(4, 10, true).StringToTitleCase();
        exclam += " " + twg.GenerateWord(4, 10, true).StringToTitleCase() + "! ";

        return sentence + ". " + exclam + exclam;
    }

    ///////////////////////////
    /// Enemy AI Description
    //////////////////////////

    public static string GenerateEnemyDescriptionForClue(EnemyAgentGameModel enemy, IClue enemyClue, bool shortDescription, int index = -1)
    {
        int maxIndex = 3;

        // A negative index picks 0 to 3 at random, since Range excludes 4; a non-negative index is
        // reduced modulo maxIndex, so 5 becomes 2 and 3 becomes 0.
        if (index < 0)
            index = UnityEngine.Random.Range(0, maxIndex + 1);
        else
            index = index % maxIndex;

        StringBuilder sb = new StringBuilder();

        switch(index)
        {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
        }
        return sb.ToString();
    }






}
