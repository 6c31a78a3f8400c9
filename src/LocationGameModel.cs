/*
 * Holds the generated state of one location: its partitions and the point maps linking them,
 * artifact and agent positions, crew, and the power, network and connection graphs over
 * partitions. The full constructor runs the LocationBuilder generators in a fixed sequence to fill
 * that state, and RegenerateFromDB reruns part of that sequence on an existing layout. Placement
 * queries search free points through ArtifactPositions, PointsToPartitions and each partition's
 * zone map. Power queries resolve a partition to the core whose circuit contains it and read that
 * core's share from PowerCoreDistribution. PowerGraph and NetworkGraph throw until one of those
 * two builders assigns them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class LocationGameModel : GameModel
{
    /// <summary>
    /// Starts at -1 until another part of the program assigns a value.
    /// </summary>
    public long dbRef = -1;
    public LocationTemplate template { get; set; }
    public LocationMirror Knowledge { get; set; }
    public Mission CampaignMission { get; set; }
    public bool HasBeenIntuited;

    /// <summary>
    /// Reading throws until a name is set, either by the full constructor or through the setter;
    /// the parameterless constructor leaves it unset.
    /// </summary>
    public string Name
    {
        get
        {
            if (_name == null) 
            {
                throw new Exception("Location does not have a name.");
            }
            return _name;
        }
        set
        {
            _name = value;
        }
    }
    private string _name;

    public SectorGameModel sector { get; set; }

    /// <summary>
    /// Every partition of the location, including inaccessible ones and joining corridors; the
    /// filtered properties below derive their sets from this one.
    /// </summary>
    public HashSet<PartitionGameModel> Partitions = new HashSet<PartitionGameModel>();
    /// <summary>
    /// Path cache keyed first by origin and then by destination, so a pair (A, B) is cached
    /// separately from (B, A); filled and read only by GetPathsBetweenPartitions.
    /// </summary>
    private Dictionary<PartitionGameModel, Dictionary<PartitionGameModel, List<List<PartitionGameModel>>>> pathCache = new Dictionary<PartitionGameModel, Dictionary<PartitionGameModel, List<List<PartitionGameModel>>>>();
    /// <summary>
    /// Partitions sorted by x1, built on the first read of MissionOrigin or MissionDestination and
    /// never rebuilt, so partitions added or made inaccessible later do not change the result.
    /// </summary>
    private List<PartitionGameModel> _xAxisOrderedPartitions;
    /// <summary>
    /// Set by the first room passed to FlagRoomForHatch; once set, MissionOrigin returns it instead
    /// of the leftmost room.
    /// </summary>
    private PartitionGameModel _hardOrigin;
    
    /// <summary>
    /// Maps each agent present to its current point; kept by UpdateAgentPosition and
    /// RemoveAgentFromLocation.
    /// </summary>
    public Dictionary<AgentGameModel, Point> Agents = new Dictionary<AgentGameModel, Point>();
    /// <summary>
    /// One dictionary reused by DNRoomLookup, which clears and refills it on each read.
    /// </summary>
    private Dictionary<PartitionGameModel, List<AgentGameModel>> _dnRoomDict = new Dictionary<PartitionGameModel, List<AgentGameModel>>();
    private HashSet<PartitionGameModel> _hatchRooms = new HashSet<PartitionGameModel>();

    public Dictionary<Point, ArtifactGameModel> ArtifactPositions = new Dictionary<Point, ArtifactGameModel>();
    /// <summary>
    /// PointsToPartitions and PartitionPoints hold the same point-to-partition relation in both
    /// directions; the point searches below need both directions to agree.
    /// </summary>
    public Dictionary<Point, PartitionGameModel> PointsToPartitions = new Dictionary<Point, PartitionGameModel>();
    public Dictionary<PartitionGameModel, HashSet<Point>> PartitionPoints = new Dictionary<PartitionGameModel, HashSet<Point>>();

    private Dictionary<PlacesTemplateManager.SecurityFactors, int> _securityFactors;
    private Dictionary<PlacesTemplateManager.AtmosphereFactors, int> _atmosphereFactors;
    private Dictionary<PlacesTemplateManager.PowerFactors, int> _powerFactors;
    public Dictionary<PlacesTemplateManager.SignalFactors, int> _signalFactors;

    private Dictionary<PartitionGameModel, List<PartitionGameModel>> _connectionGraph;
    private HashSet<AlienAgentGameModel> _crew;
    private Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> _powerGraph;
    public Dictionary<PartitionGameModel, int> _powerCoreDistribution;
    private Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> _networkGraph;

    public LocationGameModel()
    {
    }

    /// <summary>
    /// Generation order matters where one step reads another's result: the crew is generated before
    /// the name because the name comes from the first crew member's culture word generator, so an
    /// empty crew makes First() throw. The power grid is assigned before PlacePowerControl runs,
    /// and the location and its accessible rooms are registered with the knowledge manager last.
    /// </summary>
    public LocationGameModel(LocationTemplate locTemplate, SectorGameModel parentSector, float scale)
    {
        this.template = locTemplate;
        this.sector = parentSector;

        LocationBuilder.LayoutGenerator.GenerateNewLayout(this, scale);
        LocationBuilder.LayoutGenerator.ConfigurePartitionPoints(this);

        LocationBuilder.FurnitureGenerator.PlaceDoors(this);
        LocationBuilder.FurnitureGenerator.PlaceFurniture(this, maxWallFurniture: 20, maxFreeFurniture: 4);

        LocationBuilder.NameGenerator.GeneratePartitionNames(this);

        this._crew = LocationBuilder.CrewGenerator.GenerateCrew(this);
        this._name = this.Crew.First().template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10);

        this._powerGraph = LocationBuilder.GraphGenerator.BuildPowerGrid(this);
        LocationBuilder.FurnitureGenerator.PlacePowerControl(this);

        this._networkGraph = LocationBuilder.GraphGenerator.BuildNetworkGraph(this);

        _atmosphereFactors = LocationBuilder.EnvironmentGenerator.GenerateAtmosphereFactors(this);
        _securityFactors = LocationBuilder.EnvironmentGenerator.GenerateSecurityFactors(this);
        _powerFactors = LocationBuilder.EnvironmentGenerator.GeneratePowerFactors(this);
        _signalFactors = LocationBuilder.EnvironmentGenerator.GenerateSignalFactors(this);

        // Each partition gets an independently random primary signal factor, unrelated to the
        // location-wide signal factors generated just above.
        foreach (PartitionGameModel p in this.Partitions)
        {
            p.PrimarySignal = EnumExtensions.RandomEnum<PlacesTemplateManager.SignalFactors>();
        }

        DomainGameEntity.CurrentDomain.KnowledgeManager.Register<LocationGameModel>(this);
        foreach (PartitionGameModel p in this.PartitionsAccessibleRoomsOnly)
        {
            DomainGameEntity.CurrentDomain.KnowledgeManager.Register<PartitionGameModel>(p);
        }
    }

    /// <summary>
    /// Returns the flagged hatch room if one exists, otherwise the accessible room with the
    /// smallest x1; ties go to whichever comes first in the hash set's enumeration, because OrderBy
    /// keeps source order for equal keys.
    /// </summary>
    public PartitionGameModel MissionOrigin
    {
        get
        {
            if (this._hardOrigin != null) 
            {
                return _hardOrigin;
            }

            if (_xAxisOrderedPartitions == null)
            {
                // First() throws if no accessible room exists.
                this._xAxisOrderedPartitions = this.PartitionsAccessibleRoomsOnly.OrderBy(p => p.x1).ToList();
            }
            return this._xAxisOrderedPartitions.First();
        }
    }

    /// <summary>
    /// Counterpart of MissionOrigin: the accessible room with the largest x1. It ignores the hatch
    /// override, so origin and destination are the same room only when there is a single accessible
    /// room.
    /// </summary>
    public PartitionGameModel MissionDestination
    {
        get
        {
            if (_xAxisOrderedPartitions == null)
            {
                this._xAxisOrderedPartitions = this.PartitionsAccessibleRoomsOnly.OrderBy(p => p.x1).ToList();

            }
            return this._xAxisOrderedPartitions.Last();
        }
    }
    
    /// <summary>
    /// Each read builds a new set, so callers can modify the result without touching Partitions.
    /// </summary>
    public HashSet<PartitionGameModel> PartitionsAccessibleRoomsAndCorridors
    {
        get
        {
            return this.Partitions.Where(p => p.InAccessible == false).ToHashSet();
        }
    }

    public HashSet<PartitionGameModel> PartitionsAccessibleRoomsOnly
    {
        get
        {
            // Rooms only: accessible and not a joining partition, which excludes corridor-like
            // connectors.
            return this.Partitions.Where(p => p.InAccessible == false && p.partitionForm.IsJoiningPartition == false).ToHashSet();
        }
    }

    public HashSet<PartitionGameModel> PartitionsKnowableAccessibleRoomsOnly
    {
        get
        {
            // Rooms whose Knowledge has been assigned.
            return this.PartitionsAccessibleRoomsOnly.Where(p => p.Knowledge != null).ToHashSet();
        }
    }

    public Dictionary<PlacesTemplateManager.SecurityFactors, int> SecurityFactors
    {
        get
        {
            // Security, atmosphere and power factors fall back to an empty dictionary when unset,
            // while SignalFactors throws instead.
            if (this._securityFactors == null)
            {
                this._securityFactors = new Dictionary<PlacesTemplateManager.SecurityFactors, int>();
            }
            return this._securityFactors;
        }
        set
        {
            _securityFactors = value;
        }
    }

    public Dictionary<PlacesTemplateManager.AtmosphereFactors, int> AtmosphereFactors
    {
        get
        {
            if (this._atmosphereFactors == null)
            {
                this._atmosphereFactors = new Dictionary<PlacesTemplateManager.AtmosphereFactors, int>();
            }
            return this._atmosphereFactors;
        }
    }

    public Dictionary<PlacesTemplateManager.PowerFactors, int> PowerFactors
    {
        get
        {
            if (this._powerFactors == null)
            {
                this._powerFactors = new Dictionary<PlacesTemplateManager.PowerFactors, int>();
            }
            return this._powerFactors;
        }
    }

    public Dictionary<PlacesTemplateManager.SignalFactors, int> SignalFactors
    {
        get
        {
            if (this._signalFactors == null)
            {
                throw new Exception("Signal factors not set");
            }
            return this._signalFactors;
        }
    }

    /// <summary>
    /// Averages over non-joining partitions whether or not they are accessible; the int cast
    /// truncates, so 72.9 becomes 72, and Average throws when there is no non-joining partition.
    /// </summary>
    public int AverageStructuralIntegrity
    {
        get
        {
            return (int)this.Partitions.Where(p => p.partitionForm.IsJoiningPartition == false).Average(p => p.StructuralIntegrity);
        }
    }

    /// <summary>
    /// Generated on first read and kept for the life of the object; GetPathsBetweenPartitions
    /// searches this graph.
    /// </summary>
    public Dictionary<PartitionGameModel, List<PartitionGameModel>> ConnectionGraph
    {
        get
        {
            if (this._connectionGraph == null)
            {
                this._connectionGraph = LocationBuilder.GraphGenerator.GenerateConnectionGraph(this);
            }
            return this._connectionGraph;
        }
    }

    /// <summary>
    /// Returns an empty set rather than null when no crew has been generated.
    /// </summary>
    public HashSet<AlienAgentGameModel> Crew
    {
        get
        {
            if (this._crew == null)
            {
                this._crew = new HashSet<AlienAgentGameModel>();
            }
            return this._crew;
        }
    }
    
    /// <summary>
    /// Crew members with IsDead false, copied into a new set on each read.
    /// </summary>
    public HashSet<AlienAgentGameModel> CrewAvailable
    {
        get
        {
            return this.Crew.Where(c => c.IsDead == false).ToHashSet();
        }
    }

    /// <summary>
    /// Keys are power cores; each value is the set of partitions on that core's circuit, which the
    /// power lookups below search to find a partition's core.
    /// </summary>
    public Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> PowerGraph
    {
        get
        {
            if (this._powerGraph == null)
            {
                throw new Exception("Power graph not generated.");
            }

            return this._powerGraph;
        }
    }

    /// <summary>
    /// Built lazily with one entry per power core, all starting at 0, then passed to
    /// RandomlyDistributeValues with 5, 95 and 100. Reading it before PowerGraph exists throws
    /// through the PowerGraph getter.
    /// </summary>
    public Dictionary<PartitionGameModel, int> PowerCoreDistribution
    {
        get
        {
            if (this._powerCoreDistribution == null)
            {
                this._powerCoreDistribution = this.PowerGraph.Keys.ToDictionary(core => core, core => 0);
                this._powerCoreDistribution.RandomlyDistributeValues<PartitionGameModel>(5, 95, 100);
            }
            return this._powerCoreDistribution;
        }
    }

    /// <summary>
    /// Output ceiling that shrinks by 5 for every core beyond the first and is clamped to 5..95.
    /// With 3 cores: 100 - (3 - 1) * 5 = 90; with 1 core it gives 100, clamped to 95; with 20 or
    /// more cores it bottoms out at 5.
    /// </summary>
    public int MaxPossibleCoreOutput
    {
        get
        {
            return Mathf.Clamp( 100 - ((this.PowerCoreDistribution.Keys.Count - 1) * 5), 5 , 95);
        }
    }

    /// <summary>
    /// Matches the lower bound of 5 passed to AdjustValuesProportionally and
    /// RandomlyDistributeValues.
    /// </summary>
    public int MinPossibleCoreOutput
    {
        get
        {
            return 5;
        }
    }

    public Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> NetworkGraph
    {
        get
        {
            if (this._networkGraph == null)
            {
                throw new Exception("Network graph not generated.");
            }

            return this._networkGraph;
        }
    }

    /// <summary>
    /// Compares exact runtime types, so agents of subclasses of DeadnautAgentGameModel are not
    /// included; Enemies below filters the same way.
    /// </summary>
    public Dictionary<DeadnautAgentGameModel, Point> Deadnauts
    {
        get
        {
            return this.Agents.Where(kvp => kvp.Key.GetType() == typeof(DeadnautAgentGameModel)).ToDictionary(kvp => (DeadnautAgentGameModel)kvp.Key, kvp => kvp.Value);
        }
    }

    public Dictionary<EnemyAgentGameModel, Point> Enemies
    {
        get
        {
            return this.Agents.Where(kvp => kvp.Key.GetType() == typeof(EnemyAgentGameModel)).ToDictionary(kvp => (EnemyAgentGameModel)kvp.Key, kvp => kvp.Value);
        }
    }

    /// <summary>
    /// Groups deadnauts by the partition under their point. The returned dictionary is the shared
    /// _dnRoomDict, so a reference kept by a caller is cleared and refilled on the next read. A
    /// deadnaut standing on a point missing from PointsToPartitions makes the indexer throw.
    /// </summary>
    public Dictionary<PartitionGameModel, List<AgentGameModel>> DNRoomLookup
    {
        get
        {
            this._dnRoomDict.Clear();
            foreach (var dnPoint in this.Deadnauts)
            {
                PartitionGameModel p = this.PointsToPartitions[dnPoint.Value];

                if (!this._dnRoomDict.ContainsKey(p))
                {
                    this._dnRoomDict.Add(p, new List<AgentGameModel>());
                }
                this._dnRoomDict[p].Add(dnPoint.Key);
            }

            return this._dnRoomDict;
        }
    }

    /// <summary>
    /// Returns a copy, so callers cannot add hatch rooms except through FlagRoomForHatch.
    /// </summary>
    public HashSet<PartitionGameModel> HatchRooms
    {
        get
        {
            return this._hatchRooms.ToHashSet<PartitionGameModel>();
        }
    }

    /// <summary>
    /// Scans every artifact position and keeps those whose point lies in the partition;
    /// PartitionPoints must contain the partition or the indexer throws.
    /// </summary>
    public IEnumerable<ArtifactGameModel> GetArtifactsInPartition(PartitionGameModel partition)
    {
        return this.ArtifactPositions.Where(pointArtifact => this.PartitionPoints[partition].Contains(pointArtifact.Key)).Select(pointArtifact => pointArtifact.Value);
    }

    /// <summary>
    /// A point holds at most one artifact. Placing onto an occupied point throws unless
    /// replaceExisting is true, in which case the old artifact is dropped from that point.
    /// </summary>
    public void PlaceArtifact(Point point, ArtifactGameModel artifact, bool replaceExisting = false)
    {
        if (this.ArtifactPositions.ContainsKey(point))
        {
            if (replaceExisting) 
            {
                this.ArtifactPositions[point] = artifact;
            }
            else 
            {
                throw new Exception("Cannot add artifact " + artifact.name + " to point " + point.ToString() + " - position occupied by " + this.ArtifactPositions[point].name);
            }
        }
        else 
        {
            this.ArtifactPositions.Add(point, artifact);
        }
    }

    /// <summary>
    /// Removes every point mapped to this artifact, so an artifact registered at several points is
    /// removed from all of them at once.
    /// </summary>
    public void RemoveArtifact(ArtifactGameModel artifact)
    {
        List<Point> removalPoints = this.ArtifactPositions.Where(p => p.Value == artifact).Select(p => p.Key).ToList();
        removalPoints.ForEach(p => this.ArtifactPositions.Remove(p));
    }

    /// <summary>
    /// Looks up the artifact at the point and then removes it everywhere, not only at this point;
    /// an empty point does nothing.
    /// </summary>
    public void RemoveArtifact(Point point)
    {
        ArtifactGameModel artifact;
        if (this.ArtifactPositions.TryGetValue(point, out artifact))
        {
            this.RemoveArtifact(artifact);
        }
    }

    /// <summary>
    /// Adds the agent on first use and moves it afterwards; a location holds only one point per
    /// agent.
    /// </summary>
    public void UpdateAgentPosition(AgentGameModel agent, Point point)
    {
        if (!this.Agents.ContainsKey(agent))
        {
            this.Agents.Add(agent, point);
        }
        else
        {
            this.Agents[agent] = point;
        }
    }

    public void RemoveAgentFromLocation(AgentGameModel agent)
    {
        this.Agents.Remove(agent);
    }

    /// <summary>
    /// A point counts as available when no artifact is mapped to it or its entry is null, its zone
    /// in this partition equals the requested zone, and, when filtering, HasBlockingNeighbour is
    /// false for it. Every point in PartitionPoints[partition] must also appear in the partition's
    /// ZoneToLocationCoord, or the lookup throws.
    /// </summary>
    public Point[] FindAvailablePoints(PartitionGameModel partition, PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours)
    {
        return this.PartitionPoints[partition].Where(p =>
            (
                (!this.ArtifactPositions.ContainsKey(p) || this.ArtifactPositions[p] == null)
                && partition.ZoneToLocationCoord[p] == zone
                && (filterPointsWithBlockingNeighbours ? !this.HasBlockingNeighbour(p) : true)
            )
        ).ToArray();
    }

    /// <summary>
    /// Collects the per-partition results across either the accessible rooms and corridors or all
    /// partitions; the trailing Where repeats the occupancy and zone conditions on each point.
    /// </summary>
    public Point[] FindAvailablePoints(PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours, bool accessibleOnly = true)
    {
        return (accessibleOnly ? this.PartitionsAccessibleRoomsAndCorridors : this.Partitions).SelectMany(partition => this.FindAvailablePoints(partition, zone, filterPointsWithBlockingNeighbours), (partition, p) => new { partition, p })
        .Where(a => !ArtifactPositions.ContainsKey(a.p) && a.partition.ZoneToLocationCoord[a.p] == zone).Select(a => a.p).ToArray();
    }

    /// <summary>
    /// Applies the same blocking-neighbour rule as FindAvailablePoints to an arbitrary point array.
    /// </summary>
    public Point[] FilterPointsWithBlockingNeighbours(Point[] points)
    {
        return points.Where(p => !HasBlockingNeighbour(p)).ToArray();
    }

    /// <summary>
    /// Scans the 8 points around the given point; capacity 9 covers the full 3x3 block. Points
    /// outside every partition are skipped, wall-zone points are always added, and other points are
    /// added unless an artifact taller than 1 stands on them. The caller receives the pooled list.
    /// </summary>
    public PooledList<Point> GetFreeNeighboursAroundPoint(Point point)
    {
        PooledList<Point> pl = new PooledList<Point>(9);
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++) 
            {
                Point p = new Point(point.X + i, point.Y + j);
                if (!this.PointsToPartitions.ContainsKey(p))
                {
                    continue;
                }
                if (p != point) 
                {
                    // The second ContainsKey check repeats the test at the top of the loop, which
                    // has already skipped unmapped points.
                    if (this.PointsToPartitions.ContainsKey(p) && this.PointsToPartitions[p].ZoneToLocationCoord[p] == PlacesTemplateManager.PartitionZones.WALL)
                    {
                        pl.Add(p);
                    }
                    else
                    {
                        if (ArtifactPositions.ContainsKey(p) && ArtifactPositions[p].Height > 1) 
                        {
                            continue;
                        }
                        pl.Add(p);
                    }
                }
            }
        }
        return pl;
    }

    /// <summary>
    /// True if any of the 8 surrounding points holds an artifact with Height above 1, ignoring
    /// points in a wall zone. Unlike GetFreeNeighboursAroundPoint, points outside every partition
    /// are still checked for artifacts.
    /// </summary>
    private bool HasBlockingNeighbour(Point point)
    {
        for (int i = -1; i < 2; i++) 
        {
            for (int j = -1; j < 2; j++)
            {
                Point p = new Point(point.X + i, point.Y + j);
                if (p != point) 
                {
                    if (this.PointsToPartitions.ContainsKey(p) && this.PointsToPartitions[p].ZoneToLocationCoord[p] == PlacesTemplateManager.PartitionZones.WALL) 
                    { 
                        continue;
                    }
                    if (this.ArtifactPositions.ContainsKey(p) && this.ArtifactPositions[p].Height > 1)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Picks one available point at random and places the artifact there, or returns null without
    /// placing anything when the partition has no available point. Placement goes through
    /// PlaceArtifact without replaceExisting.
    /// </summary>
    public Point? PlaceArtifactOnRandomAvailableSpot(PartitionGameModel partition, ArtifactGameModel artifact, PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours)
    {
        Point[] availablePoints = FindAvailablePoints(partition, zone, filterPointsWithBlockingNeighbours);
        if (!availablePoints.Any()) 
        {
            return null;
        }
        Point? p = availablePoints.Random();
        this.PlaceArtifact(p.Value, artifact);
        return p;
    }

    /// <summary>
    /// Tries partitions in shuffled order and stops at the first one with an available point, so
    /// the result is random over partitions first and over points second. Returns null only when no
    /// partition had a free point.
    /// </summary>
    public Point? PlaceArtifactOnRandomAvailableSpot(ArtifactGameModel artifact, PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours, bool accessibleOnly = true)
    {
        HashSet<PartitionGameModel> partitions = accessibleOnly ? this.PartitionsAccessibleRoomsAndCorridors : this.Partitions;
        foreach (PartitionGameModel partition in partitions.Shuffle())
        {
            Point? point = PlaceArtifactOnRandomAvailableSpot(partition, artifact, zone, filterPointsWithBlockingNeighbours);
            if (point != null) 
            {
                return point;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns cached paths for the pair unless refresh is true, in which case the entry is
    /// recomputed and overwritten. The returned list is the cached instance itself, so changing it
    /// changes later results for the same pair.
    /// </summary>
    public List<List<PartitionGameModel>> GetPathsBetweenPartitions(PartitionGameModel origin, PartitionGameModel dest, bool refresh = false)
    {
        if (this.pathCache.ContainsKey(origin) && this.pathCache[origin].ContainsKey(dest)) 
        {
            if (refresh)
            {
                this.pathCache[origin][dest] = null;
            }
            else 
            {
                return this.pathCache[origin][dest];
            }
        }

        if (!this.pathCache.ContainsKey(origin))
        {
            this.pathCache.Add(origin, new Dictionary<PartitionGameModel, List<List<PartitionGameModel>>>());
        }

        if (!this.pathCache[origin].ContainsKey(dest))
        {
            this.pathCache[origin].Add(dest, new List<List<PartitionGameModel>>());
        }

        // Enumerates paths over ConnectionGraph, which generates that graph on its first use.
        List<List<PartitionGameModel>> paths = NumericUtilities.GetPaths(this.ConnectionGraph, origin, dest);
        this.pathCache[origin][dest] = paths;

        return paths;
    }

    /// <summary>
    /// Scores each partition by how critical it is to travel from origin to dest, in the range 0..1
    /// once squared for a longest path. For each path, pathImportance = longest / length, and
    /// position i scores ((i + 1) / length * pathImportance)^2; each partition keeps its maximum
    /// over all paths. Example: longest path 6, a 3-partition path gives pathImportance 2, so its
    /// first partition scores (1/3 * 2)^2 ≈ 0.44 and its last scores 4.
    /// </summary>
    public Dictionary<PartitionGameModel, float> GetPartitionCriticality(PartitionGameModel origin, PartitionGameModel dest, bool includeInaccessible = false)
    {
        Dictionary<PartitionGameModel, float> output = includeInaccessible 
            ? this.Partitions.ToDictionary(p => p, p => 0f) 
            : this.PartitionsAccessibleRoomsAndCorridors.ToDictionary(p => p, p => 0f);
        
        // Max throws when no path exists, so origin and dest must be connected. A path partition
        // missing from output, such as an inaccessible one when includeInaccessible is false,
        // makes the indexer below throw.
        float longestPath = this.GetPathsBetweenPartitions(origin, dest).Max(p => p.Count);
        foreach (List<PartitionGameModel> path in this.GetPathsBetweenPartitions(origin, dest))
        {
            float pathImportance = longestPath / path.Count; //All these constructions are here to prevent bizarre behaviour from lots of shorter routes intersecting with the main route.
            for (int i = 0; i < path.Count; i++) 
            {
                var p = path[i];
                float positionImportance = (i + 1) / (float)path.Count;
                output[p] = Mathf.Max(output[p], Mathf.Pow(pathImportance * positionImportance, 2));
            }
        }
        return output;
    }

    /// <summary>
    /// Sums offensive damage-effect and damage-method bonuses of every artifact in each partition.
    /// Every partition starts at 0, so empty partitions appear with 0.
    /// </summary>
    public Dictionary<PartitionGameModel, int> GetPartitionHostilities()
    {
        var hostilities = new Dictionary<PartitionGameModel, int>();

        foreach (PartitionGameModel p in this.Partitions)
        {
            if (!hostilities.ContainsKey(p)) 
            {
                hostilities.Add(p, 0);
            }
        }

        foreach (var kvp in this.ArtifactPositions)
        {
            // Every artifact point must be in PointsToPartitions, or the indexer throws.
            PartitionGameModel p = this.PointsToPartitions[kvp.Key];
            if (!hostilities.ContainsKey(p)) 
            {
                continue; //No non-accessible rooms                
            }

            var i = kvp.Value;
            var artifacts = new List<ArtifactGameModel>() { i };
            // An exact EnemyStartMarker also counts its associated agent's inventory and body
            // parts, so a marker scores the enemy it will bring.
            if (i.GetType() == typeof(EnemyStartMarker))
            {
                var en = ((EnemyStartMarker)i).AssociatedAgent;
                artifacts.AddRange(en.inventory);
                artifacts.AddRange(en.bodyParts);
            }
            int h = 0;
            foreach (var a in artifacts)
            {
                h += a.GetOffensiveDamageEffectBonuses().Values.Sum();
                h += a.GetOffensiveDamageMethodBonuses().Values.Sum();
            }
            hostilities[p] += h;
        }

        return hostilities;
    }

    /// <summary>
    /// Finds the core serving the partition, which is the partition itself if it is a core,
    /// otherwise the first core whose circuit set contains it, and then shifts that core's share.
    /// </summary>
    public void AdjustPowerToRoom(PartitionGameModel partition, int adjustment)
    {
        PartitionGameModel core = null;
        if (this.PowerGraph.ContainsKey(partition))
        {
            core = partition;
        }
        else
        {
            foreach (var kvp in this.PowerGraph) 
            {
                if (kvp.Value.Contains(partition)) 
                {
                    core = kvp.Key;
                    break;
                }
            }
        }

        this.AdjustPowerCoreDistribution(core, adjustment);
    }

    /// <summary>
    /// Ignores partitions that are not cores. Otherwise it calls AdjustValuesProportionally on the
    /// distribution with bounds 5 and 95, and logs the core's power before and after together with
    /// its circuit.
    /// </summary>
    public void AdjustPowerCoreDistribution(PartitionGameModel core, int adjustment)
    {
        Dictionary<PartitionGameModel, HashSet<PartitionGameModel>>.KeyCollection cores = this.PowerGraph.Keys;
        if (!cores.Contains(core))
        {
            return;
        }

        var beforeCharge = this.GetPowerInPartition(core);
        this.PowerCoreDistribution.AdjustValuesProportionally<PartitionGameModel>(core, adjustment, 5, 95);
        Debug.Log("Adjusting power to core " + core.FullName + " from " + beforeCharge + " to " + this.GetPowerInPartition(core) + " on circuit: " + StringUtilities.JoinAsString(this.PowerGraph[core].Select(s => s.FullName), ","));
    }

    /// <summary>
    /// Inaccessible partitions report 0 without a core lookup. An accessible partition that is
    /// neither a core nor on any circuit throws. The value is the core's whole share, so every
    /// partition on a circuit reports the same power.
    /// </summary>
    public int GetPowerInPartition(PartitionGameModel partition)
    {
        if (partition.InAccessible) 
        {
            return 0;
        }

        PartitionGameModel core = null;
        if (this.PowerGraph.ContainsKey(partition))
        {
            core = partition;
        }
        else
        {
            foreach (var kvp in this.PowerGraph)
            {
                if (kvp.Value.Contains(partition))
                {
                    core = kvp.Key;
                    break;
                }
            }
        }

        if (core == null)
        {
            throw new Exception("Could not find core for: " + partition.FullName + " (Inaccessible: " + partition.InAccessible + ")");
        }
        return Mathf.CeilToInt(this.PowerCoreDistribution[core]);
    }

    /// <summary>
    /// Scales each location-wide power factor by the room's power as a fraction of 100, rounding
    /// up. With room power 50, a factor of 60 becomes 30 and a factor of 7 becomes ceil(3.5) = 4.
    /// </summary>
    public Dictionary<PlacesTemplateManager.PowerFactors, int> GetPowerDistributionInPartition(PartitionGameModel partition)
    {
        Dictionary<PlacesTemplateManager.PowerFactors, int> baseDistribution = this.PowerFactors;
        float roomPower = this.GetPowerInPartition(partition) / 100f;
        return baseDistribution.ToDictionary(kvp => kvp.Key, kvp => Mathf.CeilToInt(kvp.Value * roomPower));
    }

    /// <summary>
    /// Estimates crew size as 3, 2 or 1 per LARGE, MEDIUM or SMALL partition; other forms add
    /// nothing. The loop stops once the total reaches crewCap, so it can overshoot: at 39 with a
    /// cap of 40, one more LARGE partition gives 42.
    /// </summary>
    public Dictionary<CrewRank, int> GetCrewRankCount(int crewCap = 40)
    {
        int crewCount = 0;
        foreach (PartitionGameModel p in this.Partitions)
        {
            switch (p.partitionForm.partitionFormType) 
            {
                case PlacesTemplateManager.PartitionForms.LARGE:
                    crewCount += 3;
                    break;
                case PlacesTemplateManager.PartitionForms.MEDIUM:
                    crewCount += 2;
                    break;
                case PlacesTemplateManager.PartitionForms.SMALL:
                    crewCount += 1;
                    break;
            }

            if (crewCount >= crewCap) 
            {
                break; 
            }
        }

        IEnumerable<CrewRank> ranks = Singleton<RootTemplateManager>.Instance.places.CrewRanks.Values;
        Dictionary<CrewRank, List<CrewRank>> rankGraph = ranks.ToDictionary(r => r, r => new List<CrewRank> { r.reportsTo } );
        // Self-reporting ranks sort ahead of the rest, then ranks are ordered by ascending
        // minCrewSizeRequired, and the first one whose requirement is strictly below crewCount
        // becomes head. First throws if no rank qualifies.
        CrewRank headRank = ranks.OrderByDescending(r => r.reportsTo == r).ThenBy(r => r.minCrewSizeRequired).Where(r => crewCount > r.minCrewSizeRequired).First();
        // The lowest rank is the first one with no subordinates; bestPath is the shortest
        // reportsTo chain from it up to the head.
        CrewRank lowestRank = ranks.Where(r => r.maxSubordinates == 0).First();
        List<CrewRank> bestPath = NumericUtilities.GetPaths(rankGraph, lowestRank, headRank).OrderBy(h => h.Count).First();

        // The lowest rank gets the whole crew count and the head gets 1. Walking bestPath in list
        // order, each rank's superior gets ceil(count / superior.maxSubordinates), except the
        // head. Example: for a path listed Lowest, Mid, Head with crewCount 20 and
        // Mid.maxSubordinates 6, Mid gets ceil(20 / 6) = 4. Ranks off the path stay 0.
        Dictionary<CrewRank, int> counts = ranks.ToDictionary(r => r, r => 0);
        counts[lowestRank] = crewCount;
        counts[headRank] = 1;
        foreach (CrewRank r in bestPath.Except(new List<CrewRank> { headRank })) 
        {
            if (r.reportsTo != headRank)
            {
                counts[r.reportsTo] = Mathf.CeilToInt(counts[r] / (float)r.reportsTo.maxSubordinates);
            }
        }
        return counts;
    }

    /// <summary>
    /// Sums each branch's weight over all partition templates, including inaccessible partitions;
    /// branches with no weight anywhere are absent from the result rather than set to 0.
    /// </summary>
    public Dictionary<CrewBranch, int> GetCrewBranchDistribution()
    {
        Dictionary<CrewBranch, int> output = new Dictionary<CrewBranch, int>();
        foreach (var kvp in this.Partitions.SelectMany(p => p.partitionTemplate.crewBranchWeight))
        {
            var branch = kvp.Key;
            var weight = kvp.Value;
            if (!output.ContainsKey(branch))
            {
                output.Add(branch, 0);
            }
            output[branch] += weight;
        }
        return output;
    }

    /// <summary>
    /// Builds a multi-section text report by concatenating the status helpers below.
    /// </summary>
    public string OutputLocationStatus()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("===== LOCATION STATUS =====");
        sb.AppendLine(this.GetPowerGraphStatus(this.ConnectionGraph));
        sb.AppendLine(this.GetPathStatusOutput(null, null));
        sb.AppendLine(this.GetNetworkGraphStatus(this.ConnectionGraph));
        sb.AppendLine(this.ValidateConnections());

        return sb.ToString();
    }

    private string GetPowerGraphStatus(Dictionary<PartitionGameModel, List<PartitionGameModel>> graph)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("== Power Graph ==");
        // Partition totals here are read from LocationGameEntity.CurrentLocation's model rather
        // than from this instance, while the circuit lines come from the graph argument.
        sb.AppendLine("All partitions: " + LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Partitions.Count);
        sb.AppendLine("Connected partitions: " + graph.SelectMany(paths => paths.Value).Count());
        sb.AppendLine("Unconnected partitions: " + StringUtilities.JoinAsString(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Partitions.Where(p => !graph.SelectMany(paths => paths.Value).Contains(p)).Select(p => p.FullName + " (" + StringUtilities.JoinAsString(p.connections.Select(cn => cn.FullName), ",") + ")"), ","));
        foreach (var kvp in graph)
        {
            sb.AppendLine("Core >> " + kvp.Key.FullName + " > " + StringUtilities.JoinAsString(kvp.Value.Select(c => c.FullName), ","));
        }
        return sb.ToString();
    }

    private string GetPathStatusOutput(PartitionGameModel startRoom, PartitionGameModel endRoom)
    {
        StringBuilder sb = new StringBuilder();
        if (startRoom == null || endRoom == null)
        {
            sb.AppendLine("== Path Report: none found, start and/or end room can't be null ==");
            return sb.ToString();
        }
        sb.AppendLine("== Path Report: " + startRoom.FullName + " to " + endRoom.FullName + " ==");
        var paths = this.GetPathsBetweenPartitions(startRoom, endRoom).OrderBy(path => path.Count);
        sb.AppendLine("Total paths: " + paths.Count());

        foreach (var p in paths)
        {
            sb.AppendLine("Path >> " + StringUtilities.JoinAsString(p.Where(room => !room.partitionForm.IsJoiningPartition).Select(room => room.FullName), " >"));
        }
        return sb.ToString();
    }

    private string GetNetworkGraphStatus(Dictionary<PartitionGameModel, List<PartitionGameModel>> graph)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("== Network Graph ==");
        sb.AppendLine("Networked partitions: " + graph.Where(kvp => kvp.Value.Count > 0).Select(kvp => kvp.Key).Count());
        sb.AppendLine("Skipped partitions: " + this.Partitions.Where(p => !graph.ContainsKey(p)).Count() + StringUtilities.JoinAsString(this.Partitions.Where(p => !graph.ContainsKey(p)).Select(p => p.FullName), ","));
        var brokenPartitions = graph.Where(kvp => kvp.Value.Count == 0 && !kvp.Key.InAccessible);
        sb.AppendLine("Missing connections: " + StringUtilities.JoinAsString(brokenPartitions.Select(p => p.Key.FullName + " (" + p.Key.connections.Count + ")"), ";"));
        if (brokenPartitions.Count() > 0)
        {
            sb.AppendLine("Validating all connections: ");
            sb.AppendLine(this.ValidateConnections());
        }
        return sb.ToString();
    }

    /// <summary>
    /// Builds an adjacency list from each partition's own connections and runs a path search for
    /// every ordered pair, so each unreachable pair is reported once per direction. The number of
    /// searches grows with the square of the partition count.
    /// </summary>
    private string ValidateConnections()
    {
        Dictionary<PartitionGameModel, List<PartitionGameModel>> linkDict = this.Partitions.Select(p => new { partition = p, connections = p.connections }).ToDictionary(kvp => kvp.partition, kvp => kvp.connections.ToList()); //Easier to compare
        StringBuilder sb = new StringBuilder();
        foreach (PartitionGameModel a in this.Partitions)
        {
            foreach (PartitionGameModel b in this.Partitions)
            {
                if (a != b)
                {
                    var paths = NumericUtilities.GetPaths(linkDict, a, b);
                    if (paths.Count == 0)
                    {
                        sb.AppendLine("Could not find path between " + a.FullName + " and " + b.FullName);
                    }
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Gathers agents attached to start-marker artifacts and agents already placed in the location;
    /// the union drops an agent that appears in both.
    /// </summary>
    public HashSet<AgentGameModel> GetAllEnemiesOrStartMarkers()
    {
        HashSet<AgentGameModel> markers = this.ArtifactPositions.Values.Where(a => a.HasComponentProperty(typeof(StartMarkerProperty))).Select(a => a.GetAgentOnStartMarker()).ToHashSet<AgentGameModel>();
        return markers.Union(this.Agents.Keys).ToHashSet();
    }

    /// <summary>
    /// Returns artifacts carrying either a SpawnProperty or a ControllerProperty.
    /// </summary>
    public HashSet<ArtifactGameModel> GetAllPortalsOrMissionArtifacts()
    {
        HashSet<ArtifactGameModel> artifacts = this.ArtifactPositions.Values.Where(a => a.HasComponentProperty(typeof(SpawnProperty)) || a.HasComponentProperty(typeof(ControllerProperty))).ToHashSet();
        return artifacts;
    }

    public void FlagRoomForHatch(IEnumerable<PartitionGameModel> rooms)
    {
        rooms.ForEach(r => this.FlagRoomForHatch(r));
    }

    /// <summary>
    /// The first room ever flagged becomes the hard origin and later flags never replace it. All
    /// flagged rooms are kept as hatch rooms, and duplicates collapse in the set.
    /// </summary>
    public void FlagRoomForHatch(PartitionGameModel room)
    {
        if (this._hardOrigin == null) 
        {
            this._hardOrigin = room;
        }
        this._hatchRooms.Add(room);
    }

    /// <summary>
    /// Reruns door-point vacating, power grid construction and power control placement, network
    /// graph construction and primary signal assignment, without rebuilding partitions or crew.
    /// When the domain's TYPE_A enemy base variant is DISEASED, every power controller is marked
    /// non-functional afterwards.
    /// </summary>
    public void RegenerateFromDB(DomainGameModel currentDomainModel)
    {
        //All the normal location generation functions except actual partition generation, and anything affected by the seed.
        LocationBuilder.FurnitureGenerator.VacateCorrespondingDoorPoints(this);

        this._powerGraph = LocationBuilder.GraphGenerator.BuildPowerGrid(this);
        LocationBuilder.FurnitureGenerator.PlacePowerControl(this);

        this._networkGraph = LocationBuilder.GraphGenerator.BuildNetworkGraph(this);

        foreach (PartitionGameModel p in this.Partitions)
        {
            p.PrimarySignal = EnumExtensions.RandomEnum<PlacesTemplateManager.SignalFactors>();
        }

        if (currentDomainModel.EnemyTypes[AgentTemplate.Morphologies.TYPE_A].baseVariantType == AgentTemplate.AgentVariants.DISEASED)
        {
            foreach (ArtifactGameModel a in this.GetPowerControllersAtPoints().Values)
            {
                a.SetSystemFunctional(false);
            }
        }
    }

    /// <summary>
    /// Static buffer shared by every instance, filled by GetPowerControllersAtPoints(dict) from
    /// GetDamagedPowerPartitions; each fill clears and overwrites whatever an earlier call left in
    /// it.
    /// </summary>
    private static readonly Dictionary<Point, ArtifactGameModel> powerControllerCores = new Dictionary<Point, ArtifactGameModel>(32);
    /// <summary>
    /// Fills the given dictionary with furniture artifacts whose cached hackable states include
    /// BOOST_POWER, keyed by point; the dictionary is cleared first. This overload reads
    /// GetCachingHackableStates, while the parameterless one reads GetHackableStates.
    /// </summary>
    public void GetPowerControllersAtPoints(Dictionary<Point, ArtifactGameModel> dict)
    {
        dict.Clear();
        foreach (KeyValuePair<Point, ArtifactGameModel> pointsArtifacts in this.ArtifactPositions)
        {
            if (pointsArtifacts.Value.HasComponentProperty(typeof(FurnitureProperty)) && pointsArtifacts.Value.GetCachingHackableStates().Contains(HackableStates.BOOST_POWER))
            {
                dict.Add(pointsArtifacts.Key, pointsArtifacts.Value);
            }
        }
    }

    /// <summary>
    /// Damage multiplier between 1 and 1.5 that grows as the room's atmosphere power drops: 100
    /// gives 1, 40 gives 1 + 0.5 * 0.6 = 1.3, and 0 gives 1.5. Throws if PowerFactors has no
    /// ATMOSPHERE entry.
    /// </summary>
    public float GetLifeSupportDamageModifier(PartitionGameModel p)
    {
        float modifier = 1 + (0.5f * (1 - (this.GetPowerDistributionInPartition(p)[PlacesTemplateManager.PowerFactors.ATMOSPHERE] / 100f)));
        return modifier;
    }

    //Returns a new dictionary each call, so avoid calling it every frame.
    public Dictionary<Point, ArtifactGameModel> GetPowerControllersAtPoints()
    {
        // Keeps the point-artifact pairs whose artifact is power-boosting furniture, so the result
        // maps each controller's point to the controller.
        return this.ArtifactPositions.Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
            .Where(a => a.artifact.HasComponentProperty(typeof(FurnitureProperty)) && a.artifact.GetHackableStates().Contains(HackableStates.BOOST_POWER)).Select(a => a.pointArtifact) //Use where to get artifacts can boost power, but return the point
            .ToDictionary(p => p.Key, p => p.Value); //Convert to dictionary, point to artifact
    }

    /// <summary>
    /// For each non-functional power controller, adds the circuit of the core partition it stands
    /// in. The controller's partition must be a PowerGraph key, or the indexer throws. The caller
    /// receives the pooled set.
    /// </summary>
    public PooledHashSet<PartitionGameModel> GetDamagedPowerPartitions()
    {
        var poweredPartitions = new PooledHashSet<PartitionGameModel>();
        this.GetPowerControllersAtPoints(powerControllerCores);
        foreach (var powerController in powerControllerCores)
        {
            if (!powerController.Value.IsSystemFunctional())
            {
                PartitionGameModel p = this.PointsToPartitions[powerController.Key];
                poweredPartitions.UnionWith(this.PowerGraph[p]);
            }
        }
        return poweredPartitions;
    }

    public HashSet<PartitionGameModel> GetPartitionsByPowerRepairState(bool systemFunctional = true)
    {
        // Selects the partitions of controllers whose functional state matches systemFunctional
        // and returns the union of their circuits; each such partition must be a core key in
        // PowerGraph.
        IEnumerable<PartitionGameModel> corePartitions = this.GetPowerControllersAtPoints().Where(pc => pc.Value.IsSystemFunctional() == systemFunctional).Select(pc => this.PointsToPartitions[pc.Key]);
        var partitions = corePartitions.SelectMany<PartitionGameModel, PartitionGameModel, PartitionGameModel>(pCore => this.PowerGraph[pCore], (pCore, p) => p).ToHashSet();
        return partitions;
    }

    /// <summary>
    /// Gives partitions a random chance of having their doors opened. Partitions next to the
    /// mission origin or destination, and those two rooms themselves, are excluded, and the loop
    /// picks one partition per remaining entry.
    /// </summary>
    public void OpenDoors(float chance = 0.1f)
    {
        // Criticality is measured between MissionOrigin and MissionDestination, so it needs a path
        // between them.
        var scoredMap = this.GetPartitionCriticality(this.MissionOrigin, this.MissionDestination)
                .Where(p => !p.Key.connections.Contains(this.MissionOrigin) && !p.Key.connections.Contains(this.MissionDestination))
                .ToDictionary(p => p.Key, p => p.Value);
        scoredMap.Remove(this.MissionOrigin);
        scoredMap.Remove(this.MissionDestination);
        // Max throws if the exclusions leave no partition.
        float maxCrit = scoredMap.Values.Max();

        for (int i = 0; i < scoredMap.Count; i++)
        {
            // Weight is maxCrit minus the partition's criticality, floored at 0.0001, so
            // partitions off the main route are chosen far more often. For example, with maxCrit
            // 1, a partition scoring 0.2 weighs 0.8, while the most critical one weighs 0.0001.
            var selectedPart = scoredMap.RandomElementByWeight(kvp => Mathf.Max(0.0001f, maxCrit - kvp.Value)).Key;

            var selectedDoors = MissionBuilder.GetDoorsInAndAroundPartition(this, selectedPart);
            foreach (ArtifactGameModel d in selectedDoors)
            {
                // Each door of the chosen partition opens independently with probability chance,
                // 10% by default.
                if (UnityEngine.Random.Range(0f, 1f) < chance)
                {
                    d.SetHackState(HackableStates.OPEN, true);
                }
            }
        }
    }
}
