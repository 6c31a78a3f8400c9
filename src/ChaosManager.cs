/*
 * Injects setbacks into the current location while deadnauts are present. These are flaw effects
 * drawn from the deadnauts' own flaws, relationship events for unstable or hurt groups that can
 * see each other, and pre-set traps that fire on a timer or once a listed room is fully seen. The
 * shared static state (location, flaw history, timestamps) is rebuilt by Initialise whenever the
 * current location changes, and reading LocEntity calls it lazily. TryTrigger routes each chaos
 * type to its handler; flaw injection is rate-limited by a time window, and both flaw and
 * relationship paths periodically clear earlier modifiers. Each flaw effect refills sharedVisDict
 * before indexing it by the affected deadnaut.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;

/// <summary>
/// All state is static and shared by every caller, and Initialise is the one place that replaces
/// the location, flaw history and timestamps together.
/// </summary>
public static class ChaosManager {
    #region Variables and Getters/Setters

    // Delay between injecting flaws.
    private static int flawDelay = 5;
    // How often we reset flaws.
    private static int resetFlawsEveryMinutes = 1;
    // Delay between injecting rel events. 
    private static int relEventDelay = 5;
    // How often we reset rel events.
    private static int resetRelEventsEveryMinutes = 1;

    // Location we are checking.
    private static LocationGameEntity _locEntity;
    private static LocationGameEntity LocEntity {
        get {
            // Re-initialises when nothing is cached yet or the game has moved to another location,
            // so reading LocEntity after a location change also resets the flaw history and all
            // four timestamps as a side effect.
            if (_locEntity == null || LocationGameEntity.CurrentLocation != _locEntity) {
                Initialise();
            }
            return _locEntity;
        }
    }
    /// <summary>
    /// Every read goes through LocEntity, so any access to locModel can trigger Initialise.
    /// </summary>
    private static LocationGameModel locModel { get { return LocEntity.GetGameModel<LocationGameModel>(); } }

    private static Dictionary<FLAWS, BackstoryFlaw> flawData;

    // Keep track of which flaw types we've injected this timing cycle. 
    private static Dictionary<FLAWS, int> flawHistory;

    /// <summary>
    /// Timestamps in TimeManager.Time units. The first pair drives the flaw and relationship
    /// injection windows, and the "check" pair drives the periodic modifier resets. Initialise sets
    /// all four to the current time.
    /// </summary>
    private static float lastFlawInSecondsSinceStart;
    private static float lastFlawCheckInSecondsSinceStart;
    private static float lastRelEventInSecondsSinceStart;
    private static float lastRelCheckInSecondsSinceStart;

    /// <summary>
    /// Elapsed time is multiplied by 60 before it is compared with flawDelay. With flawDelay 5, a
    /// gap of 0.1 gives 6 &gt; 5 and the window is open, while a gap of 0.08 gives 4.8 and it stays
    /// closed.
    /// </summary>
    private static bool FlawWindowOpen { get { return (TimeManager.Time - lastFlawInSecondsSinceStart) * 60 > flawDelay; } }
    /// <summary>
    /// Same rule as FlawWindowOpen, using relEventDelay and the relationship timestamp.
    /// </summary>
    private static bool RelWindowOpen { get { return (TimeManager.Time - lastRelEventInSecondsSinceStart) * 60 > relEventDelay; } }

    /// <summary>
    /// Scratch map reused by every visibility query; GetDeadnautVisibilityGroups fills it, so each
    /// reader here refills it immediately before indexing it.
    /// </summary>
    static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();

    #endregion


    #region Pre-check
    /// <summary>
    /// Must run before the flaw path reads flawHistory, which the LocEntity getter and the location
    /// checks in TryTriggerFlaw and TryTriggerRelationshipEvent ensure. Setting every timestamp to
    /// now also closes the flaw window until flawDelay has passed again.
    /// </summary>
    public static void Initialise() {
        flawData = RootTemplateManager.Instance.backstory.FlawData;
        flawHistory = new Dictionary<FLAWS,int>();
        _locEntity = LocationGameEntity.CurrentLocation;
        lastFlawInSecondsSinceStart = TimeManager.Time;
        lastFlawCheckInSecondsSinceStart = TimeManager.Time;
        lastRelEventInSecondsSinceStart = TimeManager.Time;
        lastRelCheckInSecondsSinceStart = TimeManager.Time;
    }
    #endregion

    #region Possible events
    /// <summary>
    /// Attempts every chaos type in the order Enum.GetValues returns, and each attempt re-checks
    /// for deadnauts on its own.
    /// </summary>
    public static void TryTrigger() {
        foreach (CHAOS_TYPES type in (CHAOS_TYPES[])Enum.GetValues(typeof(CHAOS_TYPES))) {
            TryTrigger(type);
        }
    }

    public static void TryTrigger(CHAOS_TYPES chaosType) {
        // if not deadnauts here, they have escaped or are dead
        if (locModel.Deadnauts.Count == 0) {
            return;
        }

        switch (chaosType) {
            case CHAOS_TYPES.FLAW:
                TryTriggerFlaw();
                break;
            case CHAOS_TYPES.REL_EVENT:
                break;
            case CHAOS_TYPES.TRAP:
                TryTriggerTrap();
                break;
        }
    }
    #endregion

    #region Flaws
    /// <summary>
    /// Builds the candidate flaws from every deadnaut's flaw list and picks one, weighted toward
    /// flaws with lower history counts.
    /// </summary>
    private static FLAWS? ChooseNextFlaw() {
        // This is a lazy query, re-run by Any, by the first foreach and by every Contains call
        // below. It yields a flaw once per deadnaut that holds it, so duplicates are normal.
        IEnumerable<FLAWS> validFlaws = locModel.Deadnauts.SelectMany(dn => dn.Key.Flaws.Select(f => f.flawType));

        if (!validFlaws.Any()) {
            return null;
        }
        // The ContainsKey guard absorbs those duplicates, which Add would reject with an
        // exception.
        foreach (FLAWS f in validFlaws) {
            if (!flawHistory.ContainsKey(f)) {
                flawHistory.Add(f, 0);
            }
        }
        // Keys are copied with ToList because removing from a dictionary while enumerating its
        // live key collection throws. Flaws that no present deadnaut still holds are dropped here.
        foreach (FLAWS k in flawHistory.Keys.ToList()) {
            if (!validFlaws.Contains(k)) {
                flawHistory.Remove(k);
            }
        }
        // flawHistory cannot be empty here because validFlaws had an entry, so Max does not throw.
        // Each weight is max minus the flaw's count, floored at 1. With counts A=2 and B=0, max is
        // 2, so A weighs 1 and B weighs 2; with equal counts every weight is the floor of 1.
        int max = flawHistory.Values.Max();
        FLAWS flaw = flawHistory.RandomElementByWeight(kvp => Mathf.Max(1, max - kvp.Value)).Key;
        return flaw;
    }
    
    /// <summary>
    /// Compares the raw field rather than LocEntity, so a null cache or a changed location both
    /// rebuild flawHistory before ChooseNextFlaw reads it.
    /// </summary>
    private static void TryTriggerFlaw() {
        if (_locEntity != LocationGameEntity.CurrentLocation) {
            Initialise();
        }
        // lets us reuse any we've already triggered if no unused ones remain
        if ((TimeManager.Time - lastFlawCheckInSecondsSinceStart) * 60 > resetFlawsEveryMinutes) {
            // Clears flaw modifiers on every deadnaut once the check gap, scaled by 60, exceeds
            // resetFlawsEveryMinutes. With the value 1, that is any gap above 1/60 of a time unit.
            ResetFlaws();
            lastFlawCheckInSecondsSinceStart = TimeManager.Time;
        }
        
        FLAWS? f = ChooseNextFlaw();
        if (f == null) {
            // no valid flaws
            return;
        }
        // force is false here, so TriggerFlaw picks a deadnaut who actually has this flaw and
        // still applies its time window. A closed window makes this attempt do nothing.
        TriggerFlaw((FLAWS)f, false);
    }
    #endregion

    #region Traps
    // try "set off" any pre-set traps 
    static void TryTriggerTrap() {
        // Returns early when the mission has no pending triggers. A trigger is removed once it
        // fires, so it goes off at most once.
        if (!locModel.CampaignMission.TrapTriggers.Any()) {
            return;
        }
        // Removals are collected and applied after the loop because removing from TrapTriggers
        // while iterating it would break the enumeration.
        List<TrapTrigger> trapTriggersToRemove = new List<TrapTrigger>();

        foreach (TrapTrigger trapTrigger in locModel.CampaignMission.TrapTriggers) {
            // A negative MinutesFromStart passes at once. A positive one passes once
            // TimeManager.Time * 60 exceeds it, so 10 passes when Time exceeds 10/60. A value of
            // exactly zero matches neither branch, so that trigger is skipped on every call.
            bool delayPassed = trapTrigger.MinutesFromStart < 0 || (trapTrigger.MinutesFromStart > 0 && (TimeManager.Time * 60 > trapTrigger.MinutesFromStart));

            if (!delayPassed) {
                continue;
            } 
            
            // immediately go off
            if (trapTrigger.Partitions.Count == 0) {
                trapTriggersToRemove.Add(trapTrigger);
                TriggerTrap(trapTrigger.TrapType);
                continue;
            }

            // Rooms are checked in order and the loop stops at the first fully seen room, so a
            // trigger fires once and is added to the remove list once.
            foreach (PartitionGameModel rmModel in trapTrigger.Partitions) {
                // A trigger with listed rooms fires only when one of them is fully seen; partially
                // seen rooms do not count.
                PartitionGameEntity rmEntity = rmModel.ModelToEntity<PartitionGameEntity>();
                if (rmEntity.SeenState == GameEntity.SeenStates.Full) {
                    // go off
                    TriggerTrap(trapTrigger.TrapType);
                    trapTriggersToRemove.Add(trapTrigger);
                    break;
                }
            }
        }

        foreach (TrapTrigger tt in trapTriggersToRemove) {
            locModel.CampaignMission.TrapTriggers.Remove(tt);
        }
    }

    /// <summary>
    /// Applies the effect at once to the current location; removing the trigger is left to the
    /// caller, as TryTriggerTrap does.
    /// </summary>
    public static void TriggerTrap(TRAPS t) {
        switch (t) {

            case TRAPS.SUBSPACE: // increase spawning

                // Doubles on each firing, so two SUBSPACE traps multiply the spawn rate by four.
                LocEntity.maxSpawnRate *= 2;

                break;
            case TRAPS.ALARM: // room with most deadnauts in it

                // Orders rooms by how many deadnauts they hold. If the lookup is empty,
                // FirstOrDefault yields a default pair whose Key is null, and the exception below
                // fires.
                KeyValuePair<PartitionGameModel, List<AgentGameModel>> rmKVP = locModel.DNRoomLookup.OrderByDescending(p => p.Value.Count).FirstOrDefault();

                PartitionGameModel rm = rmKVP.Key;
                if (rm == null) {
                    throw new Exception("Can't find a room with deadnauts in it. ");
                }
                break;

            case TRAPS.AMBUSH:

                KeyValuePair<PartitionGameModel, List<AgentGameModel>> dnRoom_KVP = locModel.DNRoomLookup.OrderByDescending(p => p.Value.Count).FirstOrDefault();

                PartitionGameModel dnRoom = dnRoom_KVP.Key;
                if (dnRoom == null) {
                    throw new Exception("Can't find a room with deadnauts in it. ");
                }
                
                List<PartitionGameModel> rmPath = locModel.PartitionsAccessibleRoomsAndCorridors.SelectMany(r => locModel.GetPathsBetweenPartitions(r, dnRoom, false), (r, path) => new { r, path }).Where(a => a.path.Count == 3 || a.path.Count == 4).Select(a => a.r).ToList();
                
                break;
            case TRAPS.DARKNESS:
            
                break;
            case TRAPS.SECURITY_OVERDRIVE: // increase rate of fire of sentinels at points

                // Doubles every rate-of-fire entry of every offensive property on each sentinel,
                // so repeated firings keep compounding.
                var sentinelDict = LocEntity.GetSentinelsAtPoints();

                foreach (KeyValuePair<Point, ArtifactGameModel> kvp in sentinelDict) {
                    List<ComponentGameModel> offensiveComponents = kvp.Value.ComponentsWithProperty[typeof(OffensiveProperty)];

                    foreach (ComponentGameModel cgm in offensiveComponents) {

                        List<ComponentProperty> lcp = cgm.PropertiesOfType[typeof(OffensiveProperty)];

                        foreach (OffensiveProperty ofp in lcp) {
                            Dictionary<DamageMethod, int> rof = ofp.rateOfFire;
                            // Keys are copied first because assigning into the dictionary while
                            // enumerating its live Keys invalidates that enumeration.
                            foreach (DamageMethod dm in rof.Keys.ToList()) {
                                rof[dm] = rof[dm] * 2;
                            }
                        }
                    }
                }

                break;
            case TRAPS.LOCKDOWN: // all doors close

                // Covers every door the location reports at points, whichever rooms the deadnauts
                // are in.
                foreach (ArtifactGameModel doorModel in LocEntity.GetDoorsAtPoints().Values) {
                    // add extra hack to open door
                    doorModel.SetManipulationChallenge(ActionManager.ACTIONS.HACK, 10);
                    doorModel.SetHackState(HackableStates.CLOSED, false);
                }

                break;
            case TRAPS.POWER_DRAIN: // drain all power

                MissionBuilder.AdjustPower(locModel, PlacesTemplateManager.PowerFactors.RESERVE, 0.01f);
                
                break;
            case TRAPS.SELF_DESTRUCT: // rooms take damage

                foreach (PartitionGameModel structuremodel in locModel.PartitionsKnowableAccessibleRoomsOnly) {
                    // Halves integrity rounding up, then floors the result at 5. So 30 becomes 15;
                    // 7 becomes ceil(3.5)=4 and is then raised to 5; and a room already at 3 rises
                    // to 5.
                    structuremodel.StructuralIntegrity = Mathf.CeilToInt((float)structuremodel.StructuralIntegrity * 0.5f);
                    // at least 5 remaining
                    if (structuremodel.StructuralIntegrity < 5) {
                        structuremodel.StructuralIntegrity = 5;
                    }
                }
                break;
        }
    }
    #endregion

    #region Triggers
    /// <summary>
    /// Returns whether the chosen effect reported success. A closed window returns false without
    /// touching the timestamp.
    /// </summary>
    public static bool TriggerFlaw(FLAWS flaw, bool force = false) {
        bool success = false;
        // Even a forced flaw is blocked while the delay window is closed. Each attempt that
        // passes the window moves lastFlawInSecondsSinceStart forward.
        if (!FlawWindowOpen) {
            return success;
        }
        lastFlawInSecondsSinceStart = TimeManager.Time;

        #region Get dns
        // With force, any deadnaut at the location can be picked, even one who lacks the flaw;
        // otherwise only holders of the flaw are candidates. force reaches only the porcelain
        // effect.
        DeadnautAgentGameModel dn = force ? locModel.Deadnauts.Keys.Random() : locModel.Deadnauts.Keys.Where(d => d.Flaws.Any(f => f.flawType == flaw)).Random();

        if (dn == null) {
            throw new Exception("Tried to trigger flaw but could not find a DN with that flaw, which should not possible. ");
        }
        #endregion

        // A flaw value without a case leaves success false, although the window timestamp has
        // already moved forward.
        switch (flaw) {
            case FLAWS.SHORT_CIRCUIT:
                success = TryShortCircuit(dn);
                break;
            case FLAWS.SIPHON:
                success = TrySiphon(dn);
                break;
            case FLAWS.SUSPICION:
                success = TrySuspicion(dn);
                break;
            case FLAWS.BAD_VIBES:
                success = TryBadVibes(dn);
                break;
            case FLAWS.PORCELAIN:
                success = TryPorcelain(dn, force);
                break;
            case FLAWS.STIMULATED:
                success = TryStimulated(dn);
                break;
            case FLAWS.ATTENTION_SEEKER:
                success = TryAttentionSeek(dn);
                break;
            case FLAWS.SIGNAL_TO_NOISE:
                success = TrySignalToNoise(dn);
                break;
            case FLAWS.SELECTIVE_DEAFNESS:
                success = TrySelectiveDeafness(dn);
                break;
            case FLAWS.MEMORY_LAPSE:
                success = TryMemoryLapse(dn);
                break;
        }

        return success;
    }
    #endregion

    #region Rel events
    /// <summary>
    /// Runs one relationship event in this order: location check, periodic reset of relationship
    /// modifiers, choice of a vulnerable visible group, then a roll based on that group's
    /// relationship status.
    /// </summary>
    public static void TryTriggerRelationshipEvent() {
        if (_locEntity != LocationGameEntity.CurrentLocation) {
            Initialise();
        }

        // Clear my rel event mods when timer runs out.
        if ((TimeManager.Time - lastRelCheckInSecondsSinceStart) * 60 > resetRelEventsEveryMinutes) {
            // Clears relationship modifiers on every deadnaut once the scaled check gap exceeds
            // resetRelEventsEveryMinutes, removing modifiers left by earlier events.
            ResetRelEvents();
            lastRelCheckInSecondsSinceStart = TimeManager.Time;
        }

        #region Who is nearby and who can see
        List<HashSet<DeadnautAgentGameEntity>> visGroups = GetUnstableOrVulnerableGroups();
        // Larger groups are proportionally likelier, so a group of 4 is twice as likely as a group
        // of 2. The null check covers the case where no group is picked.
        HashSet<DeadnautAgentGameEntity> group = visGroups.RandomElementByWeight(g => g.Count);
        if (group == null) {
            return;
        }
        #endregion

        #region Get rel status
        REL_STATUS relStatus = DeadnautAgentGameEntity.GetRelationshipStatus(group);
        #endregion

        #region Roll and execute event
        // The chosen group is passed in, so DoRelEvent skips its own group lookup unless
        // bypassVulnerabilityCheck is set.
        if (DoRelEvent(group, relStatus)) {
            // flush bonus cache since we have made some changes
            foreach (DeadnautAgentGameEntity dn in group) {
                dn.FlushBonusCache();
            }
        }

        #endregion
    }

    /// <summary>
    /// Returns merged visibility groups of more than one deadnaut whose average stability or
    /// average health is below the given ceiling.
    /// </summary>
    static List<HashSet<DeadnautAgentGameEntity>> GetUnstableOrVulnerableGroups(float healthCeiling = 0.5f, float stabilityCeiling = 0.5f) {
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict, true);

        // Get Groups
        PooledList<HashSet<DeadnautAgentGameEntity>> grps = new PooledList<HashSet<DeadnautAgentGameEntity>>(sharedVisDict.Values);

        // MergeSetsAndUnion combines the per-deadnaut sets, and a group passes if either average
        // is under its ceiling. With ceilings of 0.5, stabilities of 0.3 and 0.5 average 0.4, so
        // that pair qualifies even at full health. Single-member groups never qualify.
        List<HashSet<DeadnautAgentGameEntity>> vis = IEnumerableExtensions.MergeSetsAndUnion(grps).Where(g => g.Count > 1 && (g.Average(dnEntity => dnEntity.GetStability()) < stabilityCeiling || g.Average(dnEntity => dnEntity.HealthAsPercentage) < healthCeiling)).ToList();

        // The pooled list is disposed only after ToList has materialised the result, since the
        // query reads from it lazily.
        grps.Dispose();
        return vis;
    }

    /// <summary>
    /// A null group, or bypassVulnerabilityCheck set, replaces grp with a fresh weighted pick using
    /// ceilings of 1.1 instead of 0.5, so groups in far better shape still pass. relStatus stays
    /// the caller's value and is not recomputed for the new group.
    /// </summary>
    public static bool DoRelEvent(HashSet<DeadnautAgentGameEntity> grp, REL_STATUS relStatus, bool bypassVulnerabilityCheck = false) {
        if (grp == null || bypassVulnerabilityCheck) {
            List<HashSet<DeadnautAgentGameEntity>> visGroupsR = GetUnstableOrVulnerableGroups(1.1f, 1.1f);
            grp = visGroupsR.RandomElementByWeight(g => g.Count);
        }

        if (grp == null) {
            return false;
        }

        bool success = false;

        // LOW leans negative and HIGH leans positive: a RollD6 result of 2 or more takes the
        // leaning branch, and only a 1 takes the other. MED splits on a coin toss. A status with
        // no case returns false.
        switch (relStatus) {
            case REL_STATUS.LOW:
                if (Dice.RollD6() >= 2) {
                    success = DoNegativeRelEvent(grp);
                } else {
                    success = DoPositiveRelEvent(grp);
                }
                break;
            case REL_STATUS.MED:
                if (Coin.Toss()) {
                    success = DoNegativeRelEvent(grp);
                } else {
                    success = DoPositiveRelEvent(grp);
                }
                break;
            case REL_STATUS.HIGH:
                if (Dice.RollD6() >= 2) {
                    success = DoPositiveRelEvent(grp);
                } else {
                    success = DoNegativeRelEvent(grp);
                }
                break;
        }

        return success;
    }

    /// <summary>
    /// A coin toss chooses between a 1.5 skill multiplier and a 0.5 stealth multiplier.
    /// </summary>
    static bool DoPositiveRelEvent(HashSet<DeadnautAgentGameEntity> grp) {
        if (Coin.Toss()) {
            return TryRelSkillChange(grp, 1.5f);
        }
        return TryRelStealthChange(grp, 0.5f);
    }

    static bool DoNegativeRelEvent(HashSet<DeadnautAgentGameEntity> grp) {
        // Group cohesion can cancel the event: the chance is the sum of cohesion bonuses over 100,
        // capped at 0.9. Three members with cohesion 20 give 0.6, so a draw below 0.6 returns
        // false before anything changes. First throws if a member has no cohesion entry.
        float chanceOfSuccess = Mathf.Min(0.9f, grp.Sum(d => d.GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.COHESION).Value) / 100f);
        if (chanceOfSuccess > UnityEngine.Random.Range(0f, 1f)) {
            return false;
        }

        // Past the cohesion check, a coin toss picks a 0.5 skill multiplier or a 1.5 stealth
        // multiplier.
        if (Coin.Toss()) {
            return TryRelSkillChange(grp, 0.5f);
        }

        return TryRelStealthChange(grp, 1.5f);
    }

    /// <summary>
    /// Only deadnauts whose flaw modifiers were actually reset get their bonus cache flushed.
    /// </summary>
    static void ResetFlaws() {
        foreach (DeadnautAgentGameModel dn in locModel.Deadnauts.Keys) {
            if (dn.ResetFlawMods()) {
                dn.ModelToEntity<AgentGameEntity>().FlushBonusCache();
            }
        }
    }

    /// <summary>
    /// Mirrors ResetFlaws for relationship-event modifiers.
    /// </summary>
    static void ResetRelEvents() {
        foreach (DeadnautAgentGameModel dn in locModel.Deadnauts.Keys) {
            if (dn.ResetRelEventMods()) {
                dn.ModelToEntity<AgentGameEntity>().FlushBonusCache();
            }
        }
    }

    /// <summary>
    /// Applies the multiplier to each member's stealth skill in iteration order until one
    /// application succeeds; later members are visited but not changed. The first member speaks,
    /// whichever member took the change.
    /// </summary>
    static bool TryRelStealthChange(IEnumerable<DeadnautAgentGameEntity> grp, float multiplier) {
        DeadnautAgentGameEntity rep = null;
        BackstorySkill stealth = null;
        bool success = false;

        foreach (DeadnautAgentGameEntity dn in grp) {
            if (rep == null) {
                rep = dn;
            }
            AgentGameModel agm = dn.GetGameModel<AgentGameModel>();

            // Looked up per member, and First throws if a member's skill bonuses lack a STEALTH
            // entry. The message below uses the last member's lookup.
            stealth = agm.SkillBonuses.Keys.First(k => k.label == Skills.STEALTH);

            if (!success) {
                success = agm.ApplyRelationshipSkillBonusOrCurse(stealth, multiplier);
            }
        }

        // The message depends only on whether the multiplier exceeds 1.
        if (success) {
            if (multiplier > 1f) {
                rep.Say("We're unstable, but we're keeping low: " + stealth.boostDesc.ToLower());
            } else {
                rep.Say("We're too unstable. We're not working well together: " + stealth.reduceDesc.ToLower());
            }
        }

        return success;

    }

    /// <summary>
    /// The skill is drawn once from the first member's non-stealth skills and reused for everyone.
    /// The speaker is the first member for whom the change succeeded.
    /// </summary>
    static bool TryRelSkillChange(IEnumerable<DeadnautAgentGameEntity> grp, float multiplier) {
        BackstorySkill skill = null;
        bool success = false;
        DeadnautAgentGameEntity rep = null;

        foreach (DeadnautAgentGameEntity dn in grp) {
            AgentGameModel agm = dn.GetGameModel<AgentGameModel>();

            if (skill == null) {
                skill = agm.SkillBonuses.Keys.Where(k => k.label != Skills.STEALTH).Random();
            }
            if (!success && agm.ApplyRelationshipSkillBonusOrCurse(skill, multiplier)) {
                rep = dn;
                success = true;
            }
        }

        if (success) {
            if (multiplier > 1f) {
                rep.Say("Our instability has given us some clarity: " + skill.boostDesc.ToLower());
            } else {
                rep.Say("We're too unstable. We're losing focus: " + skill.reduceDesc.ToLower());
            }
        }

        return success;
    }
    #endregion

    #region Flaw Effects

    /// <summary>
    /// Costs the deadnaut's room 50 power and empties the reserve of every deadnaut standing in it,
    /// including the one with the flaw; always reports success.
    /// </summary>
    static bool TryShortCircuit(AgentGameModel dn) {
        PartitionGameModel rm = locModel.PointsToPartitions[locModel.Deadnauts[(DeadnautAgentGameModel)dn]];

        locModel.AdjustPowerToRoom(rm, -50);

        DeadnautAgentGameModel scapegoat = (DeadnautAgentGameModel)dn;

        List<AgentGameModel> affectedDeadnauts = new List<AgentGameModel>();

        // Because of the shuffle, the scapegoat is the last other deadnaut met in the room. If dn
        // is alone, dn stays the speaker and blames itself.
        foreach (KeyValuePair<DeadnautAgentGameModel, Point> kvp in locModel.Deadnauts.Shuffle()) {
            if (locModel.PointsToPartitions[kvp.Value] == rm) {
                // blame someone other than dn
                if (kvp.Key != dn) {
                    scapegoat = kvp.Key;
                }
                AgentGameEntity agm = kvp.Key.ModelToEntity<AgentGameEntity>();
                agm.CurrentReserve = 0;
                affectedDeadnauts.Add(kvp.Key);
            }
        }

        DeadnautAgentGameEntity sayer = scapegoat.ModelToEntity<DeadnautAgentGameEntity>();
        if (scapegoat != dn) {
            sayer.Say("Damn it. " + dn.FirstName + " short circuited again");
        } else {
            sayer.Say("Damn it, I short circuited again");
        }

        // Every other affected deadnaut gets a -1 relationship buff aimed at dn, with duration
        // 60000.
        foreach (AgentGameModel d in affectedDeadnauts) {
            if (d != dn) {
                RelationshipBuff rb = new RelationshipBuff(d, "Frustrated with " + dn.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>{dn.ModelToEntity<DeadnautAgentGameEntity>()}, true);
                d.TryApplyBuff(rb);
            }
        }

        return true;
    }

    static bool TrySuspicion(AgentGameModel dn) {
        // Refreshes sharedVisDict before indexing it by this deadnaut; the dictionary indexer
        // throws if that deadnaut has no entry.
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);


        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];

        // Proceeds only when the set holds exactly one deadnaut. That one becomes the witness, who
        // speaks and takes the -0.75 stability buff.
        if (grp.Count != 1) {
            return false; // only applies when alone
        }
        DeadnautAgentGameEntity witness = grp.First();

        DeadnautAgentGameEntity sayer = witness;
        StabilityBuff sb = new StabilityBuff(sayer.GetGameModel<AgentGameModel>(), "Suspicious of " + dn.FirstName, -1, 60000, -0.75f, true);
        sayer.GetGameModel<AgentGameModel>().TryApplyBuff(sb);
        sayer.Say(dn.FirstName + " is making me tense");
        return true;
    }

    /// <summary>
    /// Every visible deadnaut except dn gets a -1 relationship buff aimed at dn; an empty set gives
    /// false.
    /// </summary>
    static bool TryBadVibes(AgentGameModel dn) {
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);


        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        if (!grp.Any()) {
            return false;
        }

        foreach (DeadnautAgentGameEntity vis in grp) {
            AgentGameModel visAGM = vis.GetGameModel<AgentGameModel>();
            if (visAGM != dn) {
                RelationshipBuff rb = new RelationshipBuff(visAGM, "Bad vibes from " + dn.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>{dn.ModelToEntity<DeadnautAgentGameEntity>()}, true);
                visAGM.TryApplyBuff(rb);
            }
        }

        DeadnautAgentGameEntity sayer = grp.Random();
        sayer.Say("There's something odd about " + dn.FirstName);

        return true;
    }

    /// <summary>
    /// Without force, this needs a combat record from the last minute with dn as defender; force
    /// skips that check.
    /// </summary>
    static bool TryPorcelain(AgentGameModel dn, bool force) {
        List<Combat.Encounter.Log.Record> lst = Combat.Encounter.Log.Records.WithDefendingAgent(dn, true).InPreviousMinutes(1f, true);
        if (!force && !lst.Any()) {
            return false; // only apply if you have been damaged recently
        }
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);
        
        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        
        // Halved on every firing, so repeated firings compound.
        dn.SituationModifier /= 2;
        
        DeadnautAgentGameEntity sayer = dn.ModelToEntity<DeadnautAgentGameEntity>();
        if (grp.Any()) {
            sayer.Say("Injured again. Who's to blame this time?");
        } else {
            sayer.Say("That recent injury has put me on edge");
        }

        // Builds the name for the buff label. One visible member gives that surname; fewer than
        // the living deadnauts minus one gives a joined list; otherwise the label says "everyone".
        // With 4 living deadnauts, a set of 2 gives 2 < 3 and lists both surnames, while a set of
        // 3 gives "everyone".
        string name = "everyone";

        if (grp.Count == 1) {
            name = grp.First().Surname;

        } else if (grp.Count < EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(otherDn => !otherDn.IsDead).Count() - 1) {
            name = grp.Select(d => d.Surname).JoinAsString(",", "and");
        }

        // The -2 relationship buff targets every deadnaut in the visible set.
        RelationshipBuff rel = new RelationshipBuff(dn, "Frustrated with " + name, -2, 60000, grp, true);
        dn.TryApplyBuff(rel);

        return true;
    }

    /// <summary>
    /// Uses a random equipped stim. If none is equipped, up to two known items with stimulant
    /// bonuses are cloned into stim slots 0 and 1 first.
    /// </summary>
    static bool TryStimulated(AgentGameModel dn) {
        ArtifactGameModel heldStim = dn.EquippedStimItems.Where(s => s != null).Random();

        if (heldStim == null) {
            // pull a random stim
            ArtifactGameModel[] potentialStimArray = DomainGameEntity.CurrentDomain.KnowledgeManager.GetKnownItems().Where(i => i.GetStimulantBonuses().Count > 0).Shuffle().Take(2).ToArray();

            // Throws when the known items include none with stimulant bonuses.
            if (potentialStimArray.Count() == 0) {
                throw new Exception("Cannot pull a stim from the market");
            }
            
            for (int i = 0; i < potentialStimArray.Count(); i++) {
                ArtifactGameModel clone = potentialStimArray[i].Clone();
                dn.EquipItem(ArtifactTemplateManager.EquipTypes.STIM, clone, i, true);    
            }
            
            heldStim = dn.EquippedStimItems.Where(s => s != null).Random();
        }

        // activate the held stim
        dn.ActivateStim(heldStim);

        // find someone to tell
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);
        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];

        DeadnautAgentGameEntity sayer = null;

        // A visible deadnaut comments if there is one; otherwise dn speaks.
        if (grp.Any()) {
            sayer = grp.Random();
            sayer.Say(dn.FirstName + " just can't keep away from those stims");
        } else {
            sayer = dn.ModelToEntity<DeadnautAgentGameEntity>();
            sayer.Say("Ah, that's the stuff");
        }
        return true;
    }
    /// <summary>
    /// Applies a 0.10-factor skill buff to whichever skill GetSkillToReduce returns; always reports
    /// success.
    /// </summary>
    static bool TryMemoryLapse(AgentGameModel dn) {
        BackstorySkill stealth = dn.GetSkillToReduce();
        DeadnautAgentGameEntity sayer = dn.ModelToEntity<DeadnautAgentGameEntity>();
        SkillBuff memoryLapse = new SkillBuff(sayer.GetGameModel<AgentGameModel>(), "Memory lapse: " + stealth.name.ToLower(), -1, 60000, stealth.label, 0.10f, false);
        sayer.GetGameModel<AgentGameModel>().TryApplyBuff(memoryLapse);

        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);
        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];

        // sayer switches to a witness when one exists, so dn speaks only when unseen.
        if (grp.Any()) {
            sayer = grp.Random();
            sayer.Say("Great. " + dn.FirstName + " is having another memory fail");
        } else {
            sayer.Say("I'm having another memory lapse: " + stealth.name.ToLower());
        }

        return true;
    }

    /// <summary>
    /// Cuts stealth on dn and on every visible deadnaut, each of whom also gets a -1 relationship
    /// buff aimed at dn. This returns false after applying them, so TriggerFlaw reports false for
    /// this flaw.
    /// </summary>
    static bool TryAttentionSeek(AgentGameModel dn) {
        DeadnautAgentGameEntity sayer = dn.ModelToEntity<DeadnautAgentGameEntity>();

        SkillBuff stealthLoss = new SkillBuff(sayer.GetGameModel<AgentGameModel>(), "Less stealthy", -1, 60000, Skills.STEALTH, 0.125f, false);
        sayer.GetGameModel<AgentGameModel>().TryApplyBuff(stealthLoss);
        
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);
        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];

        // A witness speaks only on a coin toss; otherwise dn speaks.
        if (grp.Any() && Coin.Toss()) {
            sayer = grp.Random();
            sayer.Say(dn.FirstName + " is drawing attention. We'll have to be cautious");
        } else {
            sayer.Say("Not again. I seem to be drawing their attention");
        }
        foreach (DeadnautAgentGameEntity d in grp) {
            RelationshipBuff rb = new RelationshipBuff(d.GetGameModel<AgentGameModel>(), "Frustrated with " + dn.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>{dn.ModelToEntity<DeadnautAgentGameEntity>()}, true);
            d.GetGameModel<AgentGameModel>().TryApplyBuff(rb);

            SkillBuff sl = new SkillBuff(d.GetGameModel<AgentGameModel>(), "Less stealthy", -1, 60000, Skills.STEALTH, 0.125f, false);
            d.GetGameModel<AgentGameModel>().TryApplyBuff(sl);
        }

        return false;
    }

    /// <summary>
    /// If dn is observed, it is warned about and the result is false. If unobserved, the knowledge
    /// manager is asked to siphon with 0.05, and the result is true whether or not that took
    /// anything.
    /// </summary>
    static bool TrySiphon(AgentGameModel dn) {
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);
        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];

        if (grp.Any()) {
            DeadnautAgentGameEntity proximal = grp.Random();
            proximal.Say(dn.FirstName + " looks shifty. Keep an eye on " + dn.HimHerIt());
            return false;
        }

        // Another living deadnaut, if any, notices the loss; without one, dn speaks.
        DeadnautAgentGameEntity sayer = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(otherDN => !otherDN.IsDead && otherDN.GetGameModel<AgentGameModel>() != dn).Random();
        bool success = DomainGameEntity.CurrentDomain.KnowledgeManager.SiphonKnowledge(0.05f);
        if (success) {
            if (sayer != null) {
                sayer.Say("Looks like some data went missing");
            } else {
                dn.ModelToEntity<DeadnautAgentGameEntity>().Say("I could get a good price on this data");
            }
        }
        return true;
    }

    /// <summary>
    /// Every visible deadnaut gets a -1 relationship buff aimed at dn, whoever spoke, and then one
    /// random signal type is dampened with 1.0.
    /// </summary>
    static bool TrySignalToNoise(AgentGameModel dn) {
        DeadnautAgentGameEntity sayer = dn.ModelToEntity<DeadnautAgentGameEntity>();
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        HashSet<DeadnautAgentGameEntity> grp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];


        // Two coin tosses: the first decides whether a witness speaks, the second which line they
        // use.
        if (grp.Any() && Coin.Toss()) {
            sayer = grp.Random();
            if (Coin.Toss()) {
                sayer.Say(dn.FirstName + " is spiking the signals again");
            } else {
                sayer.Say("Who spiked the signals?");
            }

        } else {
            sayer.Say("Damn, my suit's interfering with our signals");
        }

        foreach (DeadnautAgentGameEntity d in grp) {
            RelationshipBuff rb = new RelationshipBuff(d.GetGameModel<AgentGameModel>(), "Frustrated with " + dn.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>{dn.ModelToEntity<DeadnautAgentGameEntity>()}, true);
            d.GetGameModel<AgentGameModel>().TryApplyBuff(rb);
        }

        GlitchManager.DampenSignal(EnumExtensions.RandomEnum<GlitchManager.SignalTypes>(), 1.0f);

        return true;
    }


    /// <summary>
    /// Draws a duration between 20 and 25, passes it to the deaf buff multiplied by 1000 and to the
    /// activities as is, then queues one of four random behaviours. Every path returns false.
    /// </summary>
    static bool TrySelectiveDeafness(AgentGameModel dn) {
        var reporter = dn.ModelToEntity<DeadnautAgentGameEntity>();
        float duration = UnityEngine.Random.Range(20f, 25f);
        DeafBuff db = new DeafBuff(dn, "Can't receive orders", -1, duration * 1000f);
        bool i = dn.TryApplyBuff(db);
        if (i) {
            LocationGameEntity location = LocationGameEntity.CurrentLocation;
            // Lane 0 is cleared and any earlier deafness activity removed, so the new one on lane
            // 1 replaces it rather than stacking.
            reporter.Activities.ClearLane(0);
            reporter.Activities.RemoveAllActivitiesOfType<FlawSelectiveDeafnessActivity>(-1);

            // Unity's integer Random.Range excludes the maximum, so attempts is 0 to 3: 0 only
            // speaks, 1 investigates an alien, 2 works a door, and 3 follows another deadnaut.
            int attempts = UnityEngine.Random.Range(0, 4);
            
            FlawSelectiveDeafnessActivity activity = new FlawSelectiveDeafnessActivity(duration);
            reporter.Activities.Add(activity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
            if (attempts == 0) {
                reporter.Say("Strange. I'm not hearing any orders");
                return false;
            }
            
            if (attempts == 1) {
                // Candidates are uninvestigated aliens within 6 world units that the location
                // reports as reachable. The move and the investigate go on lane 0 at positions 0
                // and 1.
                IEnumerable<AlienAgentGameEntity> alienAgentGameEntities = from x in EntityManager.GetEntitiesOfType<AlienAgentGameEntity>()
                    where !x.Investigated && Vector3.Distance(x.transform.position, reporter.transform.position) <= 6f && location.CanReachPositionFromPosition(reporter.ModelPosition, x.ModelPosition)
                    select x;
                if (alienAgentGameEntities.Any()) {
                    AlienAgentGameEntity aagEntity = alienAgentGameEntities.Random();
                    MoveActivity act = new MoveActivity(aagEntity.transform.position, false, 1f, false);
                    InvestigateClueActivity inv = new InvestigateClueActivity(aagEntity, false);
                    reporter.Activities.Add(act, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                    reporter.Activities.Add(inv, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
                    reporter.Say("Comms are garbled. I'll keep investigating");
                    return false;
                }
                reporter.Say("Strange. I'm not hearing any orders");
                return false;
            } else {
                if (attempts == 2) {
                    // Candidates are doors within 6 units that are not being manually hacked or
                    // animating, shuffled. The first one with an accessible point beside it is
                    // used, and the loop then stops.
                    IEnumerable<DoorGameEntity> doorGameEntities = from x in EntityManager.GetEntitiesOfType<DoorGameEntity>()
                        where Vector3.Distance(x.transform.position, reporter.transform.position) <= 6f && (!x.IsBeingManuallyHacked && !x.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating)
                        select x;
                    doorGameEntities = doorGameEntities.Shuffle();
                    bool flag = false;
                    if (doorGameEntities.Any()) {
                        foreach (DoorGameEntity doorGameEntity in doorGameEntities) {
                            Point point = Point.Empty;
                            if (location.GetClosestAccessiblePointNextToPointFromPoint(reporter.ModelPosition, location.WorldToModelPosition(doorGameEntity.transform.position), out point)) {
                                MoveActivity act2 = new MoveActivity(location.ModelToWorldPosition(point), false, 1f, false);
                                reporter.Activities.Add(act2, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                                Activity<AgentGameEntity> activity3;
                                // A closed door is opened and an open one is closed. Only the
                                // opening case sets flag, so the closing case ends on the "not
                                // hearing" line.
                                if (doorGameEntity.DoorState == DoorGameEntity.DoorStates.Closed) {
                                    activity3 = new OpenDoorActivity(doorGameEntity);
                                } else {
                                    activity3 = new CloseDoorActivity(doorGameEntity);
                                }
                                reporter.Activities.Add(activity3, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
                                if (doorGameEntity.DoorState == DoorGameEntity.DoorStates.Closed) {
                                    // After an OpenDoorActivity ends, the end action moves dn past
                                    // the door. A raycast runs 16 units from the door along the
                                    // approach direction, and the last point it returns becomes
                                    // the move target, started with a 0.1 delay. With no raycast
                                    // points, c stays empty and nothing follows.
                                    Func<Activity<AgentGameEntity>, bool> b = delegate (Activity<AgentGameEntity> activity)
                                    {
                                        return activity is OpenDoorActivity;
                                    };
                                    System.Action c = delegate
                                    {
                                    };
                                    PooledList<Point> pooledList = new PooledList<Point>();
                                    Vector3 r = doorGameEntity.transform.position - location.ModelToWorldPosition(point);
                                    Vector3 normalized = r.normalized;
                                    location.Raycast(pooledList, location.WorldToModelPosition(doorGameEntity.transform.position), location.WorldToModelPosition(doorGameEntity.transform.position + normalized * 16f), false);
                                    if (pooledList.Any<Point>()) {
                                        Point movePastPoint = pooledList.Last<Point>();
                                        c = delegate () {
                                            MoveActivity v = new MoveActivity(location.ModelToWorldPosition(movePastPoint), false, 1f, false);
                                            v.SetStartDelay(0.1f);
                                            reporter.Activities.Add(v, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                                        };
                                    }
                                    // Disposed only after movePastPoint has been read from it.
                                    pooledList.Dispose();
                                    reporter.SetOnActivityEndAction(b, c);
                                    flag = true;
                                    if (flag) {
                                        EntityManager.ModelToEntity<DeadnautAgentGameEntity>(dn).Say("Did you say you wanted me to open that door?");
                                    }
                                }
                                break;
                            }
                        }
                    }
                    if (flag) {
                        return false;
                    }
                    reporter.Say("Strange. I'm not hearing any orders");
                    return false;
                }
                // Follows a random other deadnaut for the deafness duration. With no other
                // deadnaut, nothing is queued or said.
                IEnumerable<DeadnautAgentGameEntity> deadnautAgentGameEntities = from x in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()
                    where x != reporter
                    select x;
                if (deadnautAgentGameEntities.Any()) {
                    FollowActivity act3 = new FollowActivity(deadnautAgentGameEntities.Random(), duration);
                    reporter.Activities.Add(act3, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                    reporter.Say("Anyone there? Damn comms down again. I'll just tag along");
                    return false;
                }
                return false;
            }
        }
        return false;
    }
    #endregion

}
