/*
 * Drives one player crew member of the "deadnaut" type through a mission. It records deaths,
 * checks equipment before deployment, makes the crew member speak, keeps group skill buffs in step
 * with relationships, and acts as both combat attacker and combat target. Speech comes from two
 * paths. Direct reactions arrive through TriggerDirectResponse: a few are handled at once, and the
 * rest are stacked, collapsed by the HoldStack coroutine and filtered by Wait before
 * DoDirectResponse speaks. Passive reactions come from HeartBeat through TryTriggerPassiveResponse
 * as a weighted random pick. Static fields (last reaction, timestamps, last target and the shared
 * visibility dictionary) are shared by every instance, so one crew member's speech or adjustment
 * throttles all the others.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Combat;

/// <summary>
/// Implements both ICombatAttacker and ICombatTarget, so the same object chooses its own attacks
/// and receives hits; most combat members are explicit interface implementations that forward to
/// AgentGameEntity helpers.
/// </summary>
public class DeadnautAgentGameEntity : AgentGameEntity, ICombatAttacker, ICombatTarget {
    #region Order and Group Control
    /// <summary>
    /// Only Primary does anything in DoActionOnTarget; Secondary and Passive fall through to a
    /// no-op.
    /// </summary>
    public enum ActionTypes{ Primary, Secondary, Passive}
    /// <summary>
    /// A few of these are handled immediately by TriggerDirectResponse, most are queued for
    /// DoDirectResponse, and the six keys in _passiveReactionBaseWeights are chosen only by the
    /// passive path.
    /// </summary>
    public enum Reactions{ORDER_RECEIVED, DESTINATION_REACHED, THREAT_DETECTED, NEW_ROOM_DISCOVERED, TARGET_ACQUIRED, TARGET_LOST, DOOR_CLOSED_TO_ROOM, HACK_COMPLETE_ON_OBJECT, REFLECT_OWN_STABILITY, REFLECT_OTHER_STABILITY, CHECK_INTUTITION, REACT_TO_GROUP, HEALTH_CHECK_SELF, HEALTH_CHECK_OTHER, CRIT_ON_DN, CRIT_FROM_DN_ON_THREAT, OBJECTIVES_MET, ROOM_DECOMPRESSED, TAKING_DAMAGE_FROM_ROOM, DRAG_STARTED, WATCHER_RESETS_SOMETHING, PORTAL_REVEALED, ARTIFACT_REVEALED, ATTACKER_DN_SEES_TELEPORT, POWER_COMMENT, POWER_CHANGE_BOOST, POWER_CHANGE_REDUCE, POWER_REPAIR}

    /// <summary>
    /// Holds the most recent reaction spoken by any crew member; Wait compares against it to stop
    /// repeats.
    /// </summary>
    static Reactions _lastReaction = Reactions.NEW_ROOM_DISCOVERED;
    static DeadnautAgentGameEntity _lastReactionBy;
    /// <summary>
    /// Despite the name, this stores a TimeManager timestamp (milliseconds) of the last direct
    /// reaction by anyone; elapsed time is computed as now minus this value.
    /// </summary>
    static float _anyLastReactionMillisecondsAgo;
    /// <summary>
    /// Timestamp of the last passive reaction by anyone; starting at 1000 means no passive reaction
    /// can fire before time 16000 ms.
    /// </summary>
    static float _anyPassiveReactionMillisecondsAgo = 1000f;
    /// <summary>
    /// Per-instance timestamp of this crew member's last direct or passive reaction, used for the
    /// personal 15 s passive cooldown and the 60 s history reset.
    /// </summary>
    float _myLastReactionMillisecondsAgo;

    /// <summary>
    /// Reactions pushed during a HoldStack wait; only the top (most recent) one survives when the
    /// wait ends.
    /// </summary>
    Stack<Tuple<Reactions, GameEntity>> _triggerReactionStack = new Stack<Tuple<Reactions, GameEntity>>();
    Tuple<Reactions, GameEntity> _currentReaction;

    /// <summary>
    /// Recent direct reactions by this crew member; Wait trims it so it holds at most
    /// _personalTriggeredReactionHistory (5) entries after each enqueue.
    /// </summary>
    Queue<Reactions> _myLastReactions = new Queue<Reactions>();
    /// <summary>
    /// Recent memorable passive reactions, capped at 3; these are excluded from the next weighted
    /// pick.
    /// </summary>
    Queue<Reactions> _myLastPassiveReactions = new Queue<Reactions>();

    static int _personalTriggeredReactionHistory = 5;
    static int _personalPassiveReactionHistory = 3;

    /// <summary>
    /// Shared across instances, so once any crew member announces a target, another crew member
    /// seeing the same entity stays silent until a different target is recorded.
    /// </summary>
    static GameEntity _lastTargetAcquired;

    /// <summary>
    /// Reusable buffer passed to GetDeadnautVisibilityGroups and then read by crew member key;
    /// static so every caller overwrites the same dictionary.
    /// </summary>
    static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();

    /// <summary>
    /// True while a HoldStack coroutine is waiting, so further reactions only push onto the stack
    /// instead of starting another coroutine.
    /// </summary>
    bool _holding;

    /// <summary>
    /// All six passive reactions start with equal weight 10; the per-instance modifiers below scale
    /// them.
    /// </summary>
    static Dictionary<Reactions, float> _passiveReactionBaseWeights = new Dictionary<Reactions, float>{
        {Reactions.CHECK_INTUTITION, 10f},
        {Reactions.HEALTH_CHECK_SELF, 10f},
        {Reactions.HEALTH_CHECK_OTHER, 10f},
        {Reactions.REACT_TO_GROUP, 10f},
        {Reactions.REFLECT_OWN_STABILITY, 10f},
        {Reactions.REFLECT_OTHER_STABILITY, 10f},
    };
    
    
    /// <summary>
    /// Only CHECK_INTUTITION is changed at run time (set to 1 + intuition/10 before each pick); for
    /// example intuition 20 gives 3, a weight of 30 against 10 for the rest.
    /// </summary>
    Dictionary<Reactions, float> _myPassiveReactionModifiers = new Dictionary<Reactions, float>{
        {Reactions.CHECK_INTUTITION, 1f},
        {Reactions.HEALTH_CHECK_SELF, 1f},
        {Reactions.HEALTH_CHECK_OTHER, 1f},
        {Reactions.REACT_TO_GROUP, 1f},
        {Reactions.REFLECT_OWN_STABILITY, 1f},
        {Reactions.REFLECT_OTHER_STABILITY, 1f},
    };

    /// <summary>
    /// Static timestamp of the last group relationship adjustment, so one adjustment runs per 5.5 s
    /// for the whole crew, whichever HeartBeat gets there first.
    /// </summary>
    static float relChangeMillisecondsAgo = 5000f;
    /// <summary>
    /// Static timestamp of the last enemy knowledge gain, used to hold back further discovery rolls
    /// for one second across all crew members.
    /// </summary>
    static float enemyDiscoverMillisecondsAgo = 1000f;

    static List<LocationGameModel> initialIntuitedLocations = new List<LocationGameModel>();

    /// <summary>
    /// Replaced wholesale by SetAdhocOrderGroup and emptied by ClearAdhocGroup.
    /// </summary>
    HashSet<DeadnautAgentGameEntity> adhocOrderGroup = new HashSet<DeadnautAgentGameEntity>();
    #endregion

    static int morphologiesCount = Enum.GetNames(typeof(AgentTemplate.Morphologies)).Length;
    /// <summary>
    /// One builder shared by every instance for GetBuffsText; it is reset with Length = 0 before
    /// each use rather than reallocated.
    /// </summary>
    static StringBuilder stringBuilder = new StringBuilder(128);

    /// <summary>
    /// Kills through the model with no cause recorded; the overload below also writes a death
    /// string.
    /// </summary>
    public void Kill(){
        this.GetGameModel<DeadnautAgentGameModel>().Kill();
    }

    /// <summary>
    /// Use this to kill dns with a cause and record of death
    /// </summary>
    public void Kill(ArtifactTemplateManager.DamageMethods method, GameEntity attacker, PartitionGameEntity partition){
        // Prefixes the death report with the campaign mission's discovery year, giving a string
        // like "[year] report text" in DeathStrings.
        var year = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission.DeadnautDiscoveryDate.Year;
        var deathReport = ChatterBox.GetDeathTextOnDeadnaut(method, attacker, partition);

        var model = this.GetGameModel<DeadnautAgentGameModel>();
        model.DeathStrings.Add($"[{year}] {deathReport}");
        model.Kill();
    }

    /// <summary>
    /// Deployment needs both a SUIT and a PRIMARY item; reason stays empty on success and holds the
    /// message on failure.
    /// </summary>
    public bool CanBeDeployed(out string reason){
        var model = this.GetGameModel<DeadnautAgentGameModel>();

        ArtifactGameModel primary;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out primary);
        ArtifactGameModel suit;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.SUIT, out suit);

        reason = string.Empty;

        if(primary != null && suit != null){
            return true;
        } else{
            // A missing suit reports the combined message whether or not a primary is equipped;
            // the primary-only message appears only when the suit is present.
            if(suit == null){
                reason = "Must equip suit and primary item";
            } else if (primary == null){
                reason = "Must equip primary item";
            }

            return false;
        }
    }

    #region ActionManager Stuff
    /// <summary>
    /// Get items the domain knows the right category, not nec. the ones its carrying
    /// </summary>
    public HashSet<ArtifactGameModel> GetKnownItemsForEquipSlot(ArtifactTemplateManager.EquipTypes equipType){
        // Reads the domain's knowledge of items per equip slot, not this crew member's inventory.
        var knownItemsCategories = DomainGameEntity.CurrentDomain.KnowledgeManager.GetKnownItemsInCategories();

        if(knownItemsCategories.ContainsKey(equipType)){
            return knownItemsCategories[equipType];
        }

        // A slot the domain knows nothing about yields an empty set rather than null, so callers
        // can iterate without checks.
        return new HashSet<ArtifactGameModel>();
    }

    /// <summary>
    /// Get items the domain knows it can attach to its inventory.
    /// </summary>
    public HashSet<ArtifactGameModel> GetKnownAttachableItemsForEquipSlot(ArtifactTemplateManager.EquipTypes equipType, bool filterOnOccupied = true){
        var model = this.GetGameModel<DeadnautAgentGameModel>();

        // STIM slots are exempt from the occupied check, so stims are still offered when the slot
        // already holds something; other occupied slots return nothing when filterOnOccupied is
        // true.
        if(filterOnOccupied && (equipType != ArtifactTemplateManager.EquipTypes.STIM) && !model.IsSlotFree(equipType)){
            return new HashSet<ArtifactGameModel>();
        }

        // Keeps only known items for which the model reports free attach points.
        return GetKnownItemsForEquipSlot(equipType).Where(
            item => model.AttachPointsAvailableForItem(item)
        ).ToHashSet();
    }
    #endregion

    /// <summary>
    /// The model is assigned before FinaliseGeneration so the finalising step can read this crew
    /// member's model.
    /// </summary>
    public void GenerateDeadnaut(DeadnautAgentGameModel deadnaut){
        AssignModel(deadnaut);
        FinaliseGeneration();
    }

    public static REL_STATUS GetRelationshipStatus(HashSet<DeadnautAgentGameEntity> grp){
        // Flattens every member's relationship scores, keeps only scores toward other members of
        // the same group, averages them and rounds up; for example 3, 4 and 4 average 3.67 and
        // become 4. The group needs at least one such score, since Average over an empty sequence
        // throws.
        float avg = Mathf.CeilToInt((float)grp.SelectMany(dnEntity => dnEntity.GetRelationships(), (dnEntity, relScore) => new { dnEntity, relScore }).Where(a => grp.Contains((DeadnautAgentGameEntity)a.relScore.Key)).Select(a => a.relScore.Value).Average());
        // After rounding up the average is a whole number, so 1–2 give LOW, 3 gives MED and 4 or
        // more give HIGH.
        return avg < 3 ? REL_STATUS.LOW : (avg >= 4) ? REL_STATUS.HIGH : REL_STATUS.MED;
    }

    /// <summary>
    /// Direct responses go out immediately, doing away with wait logic.
    /// </summary>
    public void TriggerDirectResponse(Reactions reaction, ArtifactTemplateManager.DamageCriticals crit, GameEntity entity, float durationInSeconds = -1f){
        // Crit buffs are applied only when a positive duration is given; the seconds are converted
        // to milliseconds for CombatBuff.
        if(reaction == Reactions.CRIT_ON_DN && durationInSeconds > 0f){
            var critDamage = new CombatBuff(this.GetGameModel<AgentGameModel>(), ChatterBox.GetCritBuffText(crit), -1, durationInSeconds*1000f, crit);
            this.GetGameModel<AgentGameModel>().TryApplyBuff(critDamage);
        } else if (reaction == Reactions.CRIT_FROM_DN_ON_THREAT){
            // Knockback crits on an enemy produce no spoken line; every other crit type gets a
            // commentary.
            if(crit != ArtifactTemplateManager.DamageCriticals.KNOCKBACK){
                Say(ChatterBox.GetCritOnEnemyText(crit, entity as EnemyAgentGameEntity));
            }
        }
    }

    /// <summary>
    /// Dead crew members ignore all reactions. OBJECTIVES_MET, DRAG_STARTED, ROOM_DECOMPRESSED and
    /// TAKING_DAMAGE_FROM_ROOM act at once; anything else goes through the stack and HoldStack.
    /// </summary>
    public void TriggerDirectResponse(Reactions reaction, GameEntity entity = null){
        if(IsDead){
            return;
        }

        if(reaction == Reactions.OBJECTIVES_MET){
            // OBJECTIVES_MET skips the stack and goes straight into DoDirectResponse, so it is
            // never collapsed by a later reaction.
            _currentReaction = new Tuple<Reactions, GameEntity>(reaction, entity);
            DoDirectResponse();
        } else if(reaction == Reactions.DRAG_STARTED) {
            
            Say(ChatType.GETTING_DRAGGED);
            // Half the time the dragged line is followed by a complaint. When both blade and
            // shield are missing, a second coin toss picks which one is mentioned.
            if(Coin.Toss()){
                if(GetBestMeleeWeapon() == null && !IsFieldedOrShielded()){
                    if(Coin.Toss()){
                        Say(ChatType.GETTING_DRAGGED_NO_BLADE);
                    } else {
                        Say(ChatType.GETTING_DRAGGED_NO_SHIELD);
                    }
                } else if(GetBestMeleeWeapon() == null){
                    Say(ChatType.GETTING_DRAGGED_NO_BLADE);
                } else if(!IsFieldedOrShielded()){
                    Say(ChatType.GETTING_DRAGGED_NO_SHIELD);
                }
            }
        } else if (reaction == Reactions.ROOM_DECOMPRESSED){
            Say(ChatType.ROOM_DECOMPRESSION);
        } else if (reaction == Reactions.TAKING_DAMAGE_FROM_ROOM){
            var model = this.GetGameModel<AgentGameModel>();

            //don't apply these if already got this buff, as it constantly ticks - 
            //no need to have them all stack up as they all come off at same time
            if(!model.Buffs.Any(b => b is TakingDamageBuff)){
                var takingDamageBuff = new TakingDamageBuff(model, "Taking damage from room", -1, 1000f);
                model.TryApplyBuff(takingDamageBuff);
            }
        } else {
            // Pushed rather than answered, so a burst of reactions within the hold window
            // collapses into one spoken response.
            _triggerReactionStack.Push(new Tuple<Reactions, GameEntity>(reaction, entity));

            if(!_holding){
                StartCoroutine(HoldStack(0.1f));
            }
        }
    }

    /// <summary>
    /// Waits wfs seconds, then answers only the most recently pushed reaction and discards the
    /// rest. For example, NEW_ROOM_DISCOVERED followed by TARGET_ACQUIRED within 0.1 s gives only
    /// the TARGET_ACQUIRED response.
    /// </summary>
    IEnumerator HoldStack(float wfs){
        _holding = true;

        yield return new WaitForSeconds(wfs);

        // Cleared before responding, so a reaction triggered during DoDirectResponse starts a
        // fresh hold instead of being lost.
        _holding = false;

        if(_triggerReactionStack.Any()){
            _currentReaction = _triggerReactionStack.Pop();
            _triggerReactionStack.Clear();
            DoDirectResponse();
        }
    }

    /// <summary>
    /// Test for direct responses to conditions.
    /// </summary>
    bool Wait(Reactions reaction)
    {
        // Elapsed time since any crew member's last direct reaction; every test below uses this
        // global figure, not this crew member's own timing.
        float msAgo = TimeManager.TimeInMilliseconds - _anyLastReactionMillisecondsAgo;
        bool wait = false;

        //player may order one dn adjacent to other
        //to pass on info, so some wait there, but wait needs to shorten if last by other fires in a while.
        if(reaction == _lastReaction){
            // Another crew member in the same partition gave this same reaction less than 2 s ago,
            // so this one stays quiet.
            if(_lastReactionBy != null && _lastReactionBy != this && _lastReactionBy.OccupiedPartitionIdentifier == OccupiedPartitionIdentifier && (msAgo < 2000f)){
                wait = true;
            }
            // The same reaction by anyone within the last second is suppressed regardless of who
            // or where.
            if((TimeManager.TimeInMilliseconds - _anyLastReactionMillisecondsAgo) < 1000f){
                wait = true;
            }
        }

        // A reaction already in this crew member's last five is suppressed if anyone reacted
        // within 3 s.
        if(_myLastReactions.Contains(reaction) && msAgo < 3000f){
            wait = true;
        }

        // History upkeep happens here, before DoDirectResponse enqueues. After 10 s of global
        // silence the history is wiped; otherwise a full queue drops its oldest entry so the next
        // enqueue keeps it at five.
        if(msAgo > 10000f){
            _myLastReactions.Clear();
        } else if (_myLastReactions.Count == _personalTriggeredReactionHistory){
            _myLastReactions.Dequeue();
        }

        return wait;
    }

    void DoDirectResponse(){
        var reaction = _currentReaction.First;
        var entity = _currentReaction.Second;

        // The objective line and hatch search run before the Wait test, so they happen even when
        // the later speech would be suppressed.
        if(reaction == Reactions.OBJECTIVES_MET){
            Say("Objective met. Now to find an escape hatch ");

            var model = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
            var hatches = TryFindHatches(model);

            if(hatches.Any()){
                // Picks the living crew member with the highest INTUITION bonus to announce the
                // hatches; each model must have an INTUITION entry in SkillBonuses for First to
                // succeed.
                var mostPerceptive = model.Deadnauts.Where(dn => !dn.Key.IsDead).OrderByDescending(
                    dn => dn.Key.SkillBonuses.First(
                        b => b.Key.label == Skills.INTUITION
                    ).Value
                ).First().Key;

                var mostPerceptiveEntity = EntityManager.ModelToEntity<DeadnautAgentGameEntity>(mostPerceptive);

                // One hatch is named on its own; several are joined as a list with an Oxford
                // comma, e.g. "A, B, and C".
                if(hatches.Count == 1){
                    mostPerceptiveEntity.Say($"We\'ll find another hatch in {hatches.First().FullName}");
                } else {
                    mostPerceptiveEntity.Say($"There are more hatches in {hatches.Select(r=>r.FullName).JoinAsString(",", "and", oxfordComma: true)}");
                }

                model.FlagRoomForHatch(hatches);
            }
        }

        // A suppressed reaction is not recorded, so it does not reset the global timers or enter
        // this crew member's history.
        if(Wait(reaction)){
            return;
        }

        // Recorded before speaking so that any reaction raised while speaking sees these
        // timestamps in Wait.
        _myLastReactions.Enqueue(reaction);
        _lastReaction = reaction;
        _anyLastReactionMillisecondsAgo = TimeManager.TimeInMilliseconds;
        _myLastReactionMillisecondsAgo = _anyLastReactionMillisecondsAgo;
        _lastReactionBy = this;

        switch (reaction){
            case Reactions.WATCHER_RESETS_SOMETHING:{
                Say(ChatType.WATCHER_RESET);
                break;
            }
            case Reactions.PORTAL_REVEALED:{
                Say(ChatType.SEEN_PORTAL);
                break;
            }
            case Reactions.ARTIFACT_REVEALED:{
                Say(ChatType.SEEN_ARTIFACT);
                break;
            }
            case Reactions.ATTACKER_DN_SEES_TELEPORT:{
                Say(ChatType.SEE_TELEPORT);
                break;
            }
            case Reactions.POWER_CHANGE_BOOST:{
                Say(ChatType.POWER_BOOST);
                Say(GetPowerChatType(true));
                break;
            }
            case Reactions.POWER_CHANGE_REDUCE:{
                Say(ChatType.POWER_REDUCE);
                Say(GetPowerChatType(false));
                break;
            }
            case Reactions.POWER_REPAIR: {
                Say(ChatType.POWER_REPAIRED);
                break;
            }
            // Order and arrival reactions are recorded for throttling but produce no speech.
            case Reactions.ORDER_RECEIVED:{
                break;
            }
            case Reactions.DESTINATION_REACHED:{
                break;
            }
            case Reactions.DOOR_CLOSED_TO_ROOM:{
                Say(ChatType.DOOR_CLOSED, entity.GameModel);
                break;
            }
            case Reactions.HACK_COMPLETE_ON_OBJECT:{
                // A hack target with no game model is reported as a placed firewall; one with a
                // model counts as a converted sentinel.
                if(entity.GameModel == null){
                    Say(ChatType.FIREWALL_PLACED);
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this.GetGameModel<AgentGameModel>(), StatTracker.Stats.FIREWALLS_PLACED, 1);
                } else {
                    Say(ChatType.HACK_COMPLETE, entity.GameModel);
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this.GetGameModel<AgentGameModel>(), StatTracker.Stats.SENTINELS_CONVERTED, 1);
                }
                
                break;
            }
            case Reactions.NEW_ROOM_DISCOVERED:{
                Say(ChatType.ROOM_DISCOVER, entity.GameModel);
                break;
            }
            case Reactions.TARGET_ACQUIRED:{
                if(entity is EnemyAgentGameEntity){
                    // Seeing an enemy also rolls for species knowledge at difficulty 1.5 (see
                    // TryDiscoverOnEnemy).
                    TryDiscoverOnEnemy(entity as EnemyAgentGameEntity, 1.5f);
                }

                // A new target is announced only on a roll of 6 on a d6, so roughly one new target
                // in six gets a line.
                if(_lastTargetAcquired == null || _lastTargetAcquired != entity){
                    _lastTargetAcquired = entity;
                    if(Dice.RollD6() == 6){
                        Say(ChatType.TARGET_ACQUIRED, entity.GameModel);
                    }
                }

                break;
            }
            case Reactions.TARGET_LOST:{
                if(entity is EnemyAgentGameEntity){
                    TryDiscoverOnEnemy(entity as EnemyAgentGameEntity, 1.5f);
                }
                break;
            }
            case Reactions.THREAT_DETECTED:{
                // Counts as a threat only for enemy agents, or sentinels whose hack state is still
                // NOT_FRIENDLY; a threat is always announced when new, unlike TARGET_ACQUIRED.
                if (entity is EnemyAgentGameEntity || (entity is SentinelGameEntity && entity.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.NOT_FRIENDLY)){
                    if(_lastTargetAcquired == null || _lastTargetAcquired != entity){
                        _lastTargetAcquired = entity;
                        
                        if(entity is EnemyAgentGameEntity){
                            TryDiscoverOnEnemy(entity as EnemyAgentGameEntity, 1.5f);
                        }

                        Say(ChatType.THREAT_DETECTED, entity.GameModel);
                    }
                }
                break;
            }
        }

        if(Singleton<DebugManager>.Instance.MiscDebugOptions.OutputReactionState){
            EnemyAgentGameModel agentModel = null;
            PartitionGameModel roomModel = null;
            ArtifactGameModel artifactModel = null;

            if(entity != null){
                var model = entity.GameModel;
                agentModel = model as EnemyAgentGameModel;
                roomModel = model as PartitionGameModel;
                artifactModel = model as ArtifactGameModel;
            }
        } 
    } 
    
    /// <summary>
    /// Averages relationship scores over every ordered pair of living crew members; with three crew
    /// members that is six scores. Each crew member's relationship dictionary must hold an entry
    /// for every other living crew member.
    /// </summary>
    public static float GetAverageRelationships(){
        var allDns = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(dn=>!dn.IsDead);

        int accrued = 0;
        int accDnCount = 0;

        foreach(var dn in allDns){
            foreach(var odn in allDns){
                if(dn != odn){
                    accrued += dn.GetRelationships()[odn];
                    accDnCount++;
                }
            }
        }

        // Fewer than two living crew members gives no pairs and a result of 0.
        return accDnCount == 0 ? 0f : (float)accrued / accDnCount;
    }

    /// <summary>
    /// Rebuilds the relationship buffs from scratch. Visibility sets are merged into groupings,
    /// every MultiSkillBuff on living crew members is ended, and then each grouping of two or more
    /// gets a boost, a penalty or nothing from its average mutual score.
    /// </summary>
    static bool DoProximityRelationshipGroupAdjustment(){
        LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict);
        var pooledList = new PooledList<HashSet<DeadnautAgentGameEntity>>(sharedVisDict.Values);
        var allGroupings = IEnumerableExtensions.MergeSetsAndUnion(pooledList);
        pooledList.Dispose();

        foreach(var dn in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(dn=>!dn.IsDead)){
            var model = dn.GetGameModel<AgentGameModel>();
            // Iterates a copy because EndBuff changes the Buffs collection being walked.
            foreach (var buff in model.Buffs.ToList()){
                if (buff is MultiSkillBuff){
                    model.EndBuff(buff);
                }
            }
        }

        bool appliedSomething = false;
        // Single crew members are skipped; only groupings of two or more get a shared buff.
        foreach (var var in allGroupings.Where(g=>g.Count > 1)){
            float sum = 0;
            float n = 0;

            foreach (var o in var){
                foreach(var i in var){
                    if(o != i){
                        var rels = o.GetRelationships();
                        int m;
                        // Only pairs with a recorded relationship count toward the average.
                        if (rels.TryGetValue(i, out m)){
                            sum += m;
                            n++;
                        }
                    }
                }
            }

            var avRelScore = (float)sum / (float)n;

            // Averages of 3.5 or more add ceil(avg − 3.5) to skills, e.g. 4.2 gives +1 and 5 gives
            // +2. Averages below 2.5 subtract, with floor(avg − 2.5) e.g. 2.0 giving −1 and 1.0
            // giving −2. Averages from 2.5 up to 3.5 get no buff.
            if(avRelScore >= 3.5f){
                foreach(var o in var){
                    var m = o.GetGameModel<AgentGameModel>();
                    var skillBoost = new MultiSkillBuff(m, "Cooperative group: skills boost", Mathf.CeilToInt(avRelScore - 3.5f), -1f, var);
                    var applied = m.TryApplyBuff(skillBoost);
                    // The method returns true if at least one buff application in any grouping
                    // succeeded.
                    if(!appliedSomething){
                        appliedSomething = applied;
                    }
                }
            } else if(avRelScore < 2.5f ){
                foreach(var o in var){
                    var m = o.GetGameModel<AgentGameModel>();
                    var skillPenalty = new MultiSkillBuff(m, "Uncooperative group: skill drop", Mathf.FloorToInt(avRelScore - 2.5f), -1f, var);
                    var applied = m.TryApplyBuff(skillPenalty);
                    if(!appliedSomething){
                        appliedSomething = applied;
                    }
                }
            }

        }

        return appliedSomething;
    }

    /// <summary>
    /// Rolls to learn about an enemy's species, using the species knowledge mirror held on the
    /// enemy's template.
    /// </summary>
    bool TryDiscoverOnEnemy(EnemyAgentGameEntity enemy, float difficulty){
        var agentModel = enemy.GetGameModel<EnemyAgentGameModel>();
        EnemySpeciesMirror knowledge = (EnemySpeciesMirror)agentModel.template.Knowledge;

        if(knowledge == null){
            throw new Exception("Cannot get enemy mirror; mirror null: " + agentModel.template.dbRef);            
        }

        // The first crew member to see an unnamed species learns its name with no roll and
        // announces it.
        if(knowledge.SpeciesName == null){
            knowledge.SetKnown(this, "SpeciesName");
            enemyDiscoverMillisecondsAgo = TimeManager.TimeInMilliseconds;
            this.Say($"Looks like a new species: {ChatterBox.MorphologyToName[agentModel.template.Morphology]}");
            return true;
        }

        // After any knowledge gain by any crew member, further rolls return false for one second.
        if(TimeManager.TimeInMilliseconds - enemyDiscoverMillisecondsAgo < 1000f)
        {
            return false;
        }

        // The INVESTIGATE bonus as a fraction, clamped so the chance never reaches 0 or exceeds
        // 0.95 before scaling.
        var invScore = Mathf.Clamp(GetActionBonus(ActionManager.ACTIONS.INVESTIGATE) / 100f, 0.01f, 0.95f);
        bool enemyHasMysteryBias = enemy.GetCombatAIProfile()[CharacteristicsManager.AgentCharacteristicDimensions.MYSTERY] == AgentTemplate.Biases.HIGH;
        // A high MYSTERY bias sets the modifier to 0.75 × difficulty, otherwise 1, and the
        // modifier is then multiplied by difficulty again.
        float diffMod = enemyHasMysteryBias ? difficulty*0.75f : 1f;
        
        //can tweak these for more chance of knowledge or lesser terms
        float otherBonus = 1f;
        
        var final = (invScore * otherBonus) * (diffMod * difficulty);        
        // The chance is invScore² × diffMod × difficulty. For example, bonus 40 and difficulty 1.5
        // with no mystery bias give 0.4 × 0.4 × 1.5 = 0.24; with mystery bias the modifier is
        // 1.125 and the chance is 0.27.
        float chance = invScore * final;
        float roll = UnityEngine.Random.Range(0f, 1f);

        bool acquired = false;
        if(chance > roll){
            // The line is spoken and the cooldown restarted whenever the roll passes; the return
            // value comes from SetKnownRandom.
            acquired = knowledge.SetKnownRandom(this);
            this.Say($"We've learned something about the {ChatterBox.MorphologyToName[agentModel.template.Morphology]}s");
            enemyDiscoverMillisecondsAgo = TimeManager.TimeInMilliseconds;
        }

        return acquired;
    }

    /// <summary>
    /// Expires buffs, runs the group relationship adjustment at most once per 5.5 s across all
    /// crew, then tries a passive remark.
    /// </summary>
    public void HeartBeat(){
        this.GetGameModel<AgentGameModel>().TryEndBuffs(false);

        if (TimeManager.TimeInMilliseconds - relChangeMillisecondsAgo > 5500f) {
            DoProximityRelationshipGroupAdjustment();
            
            relChangeMillisecondsAgo = TimeManager.TimeInMilliseconds;
        }

        TryTriggerPassiveResponse();
    }

    /// <summary>
    /// Reveals unexplored rooms from the crew's combined intuition. The sum over living crew is
    /// divided by 100 and then by 10 for a per-room chance; for example, a total of 150 gives 0.15
    /// per room, about 3 of 20 rooms. The revealed rooms are the ones with the shortest path from
    /// the mission origin.
    /// </summary>
    void TryLocationIntuition(){
        var locModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        locModel.HasBeenIntuited = true;

        int intScore = locModel.Deadnauts.Where(dn => !dn.Key.IsDead).Sum(d => d.Key.SkillBonuses.First(b => b.Key.label == Skills.INTUITION).Value);
        var intPc = intScore/100f;
        float intPcPerCell = intPc * 0.1f;

        // Only unexplored, accessible, non-corridor partitions are candidates.
        var unintPartitions = LocationGameEntity.CurrentLocation.Partitions.Where(p => p.Value.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored && !p.Value.IsCorridor && p.Value.IsAccessible);
        int intuitedCount = 0;
        for(int i = 0; i < unintPartitions.Count(); i++){
            if(UnityEngine.Random.Range(0f, 1f) < intPcPerCell){
                intuitedCount++;
            }
        }

        // Leaves out the mission origin and rooms with no path from it, orders the rest by the
        // step count of their shortest path, and marks the first intuitedCount as explored.
        foreach (var r in unintPartitions.Select(room => new { room, roomModel = room.Value.GetGameModel<PartitionGameModel>() }).Where(a => a.roomModel != locModel.MissionOrigin).Select(a => new { a, paths = locModel.GetPathsBetweenPartitions(locModel.MissionOrigin, a.roomModel, false) }).Where(a => a.paths.Count > 0).Select(a => new { a, shortestPath = a.paths.OrderBy(path => path.Count).First().Count }).OrderBy(a => a.shortestPath).Select(a => a.a.a.room.Value).Take(intuitedCount)){
            r.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
        }

        if(intuitedCount > 0){
            LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Deadnauts.Where(d => !d.Key.IsDead).OrderByDescending(d => d.Key.SkillBonuses.First(b => b.Key.label == Skills.INTUITION).Value).First();
            Say("I'm sensing some nearby rooms");
        }

    }

    /// <summary>
    /// Passive remarks wait for quiet. Any combat record within 15 s, or an antagonism event, stops
    /// them, as does less than 15 s since this crew member's last reaction or since anyone's last
    /// passive reaction.
    /// </summary>
    void TryTriggerPassiveResponse(){
        if(CombatEvents(15000f)){
            return;
        }

        if(AntagonismManager.DoAntagonism(this, false)){
            return;
        }

        var msAgo = TimeManager.TimeInMilliseconds - _myLastReactionMillisecondsAgo;
        if (msAgo < 15000f || TimeManager.TimeInMilliseconds - _anyPassiveReactionMillisecondsAgo < 15000f){
            return;
        }

        // Timers are set before the pick, so the cooldown is used up even when the chosen reaction
        // ends up saying nothing.
        _myLastReactionMillisecondsAgo = TimeManager.TimeInMilliseconds;
        _anyPassiveReactionMillisecondsAgo = _myLastReactionMillisecondsAgo;


        // After a minute without reacting the personal passive history is forgotten; otherwise a
        // full history drops its oldest entry. At most three of the six reactions are therefore
        // excluded, and the weighted pick always has candidates.
        if(msAgo > 60000f){
            _myLastPassiveReactions.Clear();
        } else if (_myLastPassiveReactions.Count == _personalPassiveReactionHistory){
            _myLastPassiveReactions.Dequeue();
        }

        _myPassiveReactionModifiers[Reactions.CHECK_INTUTITION] = 1f + this.GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.INTUITION).Value/10f;

        // Recent memorable reactions are left out, and the rest are picked at random weighted by
        // base weight × this crew member's modifier.
        var r = _passiveReactionBaseWeights.Where(kvp => !_myLastPassiveReactions.Contains(kvp.Key)).RandomElementByWeight(kvp => kvp.Value * _myPassiveReactionModifiers[kvp.Key]).Key;

        var didSomethingMemorable = false;

        switch (r){
            case Reactions.CHECK_INTUTITION:{
                didSomethingMemorable = SenseManager.TrySense(this);
                break;
            }
            case Reactions.HEALTH_CHECK_SELF:{
                var healthCheck = ChatterBox.GetHealthAsQualifier(HealthAsPercentage);

                // NONE means health needs no comment; LOW gives the near-death line and MED the
                // low-health line.
                if(healthCheck == RelativeDescriptionQualifiers.NONE){
                    break;
                } else if (healthCheck == RelativeDescriptionQualifiers.LOW){
                    Say(ChatType.SELF_HEALTH_REPORT_NEAR_DEATH);
                } else if (healthCheck == RelativeDescriptionQualifiers.MED){
                    Say(ChatType.SELF_HEALTH_REPORT_LOW);
                }

                didSomethingMemorable = true;

                break;
            }
            case Reactions.HEALTH_CHECK_OTHER:{
                // Refreshes the shared visibility buffer and reads the set of crew members this
                // one can see.
                LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict);

                var seenDns = sharedVisDict[this];

                if(seenDns.Where(o => !o.IsDead && o.GameModel != null).Any()){
                    var chosenDn = seenDns.Random();
                    var healthCheck = ChatterBox.GetHealthAsQualifier(chosenDn.HealthAsPercentage);
                    if(healthCheck == RelativeDescriptionQualifiers.NONE){
                        break;
                    }else if (healthCheck == RelativeDescriptionQualifiers.LOW){
                        Say(ChatType.OTHER_HEALTH_REPORT_NEAR_DEATH, chosenDn.GameModel);
                    } else if (healthCheck == RelativeDescriptionQualifiers.MED){
                        Say(ChatType.OTHER_HEALTH_REPORT_LOW, chosenDn.GameModel);
                    }

                    didSomethingMemorable = true;
                }

                break;
            }
            case Reactions.REACT_TO_GROUP:{
                break;
            }
            case Reactions.REFLECT_OWN_STABILITY:{

                // Only stability below 0.4 prompts a remark. A random situational factor whose
                // environment value differs from the preference is chosen, and the sign of its
                // environment value picks positive or negative wording.
                if(GetStability() < 0.4f){
                    var model = this.GetGameModel<AgentGameModel>();
                    model.UpdateSituationalFactors();

                    var c = model.SituationEnvironment.Where(kvp => kvp.Value - model.SituationPreference[kvp.Key] != 0).Random();
                    var pos = c.Value > 0;

                    var chatType = ChatterBox.MatchSituationToChatType(c.Key, pos, true);

                    // A null chat type means no line matches that factor, and the reaction is not
                    // counted as memorable.
                    if(chatType != null){
                        Say(chatType.Value);
                        didSomethingMemorable = true;
                    }
                }
                
                break;
            }
            case Reactions.REFLECT_OTHER_STABILITY:{
                LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict);

                var seenDns = sharedVisDict[this];

                // Picks one visible, living crew member whose stability is below 0.4, and comments
                // on one of their mismatched situational factors.
                var chosenDn = seenDns.Where(o => !o.IsDead && o.GameModel != null && o.GetStability() < 0.4f).Random();

                if(chosenDn != null){
                    var model = chosenDn.GetGameModel<AgentGameModel>();
                    var c = model.SituationEnvironment.Where(kvp => kvp.Value - model.SituationPreference[kvp.Key] != 0).Random();
                    var pos = c.Value > 0;

                    var chatType = ChatterBox.MatchSituationToChatType(c.Key, pos, false);
                    
                    if(chatType != null){
                        Say(chatType.Value, chosenDn.GameModel);
                        didSomethingMemorable = true;
                    }
                }

                break;
            }
        }

        // Only reactions that actually said or sensed something enter the history, so a check that
        // found nothing can be picked again next time.
        if(didSomethingMemorable){
            _myLastPassiveReactions.Enqueue(r);
        }

    }

    /// <summary>
    /// Stability under 20 reads as distressed, under 60 as neutral, and anything higher as calm.
    /// </summary>
    ChatTones GetStabilityAsChatTone(){
        float stab = GetStability();
        if(stab < 20f){
            return ChatTones.DISTRESSED;
        } else if (stab < 60f){
            return ChatTones.NEUTRAL;
        } else {
            return ChatTones.CALM;
        }
    }

    /// <summary>
    /// Set by every Say and cleared by AcceptChat, letting a caller detect that speech happened
    /// since its last check.
    /// </summary>
    bool chatted;

    /// <summary>
    /// When the audio signal is below 0.3 the line is garbled in place, so the display, chat log
    /// and transcript all get the garbled text. The transcript line has the form "Speaker Name:
    /// text".
    /// </summary>
    public void Say(ChatEntry chatEntry){
        var signal = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Audio);
        if(signal < 0.3f){
            chatEntry.Chatter = TextGenerator.Garbler.Garble(chatEntry.Chatter, signal);
        }
        
        AgentConversation.DoImmediateChatter(this, chatEntry.Chatter);
        
        chatted = true;
        LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission.ChatLog.Add(chatEntry);
        var chatterString = chatEntry.Speaker.FullName + ": " + chatEntry.Chatter;
        LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission.Transcript.Add(chatterString);
    }

    /// <summary>
    /// Prefer other method of setting a ChatEntry with Game Models directly
    /// </summary>
    public void Say(string line){
        // Wraps a literal line in a ChatEntry stamped with wall-clock time; the typed overload
        // below also sets tone and referenced models.
        var chatEntry = new ChatEntry(this.GetGameModel<AgentGameModel>(), System.DateTime.Now);
        chatEntry.Chatter = line;
        Say(chatEntry);
    }

    public void Say(ChatType chatType, GameModel model = null, GameModel secondaryModel = null){
        var chatEntry = new ChatEntry(this.GetGameModel<AgentGameModel>(), System.DateTime.Now);
        chatEntry.ChatType = chatType;
        chatEntry.ChatTone = GetStabilityAsChatTone();

        // Each model goes into exactly one list. Because of the else-if order, an alien model
        // caught by the AlienAgentGameModel test never reaches the general agent list.
        if(model != null){
            if(model is ArtifactGameModel){
                chatEntry.ItemsPrimary.Add(model as ArtifactGameModel);
            } else if(model is PartitionGameModel){
                chatEntry.PartitionsPrimary.Add(model as PartitionGameModel);
            } else if(model is AlienAgentGameModel){
                chatEntry.OthersPrimaryAliens.Add(model as AlienAgentGameModel);
            } else if(model is AgentGameModel){
                chatEntry.OthersPrimary.Add(model as AgentGameModel);
            }
        }

        // Only agent models are accepted as the secondary reference; any other secondary model is
        // ignored.
        if(secondaryModel is AgentGameModel){
            chatEntry.OthersSecondary.Add(secondaryModel as AgentGameModel);
        }

        // ChatterBox fills the entry's text from its type, tone and models before it is spoken and
        // logged.
        Singleton<RootTemplateManager>.Instance.agents.ChatterBox.SetChatText(chatEntry);

        Say(chatEntry);
    }

    #region Boons and Hives
    /// <summary>
    /// Hatch candidates are accessible rooms not already marked as hatch rooms, each weighted by
    /// the absolute y of its centre, so rooms far from y = 0 are favoured and a room at y = 0 has
    /// no weight.
    /// </summary>
    public static List<PartitionGameModel> TryFindHatches(LocationGameModel locModel){
        var roomsByDist = locModel.PartitionsAccessibleRoomsOnly.Where(p => !locModel.HatchRooms.Contains(p)).Select(p => new { p, yDist = Mathf.Abs(p.centrePoint.y) }).OrderByDescending(a => a.yDist).Select(a => new { partition = a.p, yDist = a.yDist }).ToDictionary(a => a.partition, a => a.yDist);
        
        // The per-room chance is the total intuition of living crew / 100, clamped to 0.05–0.95,
        // then × 0.2, giving 0.01–0.19. For example, a total of 200 clamps to 0.95 and gives 0.19.
        var locIntScore = locModel.Deadnauts.Where(dn => !dn.Key.IsDead).Sum(
            dnPair => dnPair.Key.SkillBonuses.First(
                b => b.Key.label == Skills.INTUITION
            ).Value
        )/100f;

        locIntScore = Mathf.Clamp(locIntScore, 0.05f, 0.95f);
        //the rarity of hatches
        var bonus = 0.2f;

        locIntScore = locIntScore * bonus;

        var found = new List<PartitionGameModel>();
        
        // One roll per remaining room; each hit draws a weighted room and removes it, so no room
        // is found twice. The loop bound shrinks as rooms are removed.
        for(var i = 0; i < roomsByDist.Count; i++){
            if(locIntScore > UnityEngine.Random.Range(0f, 1f)){
                var chosenRoom = roomsByDist.RandomElementByWeight(p => p.Value).Key;
                found.Add(chosenRoom);
                roomsByDist.Remove(chosenRoom);
            }
        }
        
        return found;
    }
    #endregion

    #region Combat Commentaries
    /// <summary>
    /// True when any encounter log record's GetTimeSpanSinceStart is under the given window.
    /// </summary>
    bool CombatEvents(float withinMillisecondsAgo){
        return Combat.Encounter.Log.Records.Any(r => r.GetTimeSpanSinceStart().TotalMilliseconds < withinMillisecondsAgo);
    }

    /// <summary>
    /// A boost names the factor with the highest value. A reduction picks at random among factors
    /// above the minimum or at the maximum, so when all are equal every factor qualifies. Any
    /// factor not listed maps to the SECURITY line.
    /// </summary>
    ChatType GetPowerChatType(bool onBoost){
        var locModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        if(onBoost) {
            var newFactor = locModel.PowerFactors.OrderByDescending(kvp => kvp.Value).First();
            switch(newFactor.Key){
                case PlacesTemplateManager.PowerFactors.ATMOSPHERE:
                    return ChatType.HIGH_ATMOS;
                case PlacesTemplateManager.PowerFactors.LIGHTS:
                    return ChatType.HIGH_LIGHTS;
                case PlacesTemplateManager.PowerFactors.RESERVE:
                    return ChatType.HIGH_RESERVE;
                default:
                    return ChatType.HIGH_SECURITY;
            }
        } else {
            var maxFactor = locModel.PowerFactors.Values.Max();
            var minFactor = locModel.PowerFactors.Values.Min();
            var affectedFactor = locModel.PowerFactors.Where(kvp => kvp.Value > minFactor || kvp.Value == maxFactor).Random();
    
            switch(affectedFactor.Key){
                case PlacesTemplateManager.PowerFactors.ATMOSPHERE:
                    return ChatType.LOW_ATMOS;
                case PlacesTemplateManager.PowerFactors.LIGHTS:
                    return ChatType.LOW_LIGHTS;
                case PlacesTemplateManager.PowerFactors.RESERVE:
                    return ChatType.LOW_RESERVE;
                default:
                    return ChatType.LOW_SECURITY;
            }
        }
    }
    #endregion

    #region Cinema Dead Commentaries
    /// <summary>
    /// Set once by MarkAsCinemaDead; nothing here clears it.
    /// </summary>
    bool cinemaDead;
    public bool IsCinemaDead => cinemaDead;
    public void MarkAsCinemaDead() => cinemaDead = true;

    #endregion

    #region GameEntity protocol
    /// <summary>
    /// The crew member is always visible. It scans for nine entity types, reacts to enemy agents
    /// and sentinels, and runs recharge, passive-response, ping and environment-damage activities.
    /// Each activity is added with UniqueAndOverwrite.
    /// </summary>
    protected override void OnAgentStart(){
        VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible;

        var scanActivity = new ScanForGameEntitiesActivity(useDetectionProfiles: true);
        scanActivity.AddScannableGameEntity<EnemyAgentGameEntity>(-1);
        scanActivity.AddScannableGameEntity<DoorGameEntity>(-1);
        scanActivity.AddScannableGameEntity<ArtifactGameEntity>(-1);
        scanActivity.AddScannableGameEntity<AlienAgentGameEntity>(-1);
        scanActivity.AddScannableGameEntity<SentinelGameEntity>(-1);
        scanActivity.AddScannableGameEntity<PortalGameEntity>(-1);
        scanActivity.AddScannableGameEntity<MysteriousArtifactGameEntity>(-1);
        scanActivity.AddScannableGameEntity<DeadnautAgentGameEntity>(-1);
        scanActivity.AddScannableGameEntity<PowerControllerGameEntity>(-1);

        Activities.Add(scanActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

        var reactActivity = new ReactToEnemiesActivity();
        reactActivity.AddEnemyType<EnemyAgentGameEntity>();
        reactActivity.AddEnemyType<SentinelGameEntity>();
        Activities.Add(reactActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

        var suitRechargeActivity = new SuitRechargeActivity();
        Activities.Add(suitRechargeActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

        var passClock = new DeadnautPassiveResponseActivity();
        Activities.Add(passClock, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

        var ping = new PassivePingActivity();
        Activities.Add(ping, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

        var envDam = new AgentEnvironmentDamageActivity();
        Activities.Add(envDam, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
    }

    public void SetAdhocOrderGroup(IEnumerable<DeadnautAgentGameEntity> group){
        // Copies the given sequence into a new set, so later changes to the caller's collection do
        // not affect the group.
        adhocOrderGroup = new HashSet<DeadnautAgentGameEntity>(group);
    }

    public void ClearAdhocGroup(){
        adhocOrderGroup.Clear();
    }

    /// <summary>
    /// Returns true once for each run of speech since the last call, then resets.
    /// </summary>
    public bool AcceptChat(){
        if(!chatted){
            return false;
        }

        chatted = false;
        return true;
    }

    /// <summary>
    /// Chooses the crew member with the highest GetActionBonus for the action. For HACK, crew
    /// members without an active hack item are excluded unless ignoreNeededItem is set.
    /// OrderByDescending is stable, so ties go to the earlier list entry. Returns false for an
    /// empty list or when nobody qualifies.
    /// </summary>
    public static bool GetBestDeadnautForAction(IList<DeadnautAgentGameEntity> deadnauts, ActionManager.ACTIONS action, out DeadnautAgentGameEntity deadnaut, bool ignoreNeededItem = false){
        deadnaut = null;

        if(deadnauts.Count == 0){
            return false;
        }

        Func<DeadnautAgentGameEntity, bool> canAct = dn => true;

        if(!ignoreNeededItem && action == ActionManager.ACTIONS.HACK){
            canAct = dn => dn.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK) != null;
        }

        var ranked = deadnauts.Where(canAct).OrderByDescending(dn => dn.GetActionBonus(action)).ToList();
        deadnaut = ranked.FirstOrDefault();

        return deadnaut != null;
    }

    protected override void FinaliseEntityGeneration(){
        var uio = GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
        var dnModel = this.GetGameModel<DeadnautAgentGameModel>();

        // With no texture and no saved file name, an unused portrait is assigned and saved, and
        // the returned file name is stored on the model.
        if(uio.LinkedPortraitTexture == null && string.IsNullOrEmpty(dnModel.PortraitFileName)){
            uio.AssignPortraitTexture(CharacterGenerationWorldControl.GetUnusedPortraitForDeadnaut(this), new Vector4(1f, 1f, 0f, 0f));

            bool overwritten = false;
            dnModel.PortraitFileName = UserResourcesManager.SaveResource(uio.LinkedPortraitTexture, out overwritten);
        } else if(!string.IsNullOrEmpty(dnModel.PortraitFileName)){
            string pName = string.Empty;
            var pOffset = new Vector4(1f, 1f, 0f, 0f);
            // A stored file name encodes both the resource name and a texture offset; both are
            // parsed before loading.
            CharacterGenerationGameState.ParsePortraitFilename(dnModel.PortraitFileName, out pName, out pOffset);

            Texture2D t;

            // If the saved portrait can no longer be loaded, a fresh unused portrait replaces it
            // and the model's file name is updated.
            if(!UserResourcesManager.LoadResource(pName, out t)){
                uio.AssignPortraitTexture(CharacterGenerationWorldControl.GetUnusedPortraitForDeadnaut(this), new Vector4(1f, 1f, 0f, 0f));

                bool overwritten = false;
                dnModel.PortraitFileName = UserResourcesManager.SaveResource(uio.LinkedPortraitTexture, out overwritten);
            } else {
                uio.AssignPortraitTexture(t, pOffset);
            }
        }

        // The entity stays hidden and inactive after generation; AddDeadnautsToLocation shows and
        // activates it when the mission starts.
        gameObject.hideFlags = HideFlags.HideInHierarchy;
        gameObject.SetActive(false);
    }

    public string GetBuffsText(){
        var buffs = this.GetGameModel<DeadnautAgentGameModel>().Buffs;

        // No buffs gives a fixed message; otherwise descriptions are joined with ", ".
        if(buffs.Count == 0){
            return "No anomalous readings";
        } else {
            stringBuilder.Length = 0;

            for (int i = 0; i < buffs.Count; i++)
            {
                stringBuilder.Append(buffs[i].GetDescription());

                if (i < buffs.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Only a Primary action with an equipped field item and an agent target does anything;
    /// ORDER_RECEIVED fires only when a field was started or retargeted.
    /// </summary>
    public void DoActionOnTarget(GameEntity target, ActionTypes actionType){
        var didSomething = false;

        switch (actionType){
            case ActionTypes.Primary:{
                var primaryItem = GetEquippedField();
                if(primaryItem != null){
                    var agent = target as AgentGameEntity;

                    if(agent != null){
                        var fieldsActivity = Activities.GetPerformingActivity<CastFieldsActivity>();

                        didSomething = true;

                        // Targeting oneself while fields are active cancels them and does not
                        // count as an order; otherwise a new fields activity is started or the
                        // existing one is pointed at the new target.
                        if(agent == this && fieldsActivity != null){
                            fieldsActivity.CancelAllFields(false);
                            didSomething = false;
                        } else if (fieldsActivity == null){
                            fieldsActivity = new CastFieldsActivity(agent);
                            Activities.Add(fieldsActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
                        } else {
                            fieldsActivity.UpdateFieldTarget(agent);
                        }
                    }
                }
                break;
            }
            case ActionTypes.Secondary:
            case ActionTypes.Passive:
            default:{
                break;
            }
        }

        if(didSomething){
            TriggerDirectResponse(Reactions.ORDER_RECEIVED);
        }
    }

    public bool TryGetSurname(out string surname){

        // Returns false with a null surname when no agent model is assigned.
        if(this.GetGameModel<AgentGameModel>() != null){
            surname = Surname;
            return true;
        }

        surname = null;
        return false;
    }

    protected override void OnAgentDeath(){
        // The death record uses the method and attacker stored by the last ApplyAttackEffects. It
        // is written before the entity is recycled, while the model and partition are still
        // reachable.
        Kill(lastDamageMethodFromHit, lastAttackerFromHit as GameEntity, OccupiedPartition);

        LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().PlayAgentDeathAnimation(this);

        UserInterfaceManager.UnselectGameObject(gameObject);

        if(Activities != null){
            Activities.Clear();
        }

        Recycle(forceDestroyEntity: false);
    }

    /// <summary>
    /// Used after loading a dead crew member: health is zeroed and the entity recycled with no
    /// death record, animation or deselection.
    /// </summary>
    public void KillPostLoad(){
        currentHealth = 0f;
        Recycle(forceDestroyEntity: false);
    }
    #endregion

    #region Combat and related items
    /// <summary>
    /// New crew members shoot first until SetReactionRule or CurrentAttackReactionRule changes it.
    /// </summary>
    Combat.AttackerReactionRules reactionRule = Combat.AttackerReactionRules.ShootFirst;

    Combat.Attack ICombatAttacker.GetAttack(){
        // A blast weapon takes precedence and skips the sidearm logic below.
        if(HasBlastWeapon()){
            return CreateAttackForAgent(true, false);
        }

        var primary = GetEquippedWeapon();
        var sidearm = GetEquippedSidearm();
        var melee = GetBestMeleeWeapon();

        var useSidearm = false;

        // Falls back to the sidearm only when it is a separate item from both the primary and the
        // melee weapon and the primary cannot be powered right now; checkOnly tests power without
        // spending it.
        if(sidearm != null && primary != null && primary != sidearm && sidearm != melee){
            //check it will actually fire
            if(!UsePowerForItem(primary, checkOnly: true)){
                useSidearm = true;
            }
        }

        return CreateAttackForAgent(useSidearm, false);
    }

    Combat.Attack ICombatAttacker.GetCloseCombatAttack(){
        return CreateAttackForAgent(false, true);
    }

    bool ICombatAttacker.HasLineOfSight(ICombatTarget target){
        return CanAgentSeeEntity(target as GameEntity);
    }

    bool ICombatAttacker.IsInRange(ICombatTarget target, out float distance){
        return DoAgentAttackRangeCheck(target, out distance);
    }

    float ICombatAttacker.GetThreatAssessment(ICombatTarget target){
        var me = (ICombatAttacker)this;
        // The score is distance × target health; for example, 10 units away at 50 health scores
        // 500.
        var distance = Vector3.Distance(me.Position, target.Position);
        var health = target.Health;

        return distance * health;
    }

    HashSet<ICombatAttacker> attackers = new HashSet<ICombatAttacker>();

    IEnumerable<ICombatAttacker> ICombatTarget.Attackers{
        get{
            return attackers;
        }
    }

    void ICombatTarget.AddAttacker(ICombatAttacker attacker){
        attackers.Add(attacker);
    }

    void ICombatTarget.RemoveAttacker(ICombatAttacker attacker){
        attackers.Remove(attacker);
    }

    Combat.Defence ICombatTarget.GetDefence(){
        return CreateDefenceForAgent();
    }

    void ICombatTarget.TakeDamage(float damage){
        var uio = this.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
        uio.DoFlashSpecialEffect(Color.white);

        DoAgentTakeDamage(damage);
    }

    ArtifactTemplateManager.DamageMethods lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.MELEE;
    ICombatAttacker lastAttackerFromHit = null;

    void ICombatTarget.ApplyAttackEffects(Combat.Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Combat.Projectile projectile)
    {
        // Records how the last hit was dealt for the death report. It starts from MELEE, prefers
        // the first model-penetration damage method when the attack carries separate model data,
        // and otherwise goes by the attack's class.
        lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.MELEE;

        if (attack != null)
        {
            if (attack.HasSeparateModelAttackData && attack.ModelPenetrations != null && attack.ModelPenetrations.Count > 0)
            {
                lastDamageMethodFromHit = attack.ModelPenetrations.First().Key;
            } else if(attack is Combat.MeleeAttack){
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.MELEE;
            } else if (attack is Combat.BallisticAttack){
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.BALLISTIC;
            } else if (attack is Combat.BeamAttack){
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.BEAM;
            } else if (attack is Combat.BlastAttack){
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.BLAST;
            }
        }

        // The attacker is known only when a projectile carries it; a hit without a projectile
        // leaves it null.
        lastAttackerFromHit = null;

        if (projectile != null){
            lastAttackerFromHit = projectile.Attacker;
        }

        DoAgentApplyAttackEffects(attack, effects, projectile);
    }

    float ICombatTarget.Health{
        get{
            return Health;
        }
    }

    bool ICombatTarget.DoHitCheck(Projectile projectile){
        return DoHitCheckOnAgent(projectile);
    }

    bool ICombatAttacker.IsValidAttacker{
        get{
            // A crew member can attack exactly when it is a valid target: alive, not destroyed and
            // still registered with the EntityManager.
            return ((ICombatTarget)this).IsValidTarget;
        }
    }

    bool ICombatTarget.IsValidTarget{
        get{
            if (IsNullOrDestroyed(this)){
                return false;
            } else if (IsDead){
                return false;
            } else if (!EntityManager.DoesEntityExist(this)){
                return false;
            } else {
                return true;
            }
        }
    }

    bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker){
        // Every attacker is treated as hostile, and every target as fine to attack.
        return true;
    }

    bool ICombatAttacker.IsSafeToAttack(ICombatTarget target){
        return true;
    }

    Vector3 ICombatAttacker.Position{
        get{
            return transform.position;
        }
    }

    bool ICombatAttacker.HasAttackChanged{
        get{
            return AttackHasChanged;
        }
    }

    Vector3 ICombatTarget.Position{
        get{
            return transform.position;
        }
    }

    void ICombatAttacker.AcceptAttackChange(){
        AttackHasChanged = false;
    }

    /// <summary>
    /// An attack is possible only when alive, when a weapon matches the attack, and when that
    /// weapon can currently be powered.
    /// </summary>
    bool ICombatAttacker.CanAttack(Combat.Attack attack)
    {
        if (IsDead)
        {
            return false;
        }

        var weapon = GetWeaponForAttack(attack);

        if(weapon == null){
            return false;
        }

        return UsePowerForItem(weapon, checkOnly: true);
    }

    void ICombatAttacker.OnPostAttack(Combat.Attack attack)
    {
        // Power is spent only after the attack resolves, matching the check-only test in
        // CanAttack.
        var weapon = GetWeaponForAttack(attack);

        if(weapon == null){
            return;
        }

        UsePowerForItem(weapon, checkOnly: false);

        PlaySoundEffectForAttack(this, attack);
    }

    bool ICombatAttacker.GetCurrentTarget(out Combat.ICombatTarget target){
        return GetCurrentCombatTarget(out target);
    }

    #endregion

    /// <summary>
    /// Only integers equal to one of the three listed rules change the setting; any other value
    /// leaves the current rule unchanged.
    /// </summary>
    public void SetReactionRule(int rule){
        switch (rule){
            case (int)Combat.AttackerReactionRules.Ignore:
                reactionRule = Combat.AttackerReactionRules.Ignore;
                break;
            case (int)Combat.AttackerReactionRules.ReturnFire:
                reactionRule = Combat.AttackerReactionRules.ReturnFire;
                break;
            case (int)Combat.AttackerReactionRules.ShootFirst:
                reactionRule = Combat.AttackerReactionRules.ShootFirst;
                break;
        }

        //DEBUG to make life easier in ED so as to not need a behaviorroot
        if(this is DeadnautAgentGameEntity){
            // Holding either Shift key copies the chosen rule to every crew member.
            if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
                foreach(var entity in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()){
                    entity.reactionRule = reactionRule;
                }
            }
        }
    }

    public Combat.AttackerReactionRules CurrentAttackReactionRule{
        get{
            return reactionRule;
        }
        set{
            reactionRule = value;
        }
    }

    /// <summary>
    /// Resets exploration so only the starting partition is explored, then places every crew member
    /// on a random free cell in it, activates it, registers it as a combat target and fills its
    /// power.
    /// </summary>
    public static void AddDeadnautsToLocation(LocationGameEntity location){

        var startingPartition = location.StartingPartition;

        foreach(var partEnt in location.Partitions.Values){
            if(partEnt != startingPartition){
                partEnt.SetExplorationState(PartitionGameEntity.ExplorationStates.Unexplored);
            } else {
                partEnt.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
            }
        }

        var validCellPoints = location.GetAvailableCellsInPartition(startingPartition).ToList();

        foreach(var dn in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()){
            dn.transform.parent = location.EntityAnchor.transform;

            var rndi = UnityEngine.Random.Range(0, validCellPoints.Count - 1);
            var pt = location.ModelToWorldPosition(validCellPoints[rndi]);            
            // The y coordinate comes from the entity anchor, so every crew member sits at the
            // anchor's height whatever the cell conversion returns.
            pt.y = location.EntityAnchor.transform.position.y;
            dn.transform.position = pt;
            dn.UpdateModelPosition(validCellPoints[rndi], location);
            // The used cell is removed so no two crew members are placed on the same cell.
            validCellPoints.RemoveAt(rndi);
            dn.gameObject.hideFlags = HideFlags.None;
            dn.gameObject.SetActive(true);

            EntityManager.RegisterCombatTarget(dn);

            dn.RefreshPowerState(withMaxPower: true);
        }
    }
}
