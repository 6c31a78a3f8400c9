/*
 * Runs a rate-limited intuition check for a player agent. TrySense lets an attempt through once at
 * least intuitionDelay has passed since the last one, picks a sense and hands it to DoSense.
 * DoSense finds the agent's room, gathers the rooms within two connections via GetConnectingRooms,
 * and applies the sense's effect, for example revealing a room, sentinels or enemies. All state is
 * static and tied to the current location. The LocEntity getter calls Initialise whenever the
 * location changes, which resets the timer and the per-sense history.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class SenseManager
{
    

    /// <summary>
    /// Initialise gives every Senses value a count of 0. ChooseNextSense only checks whether the
    /// map is empty.
    /// </summary>
    static Dictionary<Senses,int> _senseHistory = new Dictionary<Senses, int>();

    /// <summary>
    /// Minimum gap between attempts, compared against TimeManager.TimeInMilliseconds.
    /// </summary>
    static float intuitionDelay = 20000;
    static float lastIntuitionInMilliseconds;

    static LocationGameEntity _locEntity;
    static LocationGameEntity LocEntity
    {
        get
        {
            // On a location change, Initialise runs here. This restarts the delay clock and clears
            // the history as well as rebinding the entity.
            if (_locEntity == null || LocationGameEntity.CurrentLocation != _locEntity)
                Initialise();
             return _locEntity;
        }
    }

    static LocationGameModel locModel
    {
        get
        {
            return LocEntity.GetGameModel<LocationGameModel>();
        }
    }

    public static void Initialise()
    {
        _locEntity = LocationGameEntity.CurrentLocation;

        lastIntuitionInMilliseconds = TimeManager.TimeInMilliseconds;
        _senseHistory.Clear();

        // Enum.GetValues lists the members in declaration order, so each of the five senses gets
        // one entry.
        foreach (var sense in (Senses[])Enum.GetValues(typeof(Senses)))
        {
            _senseHistory.Add(sense, 0);
        }
    }


    static Senses ChooseNextSense()
    {
        if (!_senseHistory.Any() || _locEntity == null)
        {
            Initialise();
        }

        // After the state is ready, every call picks ENEMY_NEAR.
        return Senses.ENEMY_NEAR;
    }

    /// <summary>
    /// False if nothing found
    /// </summary>

    public static bool TrySense(DeadnautAgentGameEntity dn)
    {
        // lastIntuitionInMilliseconds is set in Initialise and on each attempt that passes the
        // delay check.
        if ((TimeManager.TimeInMilliseconds - lastIntuitionInMilliseconds) < intuitionDelay)
        {
            return false;
        }

        // The clock is reset before sensing, so a failed sense still uses up the interval.
        lastIntuitionInMilliseconds = TimeManager.TimeInMilliseconds;

        var sense = ChooseNextSense();

        return DoSense(dn, sense);
    }

    public static bool DoSense(DeadnautAgentGameEntity dn, Senses sense)
    {
        if (dn == null)
            return false;


        var dnModel = dn.GetGameModel<DeadnautAgentGameModel>();

        // First throws if the agent appears in no room's list in DNRoomLookup.
        var rm = locModel.DNRoomLookup.First(kvp => kvp.Value.Contains(dnModel)).Key;
        var rooms = GetConnectingRooms(rm);

        // The INTUITION skill bonus is read as a percentage. A bonus of 40 gives 0.4, 0 is raised
        // to 0.01 and 120 is capped at 0.95. This chance is only used by ENEMY_NEAR.
        var intuition = dn.GetGameModel<AgentGameModel>().SkillBonuses.First(b => b.Key.label == Skills.INTUITION).Value / 100f;
        intuition = UnityEngine.Mathf.Clamp(intuition, 0.01f, 0.95f);

        switch (sense)
        {
            case Senses.ROOM_DISCOVER:

                // Accessible, non-corridor partitions are shuffled and the first unexplored one is
                // chosen. Which room is revealed is therefore random, and at most one is revealed
                // per call.
                var unexplored = LocEntity.Partitions.Values.Where(p => p.IsAccessible && !p.IsCorridor).Shuffle().FirstOrDefault(p => p.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored);

                if (unexplored != null)
                {
                    unexplored.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
                    dn.Say(ChatType.INTUITION_ROOM_DISCOVER, null, null);
                    return true;
                }
                else
                {
                    return false;
                }

            case Senses.WATCHER_NEAR:
                dn.Say(ChatType.INTUITION_WATCHERS_DISCOVERED, null, null);
                // The agent speaks, but the sense always counts as finding nothing.
                return false;

            case Senses.CLUES_NEAR:

                var tempRms = new HashSet<PartitionGameModel>(rooms);
                var isFound = false;

                // The scan goes on after a match; any artifact with at least one clue in a nearby
                // room is enough.
                foreach (var rm2 in tempRms)
                {
                    foreach (var art in locModel.GetArtifactsInPartition(rm2))
                    {
                        if (art.GetClues().Any())
                        {
                            isFound = true;
                        }
                    }
                }
                
                if (isFound)
                {
                    dn.Say(ChatType.INTUITION_CLUES_DISCOVERED, null, null);
                }

                return isFound;

            case Senses.SENTINEL_DISCOVER:
                // The query is deferred, so both loops below evaluate the filter again when they
                // run.
                var undiscoveredSentinels = EntityManager.GetEntitiesOfType<SentinelGameEntity>().Where(s => !s.SeenOnceByPlayer);
                
                var result = false;
                if (undiscoveredSentinels.Any())
                {

                    foreach (var u in undiscoveredSentinels)
                    {
                        foreach (var t in rooms)
                        {
                            if (locModel.GetArtifactsInPartition(t).Contains(u.GetGameModel<ArtifactGameModel>()))
                            {
                                // Sentinels in rooms within two connections call SeeGameEntity
                                // with 60. The second loop then calls it with -1 on one or two of
                                // them, by coin toss, wherever they are.
                                u.SeeGameEntity(dn, 60, GameEntity.SeenStates.Full);
                                result = true;
                            }
                        }
                    }

                    foreach (var u in undiscoveredSentinels.Take(Coin.Toss() ? 1 : 2))
                    {
                        u.SeeGameEntity(dn, -1, GameEntity.SeenStates.Full);
                        result = true;
                    }
                }

                if (result)
                {
                    dn.Say(ChatType.INTUITION_SENTINELS_DISCOVERED, null, null);
                }
                return result; 

            case Senses.ENEMY_NEAR:
                // Only enemies whose SeenState is None are candidates.
                var undiscoveredEnemyAgents = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(s => s.SeenState == GameEntity.SeenStates.None);

                bool result2 = false;
                if (undiscoveredEnemyAgents.Any())
                {

                    foreach (var u in undiscoveredEnemyAgents)
                    {
                        foreach (var t in rooms)
                        {
                            // Each enemy in a nearby room is rolled against the clamped intuition.
                            // At 0.4 each roll has a 40% chance.
                            if (u.OccupiedPartition != null && u.OccupiedPartition.GetGameModel<PartitionGameModel>() == t && UnityEngine.Random.Range(0f, 1f) < intuition)
                            {
                                var success = dn.SeeGameEntity(u, 30, GameEntity.SeenStates.Full);

                                // The first successful sighting sets result2 to true, and it is
                                // never set back to false.
                                if (!result2)
                                {
                                    result2 = success;
                                }
                            }
                        }
                    }
                }

                if (result2)
                {
                    dn.Say(ChatType.INTUITION_ENEMIES_DISCOVERED, null, null);
                }
                return result2; 
        }

        // Reached only by a Senses value with no case above.
        return false;
    }


    public static HashSet<PartitionGameModel> GetConnectingRooms(PartitionGameModel room)
    {
        // The result holds the room's direct connections plus their connections, with the starting
        // room left out of the second step. With A–B, B–C and C–D, the result for A is {B, C}. The
        // HashSet removes rooms reached twice.
        var result = new HashSet<PartitionGameModel>();

        foreach (var c in room.connections)
        {
            result.Add(c);

            foreach (var k in c.connections)
            {
                if (room != k)
                {
                    result.Add(k);
                }
            }
        }

        return result;
    }

    public enum Senses
    {
        WATCHER_NEAR,
        SENTINEL_DISCOVER,
        ENEMY_NEAR,
        CLUES_NEAR,
        ROOM_DISCOVER
    }
}
