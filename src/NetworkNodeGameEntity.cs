/*
 * Turns network nodes into hackable targets and also runs a static hack engine shared by every
 * hackable entity. Once a node is hacked it raises a firewall, which drains over game time or
 * through WeakenFirewall. AddHack registers one NetworkHack per target entity in activeHacks. A
 * single UpdateActiveHacks coroutine, started by the first node's OnStart, advances those entries
 * about every 10 ms, cancels a hack when a watcher reaches its line, and on completion calls the
 * target's OnSuccessfulHack and drops the entry. The static Get* queries read the same dictionary,
 * and ClearAllNetworkNodeData resets all static state so that the next OnStart starts a fresh
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NetworkNodeGameEntity : NodeGameEntity, IGameEntityHackable {
    /// <summary>
    /// Scales HackSpeed into progress per 10 ms tick. For example, speed 35 with one active hack,
    /// TimeRate 1 and one elapsed tick adds 0.035 to HackProgress.
    /// </summary>
    private const float hackSpeedModifier = 0.001f;

    /// <summary>
    /// firewallDuration counts down in seconds of game time, and startingFirewallDuration keeps the
    /// full value so that FirewallDuration can report a fraction.
    /// </summary>
    private bool isFirewalled = false;
    private float startingFirewallDuration = 0;
    private float firewallDuration = 0;

    /// <summary>
    /// locationForNodes and networkNodesToNodes form a per-location cache for
    /// GetNetworkNodeForNode. hackUpdaterInitialised ensures that only one UpdateActiveHacks
    /// coroutine is started until ClearAllNetworkNodeData resets it.
    /// </summary>
    private static LocationGameEntity locationForNodes;
    private static Dictionary<NodeGameEntity.Node<Point>, NetworkNodeGameEntity> networkNodesToNodes;
    private static bool hackUpdaterInitialised;

    /// <summary>
    /// Holds the state of one hack on one target: progress toward HackDistance, the challenge
    /// countdown that must reach zero after that, the hacker, and the world position of the hack
    /// line used to detect watcher interception.
    /// </summary>
    public class NetworkHack {
        public enum HackTypes {
            None = 0,
            PlaceFirewall,
            HackEntity
        }
        public HackTypes HackType;
        public float HackProgress;

        public float HackPercentage {
            get {
                return HackProgress / HackDistance;
            }
        }

        private int timeRecordIndex;
        /// <summary>
        /// Ring buffer of the last four remaining-time estimates. HackTimeRemaining returns their
        /// mean, and slots not yet written count as zero.
        /// </summary>
        private float[] timeRemainingRecords = new float[4];
        private bool calculatingTime = true;
        public bool IsCalculatingTimeRemaining {
            get {
                return calculatingTime;
            }
        }

        public float HackTimeRemaining {
            get {
                float ret = 0;
                for (int i = 0; i < timeRemainingRecords.Length; ++i) {
                    ret += timeRemainingRecords[i];
                }
                return ret / timeRemainingRecords.Length;
            }
            // Writes the current slot and wraps to the first slot after the fourth.
            // calculatingTime clears on any write that does not land on the last slot, so the -1
            // that AddHack writes at construction already clears it.
            set {
                timeRemainingRecords[timeRecordIndex] = value;

                if (timeRecordIndex == timeRemainingRecords.Length - 1) {
                    timeRecordIndex = 0;
                }
                else {
                    ++timeRecordIndex;
                    calculatingTime = false;
                }
            }
        }

        public float HackDistance, HackStartTime;

        /// <summary>
        /// -1 marks the speed as not yet computed. It is computed on first read and then cached, so
        /// later changes to the hacker's bonus or tool do not affect a running hack. For example,
        /// bonus 50 and tool travel speed 5 give (0.5 + 0.5) * 35 = 35, and no hacker gives 1.
        /// </summary>
        private float hackSpeed = -1;
        public float HackSpeed {
            get {
                if (hackSpeed < 0) {

                    if (HackerAgent.IsNullOrDestroyed()) {
                        hackSpeed = 1;
                    }
                    else {
                        float bonus = HackerAgent.GetActionBonus(ActionManager.ACTIONS.HACK) / 100;
                        ArtifactGameModel tool = HackerAgent.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK);
                        float speed = bonus;
                        float toolBonus = 0;
                        if (tool != null) {
                            toolBonus = tool.GetHackingTravelSpeed() / 10f;
                            speed += toolBonus;
                        }

                        hackSpeed = speed * 35;
                    }
                }

                return hackSpeed;
            }
        } // Multiplier, defined as: (base + tool) * 35.

        public DeadnautAgentGameEntity HackerAgent;

        private float hackChallengeTimeRemaining;
        public float HackChallengeTimeRemaining {
            get {
                return hackChallengeTimeRemaining;
            }
            set {
                hackChallengeTimeRemaining = value;
            }
        }

        public IGameEntityHackable HackEntity;

        public NodeGameEntity.Node<Point> EndNode;

        public Vector3 HackLinePosition {
            get;
            set;
        }
    }

    private static Dictionary<GameEntity, NetworkHack> activeHacks = new Dictionary<GameEntity, NetworkHack>(16);

    void IGameEntityHackable.OnSuccessfulHack(float hackSkill) {
        isFirewalled = true;
        // The firewall lasts (0.25 + skill / 0.8) minutes, stored in seconds. For example, skill
        // 0.4 gives (0.25 + 0.5) * 60 = 45 s.
        firewallDuration = (0.25f + hackSkill / 0.8f) * 60f;
        startingFirewallDuration = firewallDuration;
    }

    /// <summary>
    /// Only drops the firewall flag; firewallDuration keeps its value.
    /// </summary>
    void IGameEntityHackable.OnUndoneHack() {
        isFirewalled = false;
    }

    PartitionGameEntity IGameEntityHackable.OccupiedPartition => LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(LinkedNode.Key);

    bool IGameEntityHackable.UseHackPositionOverride => false;

    Vector3 IGameEntityHackable.HackPositionOverride => Vector3.zero;

    bool IGameEntityHackable.IsHacked => isFirewalled;

    void IGameEntityHackable.ResetHack() { }

    /// <summary>
    /// A non-positive score makes CalculateHackChallengeStartingTime return -1, so a node hack
    /// completes as soon as its progress reaches HackDistance.
    /// </summary>
    float IGameEntityHackable.HackChallengeScore => -1f;

    bool IGameEntityHackable.CanBeHacked => true;

    float IGameEntityHackable.HackResistance { get; set; }

    public bool IsFirewalled {
        get {
            return isFirewalled;
        }
    }
    /// <summary>
    /// Fraction of the firewall left: 1 right after a successful hack, falling to 0.
    /// </summary>
    public float FirewallDuration {
        get {
            return firewallDuration / startingFirewallDuration;
        }
    }

    //->:	Called whenever damage is taken by this object.
    //		Decreases the firewall duration by (amount).
    //		Returns a bool denoting whether or not the firewall was completely shut off.
    public bool WeakenFirewall(float amount) {
        // Tests the remaining duration rather than isFirewalled. A firewall already at zero
        // returns true with no visual effect, and the effect receives the amount truncated to an
        // int.
        if (firewallDuration > 0) {
            firewallDuration = Mathf.Max(0, firewallDuration - amount);
            GetUserInterfaceObject<NetworkNodeUserInterfaceObject>().DoWeakenVisualEffect((int)amount);
            if (firewallDuration == 0) {
                isFirewalled = false;
                return true;
            }
            return false;
        }
        return true;
    }

    public static void ClearAllNetworkNodeData() {
        locationForNodes = null;
        networkNodesToNodes = null;
        hackUpdaterInitialised = false;
        activeHacks.Clear();
    }

    /// <summary>
    /// Maps a graph node to its NetworkNodeGameEntity through a cache built once per location from
    /// the entities existing at the first lookup. Entities created later are missing until the
    /// location changes or the data is cleared. ToDictionary throws if two entities share a
    /// LinkedNode, and the indexer throws KeyNotFoundException for an unmapped node.
    /// </summary>
    public static NetworkNodeGameEntity GetNetworkNodeForNode(NodeGameEntity.Node<Point> node) {
        // Below is a safeguard in case the location has been changed, in which case we need to refresh the cache.
        if (locationForNodes == null || locationForNodes != LocationGameEntity.CurrentLocation) {
            networkNodesToNodes = null; // reset, then build up again as needed in a lazy fashion
            locationForNodes = LocationGameEntity.CurrentLocation;
        }

        // Build the lazy dictionary mapping nodes to network nodes
        if (networkNodesToNodes == null) {
            networkNodesToNodes = EntityManager.GetEntitiesOfType<NetworkNodeGameEntity>().ToDictionary(x => x.LinkedNode, x => x);
        }

        return networkNodesToNodes[node];
    }

    protected override void OnStart() {
        if (!hackUpdaterInitialised) {
            hackUpdaterInitialised = true;
            // The coroutine runs on the current location rather than on this node, so it is not
            // bound to any single node's lifetime.
            LocationGameEntity.CurrentLocation.StartCoroutine(UpdateActiveHacks());
        }
    }

    protected override void OnGameTick() {
        if (isFirewalled) {
            // The firewall drains one second per second of game time.
            firewallDuration = Mathf.Max(0, firewallDuration - 1f * TimeManager.DeltaTime);
            if (firewallDuration <= 0) {
                isFirewalled = false;
            }
        }
    }

    public static void UpdateWorldPositionForHackOnGameEntity(GameEntity entity, Vector3 position) {
        if (activeHacks.TryGetValue(entity, out NetworkHack h))
            h.HackLinePosition = position;
    }

    /// <summary>
    /// This query and the ones below return -1 (or null for the end node) when the entity has no
    /// active hack.
    /// </summary>
    public static float GetHackProgressForGameEntity(GameEntity entity, bool asPercentage = false) {
        if (activeHacks.TryGetValue(entity, out NetworkHack h)) {
            if (asPercentage) {
                return h.HackPercentage;
            }
            return h.HackProgress;
        }
        return -1;
    }

    public static Node<Point> GetEndHackNodeForGameEntity(GameEntity entity) {
        activeHacks.TryGetValue(entity, out NetworkHack h);
        if (h != null) {
            return h.EndNode;
        }

        return null;
    }

    public static float GetHackTimeRemaining(GameEntity entity) {
        if (activeHacks.TryGetValue(entity, out NetworkHack h)) {
            // Also returns -1 while the estimate is still flagged as calculating.
            if (!h.IsCalculatingTimeRemaining) {
                return h.HackTimeRemaining;
            }
        }

        return -1;
    }

    public static float GetHackChallengeTimeRemaining(GameEntity entity) {
        if (activeHacks.TryGetValue(entity, out NetworkHack h)) {
            return h.HackChallengeTimeRemaining;
        }

        return -1;
    }

    /// <summary>
    /// One loop serves all hacks. Progress uses real time from Time.time, while the challenge
    /// countdown uses game time from TimeManager.Time. Finished or intercepted entries are
    /// collected in hacksToRemove and removed after the foreach, because removing from activeHacks
    /// while enumerating its keys would throw.
    /// </summary>
    IEnumerator UpdateActiveHacks() {
        float hackTick = 0.01f; // This is the time between each iteration in the update loop. 0.01f = 10ms.
        WaitForSeconds hackWFS = new WaitForSeconds(hackTick);
        List<GameEntity> hacksToRemove = new List<GameEntity>(32);
        float previousTickTime = 0f;
        float previousRealTime = Time.time;
        Vector3 hackPosition;

        while (true) {

            float currentTickTime = TimeManager.Time;
            // Converts the real time since the last pass into 10 ms ticks, so a pass delayed to 30
            // ms counts as 3 ticks and progress keeps pace with wall-clock time.
            float elapsedTicks = (Time.time - previousRealTime) / hackTick;
            previousRealTime = Time.time;
            IEnumerable<GameEntity> watchers = EntityManager.GetEntitiesOfType(typeof(WatcherGameEntity));
            IEnumerable<GameEntity> nodes = EntityManager.GetEntitiesOfType(typeof(NetworkNodeGameEntity));

            foreach (GameEntity entity in activeHacks.Keys) {

                NetworkHack hack = activeHacks[entity];

                // Check to see if a watcher has collided into the hack line. If they do, inform the hacking entity
                // that they've failed, play sound, and remove from list.
                bool hackIntercepted = false;
                // AddHack sets HackStartTime to -1. The first pass only stamps the start time and
                // skips the watcher check, but it still advances progress.
                if (hack.HackStartTime < 0) {
                    hack.HackStartTime = Time.time;
                }
                else {
                    foreach (GameEntity watcher in watchers) {
                        hackPosition = hack.HackLinePosition;
                        Vector3 hackWatcherPosition = watcher.transform.position;
                        // Copying the watcher's height makes the check horizontal only: a watcher
                        // within 0.1 units in the XZ plane of the line's current position
                        // intercepts it.
                        hackPosition.y = hackWatcherPosition.y;
                        if (Vector3.Distance(hackPosition, hackWatcherPosition) <= 0.1f) {
                            // A firewalled node within 0.15 of that point shields the hack, and
                            // the watcher then has no effect.
                            IEnumerable<GameEntity> closeFirewallNodes = nodes.Where(x => Vector3.Distance(hackPosition, x.transform.position) <= 0.15f && (x as NetworkNodeGameEntity).IsFirewalled);

                            if (!closeFirewallNodes.Any()) {
                                (watcher as WatcherGameEntity).AggravateWatcher(0.15f);
                                UserInterfaceManager.PlayHackInterceptSound();
                                hacksToRemove.Add(entity);
                                hackIntercepted = true;
                                // Stops checking further watchers once this hack is intercepted.
                                break;
                            }
                        }
                    }
                }

                if (!hackIntercepted) {

                    if (hack.HackProgress >= hack.HackDistance) {

                        // After progress reaches HackDistance, each later pass counts the
                        // challenge down in game time. A value of -1 from
                        // CalculateHackChallengeStartingTime means there is no wait.
                        if (hack.HackChallengeTimeRemaining <= 0) {

                            float hackSkill = 1f;
                            if (hack.HackerAgent) {
                                if (!hack.HackerAgent.IsDead) {
                                    hack.HackerAgent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.HACK_COMPLETE_ON_OBJECT, hack.HackEntity as GameEntity);
                                }
                            }

                            // hackSkill = action bonus / 100, plus the tool's firewall bonus / 10
                            // only when the target is a network node. Resistance = min(0.95, bonus
                            // * 0.2 + scramble bonus / 10 * 0.8). For example, bonus 50 and
                            // scramble 5 give 0.1 + 0.4 = 0.5.
                            ArtifactGameModel hackTool = hack.HackerAgent.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK);
                            float hackBonus = hack.HackerAgent.GetActionBonus(ActionManager.ACTIONS.HACK) / 100;
                            float toolBonus = 0;
                            hackSkill = hackBonus;
                            if (hackTool != null) {
                                toolBonus = hackTool.GetScrambleBonus() / 10;
                                if (hack.HackEntity is NetworkNodeGameEntity) {
                                    hackSkill += hackTool.GetFirewallBonus() / 10;
                                }
                            }

                            hack.HackEntity.HackResistance = Mathf.Min(0.95f, hackBonus * 0.2f + toolBonus * 0.8f);

                            DoorGameEntity doorHack = hack.HackEntity as DoorGameEntity;
                            if (doorHack != null) {
                                // IsLocked is read before OnSuccessfulHack runs, so it reflects
                                // the door's state before this hack takes effect.
                                if (doorHack.IsLocked) {
                                    if (!hack.HackerAgent.IsNullOrDestroyed()) {
                                        DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(hack.HackerAgent.GetGameModel<AgentGameModel>(), StatTracker.Stats.DOORS_HACKED, 1);
                                    }
                                }
                            }

                            hack.HackEntity.OnSuccessfulHack(hackSkill);
                            hacksToRemove.Add(entity);

                            // Leaves the foreach after one completion, so the remaining hacks skip
                            // the rest of this pass and resume on the next.
                            break;
                        }
                        else {
                            hack.HackChallengeTimeRemaining = Mathf.Max(0, hack.HackChallengeTimeRemaining - (currentTickTime - previousTickTime));
                        }
                    }
                    else {
                        // The increment is divided by the number of concurrent hacks going on.
                        float hackIncrement = hack.HackSpeed * hackSpeedModifier * TimeManager.TimeRate * elapsedTicks / activeHacks.Count;
                        // With N concurrent hacks, each receives 1/N of the increment, and the
                        // remaining-time estimate below is multiplied by N to match.
                        float timeTaken = Time.time - hack.HackStartTime;
                        hack.HackProgress = Mathf.Min(hack.HackDistance, hack.HackProgress + hackIncrement);
                        // Extrapolates the rate achieved so far. For example, taking 2 s to reach
                        // 0.5 of a distance of 1, with one hack, leaves 2 / 0.5 * 0.5 = 2 s.
                        hack.HackTimeRemaining = (timeTaken / hack.HackProgress) * (hack.HackDistance - hack.HackProgress) * activeHacks.Count;
                    }
                }
            }

            if (hacksToRemove.Count > 0) {
                for (int i = 0; i < hacksToRemove.Count; ++i) {
                    activeHacks.Remove(hacksToRemove[i]);
                }

                hacksToRemove.Clear();
            }

            // Stored so that the next pass's challenge countdown subtracts only the game time
            // elapsed since this pass.
            previousTickTime = currentTickTime;
            yield return hackWFS;
        }
    }

    public static bool IsGameEntityBeingHacked(GameEntity entity) {
        if (activeHacks.ContainsKey(entity)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ignores a null entity, an entity already being hacked, and a hackable entity that currently
    /// refuses hacks. The hacker is whoever MapHackingGameState.HackingDeadnaut holds at call time.
    /// An entity that is not IGameEntityHackable gets type PlaceFirewall and a null HackEntity.
    /// </summary>
    public static void AddHack(Node<Point> endNode, GameEntity entity, float hackDistance) {
        if (entity == null) {
            return;
        }

        if (activeHacks.ContainsKey(entity)) {
            return;
        }

        //If the entity is hackable but currently can't be hacked, return early
        if (entity is IGameEntityHackable == true) {
            if ((entity as IGameEntityHackable).CanBeHacked == false) {
                return;
            }
        }

        NetworkHack h = new NetworkHack() {
            HackEntity = entity as IGameEntityHackable,
            HackType = entity is IGameEntityHackable ? NetworkHack.HackTypes.HackEntity : NetworkHack.HackTypes.PlaceFirewall,
            HackDistance = hackDistance,
            HackTimeRemaining = -1,
            HackStartTime = -1,
            HackerAgent = MapHackingGameState.HackingDeadnaut,
            EndNode = endNode
        };
        h.HackChallengeTimeRemaining = CalculateHackChallengeStartingTime(h.HackEntity, h.HackerAgent);
        activeHacks.Add(entity, h);
    }

    /// <summary>
    /// Challenge seconds = 10 * score / the hacker's hack bonus. For example, score 30 against
    /// bonus 60 gives 5. A score of zero or less means no challenge and returns -1.
    /// </summary>
    public static float CalculateHackChallengeStartingTime(IGameEntityHackable hackableEntity, DeadnautAgentGameEntity deadnaut) {
        float challengeScore = hackableEntity.HackChallengeScore;

        if (challengeScore > 0) {
            float bestStatScore = deadnaut.GetActionBonus(ActionManager.ACTIONS.HACK);
            float ratio =  challengeScore / bestStatScore;
            ratio *= 10;
            return ratio;
        }

        return -1;
    }

    /// <summary>
    /// Does nothing when the entity is gone or no location is loaded. Otherwise it clears the
    /// entity's resistance, resets it, and makes the first deadnaut sharing its partition react.
    /// </summary>
    internal static void DoHackResetOnEntity(IGameEntityHackable hackEntity) {
        if (hackEntity.IsNullOrDestroyed()) {
            return;
        }

        if (!LocationGameEntity.IsLocationLoaded) {
            return;
        }

        hackEntity.HackResistance = 0;
        hackEntity.ResetHack();

        IEnumerable<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(x=> x.OccupiedPartition == hackEntity.OccupiedPartition);

        if (deadnauts.Any()) {
            deadnauts.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.WATCHER_RESETS_SOMETHING, null);
        }
    }
}
