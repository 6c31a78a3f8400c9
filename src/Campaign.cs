/*
 * Builds a procedurally generated campaign: the constructor turns each location of the domain's
 * first sector into a Mission with a chain of event cards, enemy morphology weights,
 * category-specific threats, dead crew with logs and a randomly chosen objective. Data flows from
 * the CampaignTemplate (category, threat-vector weights, event deck) through SelectEventTemplates
 * and ProduceEventsForMission into each mission. AssignMorphologyWeights has to run before
 * SanityCheck, because the placement helpers and GetWoundDescription read those weights. The
 * missions are then sorted by Level and given chained discovery dates, and CurrentMission walks
 * that order to the first incomplete mission.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Campaign {
    
    public long dbRef = -1;
    /// <summary>
    /// Static, so it is rolled once per run and shared by every campaign: 200 + d6 years and d12
    /// months after the current date. The constructor gives this date to the lowest-level mission.
    /// </summary>
    public static DateTime GameStartDate = DateTime.Now.RandomDateYearsAndMonthsInFuture((200 + Dice.RollD6()), Dice.RollD12());
    /// <summary>
    /// Reads straight through to the template, so template must be set. The parameterless
    /// constructor leaves it null.
    /// </summary>
    public CampaignTemplateManager.CampaignCategories AssignedCategory {
        get
        {
            return template.category;
        }
    }
    public CampaignTemplate template;
    public string Name { get; set; }

    // all missions in this campaign
    public List<Mission> Missions = new List<Mission>();

    /// <summary>
    /// Index of the first mission, in list order, that is not complete. After construction the list
    /// is sorted by Level, so this is the lowest-level unfinished mission. An empty list also gives
    /// -1.
    /// </summary>
    public int CurrentMissionIndex {
        get {
            for (int i = 0; i < Missions.Count; i++) {
                if (!Missions[i].IsComplete) {
                    return i;
                }
            }
            // no missions are unassigned - campaign is over.
            return -1;
        }
    }
    /// <summary>
    /// Null once every mission is complete, so callers must check before use.
    /// </summary>
    public Mission CurrentMission {
        get {
            int missionIndex = CurrentMissionIndex;
            if (missionIndex >= 0) {
                return Missions[missionIndex];
            }
            return null;
        }
    }

    public ThreatVectors PrimaryThreatVector { get; set; }
    List<ThreatVectors> _secondaryThreatVectors;
    /// <summary>
    /// Built lazily on first read from the template's threat-vector keys minus the primary one,
    /// then cached. It therefore reflects PrimaryThreatVector at first access and needs template to
    /// be set by then.
    /// </summary>
    public List<ThreatVectors> SecondaryThreatVectors {
        get {
            if (_secondaryThreatVectors == null) {
                _secondaryThreatVectors = template.threatVectorWeights.Keys.Where(tv => tv != this.PrimaryThreatVector).ToList();
            }
            return _secondaryThreatVectors;
        }
    }

    /// <summary>
    /// Leaves template, PrimaryThreatVector and the mission list empty. Members that read template
    /// will fail until it is assigned.
    /// </summary>
    public Campaign() {

    }
    /// <summary>
    /// Creates one mission per location of the first sector, in reverse location order. Each
    /// mission gets a level, event chain, morphology weights, threats and an objective.
    /// singleLevelStart, when given, overrides every mission's level.
    /// </summary>
    public Campaign(DomainGameModel domain, CampaignTemplate template, int? singleLevelStart = null) {
        // The primary vector is drawn by weight before any event templates are chosen, because
        // SelectEventTemplates filters follow-up cards by it.
        PrimaryThreatVector = template.threatVectorWeights.RandomElementByWeight(kvp => kvp.Value).Key;
        this.template = template;
        Name = "Instanced campaign";
        bool LinearGen = false;
        var mission_list = domain.sectors.First().locations.Reverse().ToList();
        for (int i = 0; i < mission_list.Count; i++) {
            var loc = mission_list[i];
            // With LinearGen false, the level counts down from the list size. With 3 locations, i
            // = 0, 1, 2 gives levels 3, 2, 1.
            int missionnumber; 
            if (LinearGen) {
                missionnumber = i + 1;
            } else {
                missionnumber = (mission_list.Count) - i;
            }
            if (singleLevelStart != null) {
                missionnumber = singleLevelStart.Value;
            }
            // Only the first iteration skips the peripheral template. That iteration gets the
            // highest level, Count, unless singleLevelStart is set.
            bool isMultilevel = i > 0; // Initial mission is always single level

            PeripheralMissionTemplate peripheral = null;
            if (isMultilevel) {
                var possiblePeripherals = Singleton<RootTemplateManager>.Instance.campaigns.PeripheralMissionLookup.Values;
                // Only peripherals with a non-empty event deck are eligible, since
                // SelectEventTemplates takes its root card from that deck.
                peripheral = possiblePeripherals.Where(p => p.eventCardTemplateDeck.Any()).Random();
            }

            var eventTemplateDeck = SelectEventTemplates(peripheral);

            var mission = new Mission();
            mission.Campaign = this;
            mission.Location = loc;
            mission.Title = "A NEW MISSION";
            mission.Desc = "Some kind of mission briefing.";
            mission.Level = missionnumber;

            if (peripheral != null) {
                mission.PeripheralMissionType = peripheral.MissionType;
            }

            MissionBuilder.AddShipLogToBridge(mission.Location, null);

            // Historical dates chain in generation order. Each later mission starts 1–6 months
            // after the one generated before it.
            var mostRecentMission = Missions.LastOrDefault();
            if (mostRecentMission == null) {
                // the first mission's history starts a century or more ahead
                mission.HistoricalStartDate = DateTime.Now.RandomDateYearsAndMonthsInFuture(100 + Dice.RollD6(), Dice.RollD12());
            } else {
                // if not, then here's a month
                mission.HistoricalStartDate = mostRecentMission.HistoricalStartDate.RandomDateMonthsInFuture(Dice.RollD6());
            }

            // The event deck is built into events only after Location and HistoricalStartDate are
            // set, because each template receives the mission.
            OutputMissionFlow(eventTemplateDeck);
            mission.Events = ProduceEventsForMission(eventTemplateDeck, mission);

            // Weights must exist before SanityCheck, which places enemies and builds wound
            // descriptions from them.
            AssignMorphologyWeights(mission);
            SanityCheck(mission);

            Missions.Add(mission);
            // Each mission is registered with the current domain's knowledge manager and linked
            // back from its location.
            DomainGameEntity.CurrentDomain.KnowledgeManager.Register(mission);
            loc.CampaignMission = mission;


			// Randomly set purify and defeat threat missions
			if(Coin.Toss())
			{
				// The objective checks run after SanityCheck, so they see what was placed there.
				// Portals given spawn templates by PlacePortals select KillAllPortals. Controllers
				// switched off for diseased aliens can select Purify. The first matching branch
				// wins. On tails, or when nothing matches, the objective is RecoverShipLog.
				if (loc.ArtifactPositions.Values.Any(a => a.GetSpawnedAgentTemplates().Any()))
				{
					mission.KillAllPortals = true;
				}
				else if(loc.ArtifactPositions.Values.Any(a => a.GetControlledEnemies() != null))
				{
					mission.KillAllArtifacts = true;
				}
				else if (loc.GetPowerControllersAtPoints().Values.Any(pc => !pc.IsSystemFunctional()))
				{
					mission.Purify = true;
				}
				else if (loc.GetAllEnemiesOrStartMarkers().Count > 3)
				{
					mission.KillAllThreats = true;
				}
				else
				{
					mission.RecoverShipLog = true;
				}
			}
			else
			{
				mission.RecoverShipLog = true;
			}

        }

        // Sorting by Level makes list order match CurrentMissionIndex's walk. Missions[0] needs at
        // least one location, or the indexer throws.
        Missions = Missions.OrderBy(m => m.Level).ToList();
        Missions[0].DeadnautDiscoveryDate = GameStartDate;

        Debug.Log("Gamestart: " + GameStartDate);
        Debug.Log("Generating starting mission discovery date: " + Missions[0].DeadnautDiscoveryDate);
        for (int i = 1; i < Missions.Count; i++) {
            // Discovery dates chain in level order. Each mission is discovered 1–6 months after
            // the previous one, starting at GameStartDate.
            Missions[i].DeadnautDiscoveryDate = Missions[i - 1].DeadnautDiscoveryDate.RandomDateMonthsInFuture(Dice.RollD6());

            Debug.Log("Generating next mission discovery date: " + Missions[i].DeadnautDiscoveryDate);
        }
    }

    private void OutputMissionFlow(List<EventCardTemplate> selectedTemplates) {
        // Joins the chosen template type names with arrows. The resulting string is only held in a
        // local.
        var list = StringUtilities.JoinAsString(selectedTemplates.Select(t => t.GetType().ToString()), " -> ");
    }

    /// <summary>
    /// Assigns an event in sequence from the templates provided.
    /// </summary>
    /// <param name="eventTemplateDeck"></param>
    /// <param name="mission"></param>
    /// <returns></returns>
    private List<EventCard> ProduceEventsForMission(List<EventCardTemplate> eventTemplateDeck, Mission mission) {
        // Each template receives the event generated just before it. The first receives null, from
        // LastOrDefault on the empty list.
        var answer = new List<EventCard>();
        foreach (var template in eventTemplateDeck) {
            var newEvent = template.GenerateEvent(mission, answer.LastOrDefault());
            answer.Add(newEvent);
        }

        return answer;
    }
    public List<EventCardTemplate> SelectEventTemplates(PeripheralMissionTemplate peripheralTemplate) {
        var selectedTemplates = new List<EventCardTemplate>();

        // A peripheral mission uses its own deck. Otherwise the campaign template's deck is used.
        var templateSource = peripheralTemplate != null ? peripheralTemplate.eventCardTemplateDeck : template.eventCardTemplateDeck;

        // Get the root event (should only be one...)
        var rootEvents = templateSource.Where(e => e.FollowsFromEvents.Count == 0).ToHashSet();
        // Takes the first card with no predecessors. First throws if the deck has no such root.
        var currentCard = rootEvents.First();

        // Like building a circuit, following link from 1 card to the next, or buildling a direct acycyclic graph
        while (currentCard != null) {
            selectedTemplates.Add(currentCard);
            // Picks at random among cards that follow the current one and allow the primary threat
            // vector. The loop stops only when Random yields null, meaning no card qualifies. The
            // chain is therefore root, then one successor per step, until a dead end.
            currentCard = templateSource.Where(e => e.FollowsFromEvents.Contains(currentCard) && e.AllowableThreatVectors.Contains(PrimaryThreatVector)).Random();
        }

        return selectedTemplates;
    }
    /// <summary>
    /// Prepares the mission's location in a fixed order. It clears unsuitable artifacts, opens
    /// doors, places category threats, skews power and security, and leaves dead crew and logs.
    /// Later steps read what earlier ones placed.
    /// </summary>
    public void SanityCheck(Mission mission) {

        // Remove artifacts that don't make sense
        foreach (var pair in mission.Location.ArtifactPositions.ToList()) {
            // The artifact dictionary is enumerated through a ToList snapshot so RemoveArtifact
            // can change it during the loop.
            if (pair.Value.HasComponentProperty(typeof(StartMarkerProperty)) ||
                    pair.Value.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty))) {
                mission.Location.RemoveArtifact(pair.Value);
            }
        }

        mission.Location.OpenDoors();

        PlaceMissionCriticals(mission);

        // One random power factor is set to 90. On heads, a different factor is also set to 20.
        var powerFactor = mission.Location.PowerFactors.Random();

        MissionBuilder.AdjustPower(mission.Location, powerFactor.Key, 90);
        if (Coin.Toss()) {
            var otherPowerFactor = mission.Location.PowerFactors.Where(p => p.Key != powerFactor.Key).Random();
            MissionBuilder.AdjustPower(mission.Location, otherPowerFactor.Key, 20);
        }

        // Evaluated lazily at Any(), so it sees artifacts as they stand after
        // PlaceMissionCriticals, including the hatch-room removals done by PlaceSentinels.
        var enemyPartitions = mission.Location.ArtifactPositions.Where(kvp => kvp.Value.HasComponentProperty(typeof(OffensiveProperty), typeof(FurnitureProperty))).Select(s => mission.Location.PointsToPartitions[s.Key]);
        List<PlacesTemplateManager.SecurityFactors> remainingSecurityFactors;
        // SENTINEL_POWER is only a candidate when some partition holds an artifact with both
        // furniture and offensive properties.
        if (!enemyPartitions.Any())
        {
            remainingSecurityFactors = mission.Location.SecurityFactors.Keys.Where(factor => factor != PlacesTemplateManager.SecurityFactors.SENTINEL_POWER).ToList();
        }
        else
        {
            remainingSecurityFactors = mission.Location.SecurityFactors.Keys.ToList();
        }
        // Same pattern as power: one factor at 90, and on heads a second, different factor at 20.
        var firstFactor = remainingSecurityFactors.Random();
        MissionBuilder.AdjustSecurity(mission.Location, firstFactor, 90);
        if (Coin.Toss()) {
            var secondFactor = remainingSecurityFactors.Where(p => p != firstFactor).Random();
            MissionBuilder.AdjustSecurity(mission.Location, secondFactor, 20);
        }

        int corpses = 0;
        // Up to twice the number of accessible rooms, taken from the shuffled crew. With 6 rooms,
        // at most 12 crew are processed.
        foreach (var crewmember in mission.Location.Crew.Shuffle().Take(Mathf.CeilToInt(mission.Location.PartitionsAccessibleRoomsOnly.Count * 2))) {
            if (!crewmember.IsDead) {
                // Only living crew get a cause of death. Crew already dead keep theirs.
                crewmember.HowDied = GetWoundDescription(mission);
            }

            // Coroners discount, leave some unspecified crew dead
            if (Dice.RollD6() >= 5) {
                // This poor bastard got passed along the chain of command unclaimed
                if (MissionBuilder.PlaceCorpse(mission.Location, crewmember, false, true, false)) {
                    corpses++;
                }
            } else {
                if (MissionBuilder.PlaceCorpse(mission.Location, crewmember, true, true, false)) {
                    corpses++;
                }

                if (Coin.Toss()) {
                    // Half of the remaining crew open a log dated from the mission's historical
                    // start.
                    var log = crewmember.OpenCrewLog(mission.HistoricalStartDate);
                    if (Coin.Toss()) {
                        // A tidbit of knowledge about enemy spawning
                        log.LoadLogEvent(5, string.Empty, CrewLog.SECRETS.ENEMY_KNOWLEDGE);

                    } else {
                        // Dice.Roll(3) picks one of the three secrets with equal chance.
                        switch (Dice.Roll(3)) {
                            case 1:
                                // Super secret door code
                                log.LoadLogEvent(5, string.Empty, CrewLog.SECRETS.DOOR_CODE);
                                break;
                            case 2:
                                // Loot cache location
                                log.LoadLogEvent(5, string.Empty, CrewLog.SECRETS.KNOWLEDGE_CACHE);
                                break;
                            case 3:
                                // special layout knowledge
                                log.LoadLogEvent(5, string.Empty, CrewLog.SECRETS.LAYOUT_REVEAL);
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the weights from scratch. Each category unlocks morphologies by level: level 1 has
    /// only TYPE_A, and level 4 or above has all four.
    /// </summary>
    void AssignMorphologyWeights(Mission mission) {
        mission.MorphologyWeights.Clear();


        switch (this.AssignedCategory) {
            case CampaignTemplateManager.CampaignCategories.PORTAL:
                if (mission.Level > 0) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, 30);
                }
                if (mission.Level > 1) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, 15);
                }
                if (mission.Level > 2) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, 7);
                }
                if (mission.Level > 3) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, 2);
                }
                break;


            case CampaignTemplateManager.CampaignCategories.TRANSCENDENCE:
                // Scales by accessible room count over 30. With 15 rooms the base is 0.5, giving
                // TYPE_A 15, TYPE_B 8, and TYPE_C min(2, 4) = 2, TYPE_D min(1, 2) = 1. Diseased
                // aliens double the base, so the same rooms give 30 and 15, with C and D still
                // capped at 2 and 1.
                var baseWeight = ((float)mission.Location.PartitionsAccessibleRoomsOnly.Count) / 30f;
                var mainVariant = DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType;
                if (mainVariant == AgentTemplate.AgentVariants.DISEASED) {
                    baseWeight *= 2;
                }

                if (mission.Level > 0) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, Mathf.RoundToInt(baseWeight * 30));
                }
                if (mission.Level > 1) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, Mathf.RoundToInt(baseWeight * 15));
                }
                if (mission.Level > 2) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, Mathf.Min(2, Mathf.RoundToInt(baseWeight * 7)));
                }
                if (mission.Level > 3) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, Mathf.Min(1, Mathf.RoundToInt(baseWeight * 3)));
                }

                break;
            case CampaignTemplateManager.CampaignCategories.MANHATTAN:
                if (mission.Level > 0) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, 15);
                }
                if (mission.Level > 1) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, 10);
                }
                if (mission.Level > 2) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, 5);
                }
                if (mission.Level > 3) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, 2);
                }
                break;
            case CampaignTemplateManager.CampaignCategories.KILLEDTHECAT:
                if (mission.Level > 0) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, 15);
                }
                if (mission.Level > 1) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, 10);
                }
                if (mission.Level > 2) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, 5);
                }
                if (mission.Level > 3) {
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, 2);
                }
                break;
                
        }
    }

    /// <summary>
    /// Builds the text for a crew death from the weapon of an enemy in the location. Without one,
    /// it uses a fresh enemy of a random weighted morphology, so MorphologyWeights must be
    /// non-empty.
    /// </summary>
    string GetWoundDescription(Mission mission) {
        var potentialWoundGivers = mission.Location.GetAllEnemiesOrStartMarkers();

        AgentGameModel primaryWoundGiver = potentialWoundGivers.Random();
        if (primaryWoundGiver == null) {
            var template = DomainGameEntity.CurrentDomain.GetEnemyTemplate(mission.MorphologyWeights.Keys.Random());
            var enemy = new EnemyAgentGameModel(template);
            primaryWoundGiver = enemy;
        }
        // Throws when neither a location enemy nor a generated one is available.
        if (primaryWoundGiver == null) throw new Exception("Could not find any threats whatsover for mission: " + mission.Level);

        // Only the PRIMARY slot is used. A missing item throws below.
        var woundingItem = primaryWoundGiver.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];

        if (woundingItem == null) throw new Exception("Could not find an attacking item on " + primaryWoundGiver.template.name + " " + primaryWoundGiver.template.Morphology);


        // Only damage methods with a positive bonus count. An item with none throws.
        var validPrimaryDamageMethods = woundingItem.GetOffensiveDamageMethodBonuses().Where(kvp => kvp.Value > 0);
        if (!validPrimaryDamageMethods.Any()) throw new Exception("Could not find a damage method on an attacking item: " + woundingItem.name);

        ArtifactTemplateManager.DamageMethods primary = validPrimaryDamageMethods.Random().Key;

        ArtifactTemplateManager.DamageEffects? secondary = null;
        // The secondary effect is drawn from the same positive-bonus methods and cast to the
        // DamageEffects enum. When none exist it stays null.
        var validSecondaryDamageMethods = woundingItem.GetOffensiveDamageMethodBonuses().Where(kvp => kvp.Value > 0);
        if (validSecondaryDamageMethods.Any()) {
            secondary = (ArtifactTemplateManager.DamageEffects)validSecondaryDamageMethods.Random().Key;
        }

        return ChatterBox.GetWoundsOnAliens(primary, secondary);
    }

    /// <summary>
    /// Places the threats each campaign category needs. It runs inside SanityCheck after unsuitable
    /// artifacts are removed, and before power and security are adjusted.
    /// </summary>
    void PlaceMissionCriticals(Mission mission) {
        switch (AssignedCategory) {
            case CampaignTemplateManager.CampaignCategories.TRANSCENDENCE:
                PlaceStartingEnemies(mission);

                var variant = DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType;
                // With diseased TYPE_A aliens, every power controller in the location is switched
                // off. The objective checks later read this state.
                if (variant == AgentTemplate.AgentVariants.DISEASED) {
                    // Diseased aliens mean no power, and sentinels spawning
                    foreach (var pc in mission.Location.GetPowerControllersAtPoints().Values) {
                        pc.SetSystemFunctional(false);
                    }
                    PlaceSentinels(mission);
                }
                break;
            case CampaignTemplateManager.CampaignCategories.PORTAL:
                PlacePortals(mission, 2);
                PlaceSentinels(mission);
                break;
            case CampaignTemplateManager.CampaignCategories.KILLEDTHECAT:
                var k_variant = DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType;
                // Ghost or possessed aliens get totems. Ghosts also get sentinels.
                if (k_variant == AgentTemplate.AgentVariants.GHOST || k_variant == AgentTemplate.AgentVariants.POSSESSED) {
                    PlaceTotems(mission);
                }

                if (k_variant == AgentTemplate.AgentVariants.GHOST) {
                    PlaceSentinels(mission);
                }
                break;
            case CampaignTemplateManager.CampaignCategories.MANHATTAN:
                // Same rules as KILLEDTHECAT: totems for ghost or possessed, sentinels for ghosts
                // only.
                var m_variant = DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType;
                if (m_variant == AgentTemplate.AgentVariants.GHOST || m_variant == AgentTemplate.AgentVariants.POSSESSED)
                {
                    PlaceTotems(mission);
                }

                if (m_variant == AgentTemplate.AgentVariants.GHOST)
                {
                    PlaceSentinels(mission);
                }
                break;
        }
    }

    /// <summary>
    /// Places sentinels in partitions weighted by criticality, then strips furniture-offensive
    /// artifacts from hatch rooms.
    /// </summary>
    void PlaceSentinels(Mission mission) {
        int count = 0;
        // A roll of 1 means no sentinels. Otherwise one at level 1. Above level 1, Random.Range
        // with exclusive max gives level to 2×level−1: level 2 gives 2 or 3, and level 3 gives 3
        // to 5.
        var roll = Dice.RollD6();
        if (roll >= 2) {
            count = 1;
            if (mission.Level > 1) {
                count = UnityEngine.Random.Range(mission.Level, mission.Level * 2);
            }
        }

        // These sentinels adjust normally
        var criticality = mission.Location.GetPartitionCriticality(mission.Location.MissionOrigin, mission.Location.MissionDestination, false);
        // Joining partitions, origin and destination are excluded. The same partition can be drawn
        // more than once, since candidates are not removed after use.
        var candidates = criticality.Where(p => !p.Key.partitionForm.IsJoiningPartition).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        candidates.Remove(mission.Location.MissionOrigin);
        candidates.Remove(mission.Location.MissionDestination);

        for (int i = 0; i < count; i++) {

            var part = candidates.RandomElementByWeight(kvp => kvp.Value).Key;

            bool wasPlaced = MissionBuilder.PlaceSentinel(mission.Location, part, 0, 2);
        }

        // Over here though we need to remove all wepoints from the hatch-adjacent rooms 
        foreach (var room in mission.Location.HatchRooms.ToArray()) {
            foreach (var artifact in mission.Location.GetArtifactsInPartition(room).ToArray()) {
                if (artifact.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty))) {
                    mission.Location.RemoveArtifact(artifact);
                }
            }
        }
    }
    // totem campaign and possession alien for type 1.
    // possessed aliens leapfrog from host to host, catching aboard by using position populator
    void PlaceStartingEnemies(Mission mission) {
        // Find the center of fire
        // Distribute starting types among the mission in a bubble around the fire center
        // At minimum each morphology needs to be balanced, perhaps in a balanced designation, or set distribution so the AIs aren't fucked
        var criticality = mission.Location.GetPartitionCriticality(mission.Location.MissionOrigin, mission.Location.MissionDestination, false);
        // Origin and destination are dropped so no starting enemy is placed there.
        criticality.Remove(mission.Location.MissionOrigin);
        criticality.Remove(mission.Location.MissionDestination);

        // Working copy of the weights. Each successful placement decrements it, so afterwards it
        // holds how many of each morphology failed to place.
        var morphweights = mission.MorphologyWeights.ToDictionary(x => x.Key, x => x.Value);
        foreach (var kvp in mission.MorphologyWeights) {
            var enemyTpl = DomainGameEntity.CurrentDomain.GetEnemyTemplate(kvp.Key);
            for (int i = 0; i < kvp.Value; i++) {
                if (MissionBuilder.AddGeneratedEnemy(enemyTpl, mission.Location, criticality.RandomElementByWeight(p => p.Value).Key)) {
                    morphweights[kvp.Key]--;
                }
            }
        }

        // Anyone who started at a location is on hold
        var noStart = mission.Location.ArtifactPositions.Where(s => s.Value.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty))).Select(s => mission.Location.PointsToPartitions[s.Key]).ToHashSet();
        // Try contain
        int startReduce = 0;
        // Removes start markers in inaccessible partitions. In partitions listed in noStart, it
        // removes markers of non-TYPE_A agents, plus the first two TYPE_A markers met.
        foreach (var pair in mission.Location.ArtifactPositions.ToList()) {
            if (pair.Value.HasComponentProperty(typeof(StartMarkerProperty))) {
                var part = mission.Location.PointsToPartitions[pair.Key];

                if (part.InAccessible) {
                    mission.Location.RemoveArtifact(pair.Value);
                    continue;
                }
                if (noStart.Contains(part)) {

                    if (pair.Value.GetAgentOnStartMarker().template.Morphology != AgentTemplate.Morphologies.TYPE_A) {
                        mission.Location.RemoveArtifact(pair.Value);
                        continue;
                    }

                    if (startReduce < 2) {
                        mission.Location.RemoveArtifact(pair.Value);
                        startReduce++;
                        continue;
                    }
                }
            }
        }

        // Lazy query over noStart, so it is evaluated at each Random() call below, after the
        // following two Adds.
        var Spawnable = noStart.Where(r => !r.InAccessible);
        noStart.Add(mission.Location.MissionOrigin);
        noStart.Add(mission.Location.MissionDestination);
        // Retries the failed placements, lowest remaining count first, in the spawnable
        // partitions. The ToList snapshot lets the loop decrement morphweights.
        foreach (var kvp in morphweights.OrderBy(x => x.Value).ToList()) {
            var enemyTpl = DomainGameEntity.CurrentDomain.GetEnemyTemplate(kvp.Key);
            for (int i = 0; i < kvp.Value; i++) {
                if (MissionBuilder.AddGeneratedEnemy(enemyTpl, mission.Location, Spawnable.Random())) {
                    morphweights[kvp.Key]--;
                }
            }
        }
    }

    // Place some controllers with controlled allies and pool totem
    void PlaceTotems(Mission mission) {
        // One controller per three knowable accessible rooms. With 10 rooms, round(3.33) = 3
        // controllers.
        int controllerCount = Mathf.RoundToInt(mission.Location.PartitionsKnowableAccessibleRoomsOnly.Count / 3f);
        // Exclusive max, so 2 or 3 enemies per controller. The count is drawn once and used for
        // every controller.
        int controlledCount = UnityEngine.Random.Range(2, 4);
        int added = 0;
        for (int i = 0; i < controllerCount; i++) {
            var enemies = new List<EnemyAgentGameModel>();
            for (int x = 0; x < controlledCount; x++) {
                var morph = mission.MorphologyWeights.RandomElementByWeight(kvp => kvp.Value).Key;
                var enemyTpl = DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph);
                var enemy = new EnemyAgentGameModel(enemyTpl);
                // Using AddGeneratedEnemy will break this
                if (MissionBuilder.AddEnemy(enemy, mission.Location)) {
                    added++;
                    enemies.Add(enemy);
                }
            }
            // A controller is added even when none of its enemies could be placed, and then gets
            // an empty list.
            MissionBuilder.AddControllerArtifact(mission.Location, enemies);
        }

        // Up to four controller artifacts, shuffled. Throws if the location has none.
        var totems = mission.Location.ArtifactPositions.Where(kvp => kvp.Value.HasComponentProperty(typeof(ControllerProperty))).Shuffle().Take(4);
        if (!totems.Any()) throw new Exception("Could not find any totems");

        // Adds one more enemy of each morphology in the weights and attaches it to a randomly
        // chosen totem, but only if AddEnemy succeeds.
        foreach (var morph in mission.MorphologyWeights.Keys) {
            var totem = totems.Random();
            var enemyTpl = DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph);
            var enemy = new EnemyAgentGameModel(enemyTpl);
            if (MissionBuilder.AddEnemy(enemy, mission.Location)) {
                totem.Value.AttachEnemyForControl(enemy);
            }
        }
    }
    /// <summary>
    /// Replaces existing spawners with new portals loaded with the mission's morphology weights. It
    /// then places one enemy per morphology and spreads TYPE_A and TYPE_B roamers through the
    /// accessible rooms.
    /// </summary>
    void PlacePortals(Mission mission, int roamersPerPartition = 2) {

        var criticality = mission.Location.GetPartitionCriticality(mission.Location.MissionOrigin, mission.Location.MissionDestination, false);
        criticality.Remove(mission.Location.MissionOrigin);
        criticality.Remove(mission.Location.MissionDestination);

        foreach (var pair in mission.Location.ArtifactPositions.ToList()) {
            if (pair.Value.HasComponentProperty(typeof(SpawnProperty))) {
                mission.Location.RemoveArtifact(pair.Value);
            }
        }

        // Place undirectional portals in a few locations to obstruct critical areas
        int portals = Mathf.RoundToInt(mission.Location.PartitionsKnowableAccessibleRoomsOnly.Count / 2f);
        for (int i = 0; i < portals; i++) {
            MissionBuilder.AddSpawner(mission.Location);
        }

        // Modify the portals to pack X morphologies per portal. This is how resources are funneled
        foreach (var pair in mission.Location.ArtifactPositions.ToList()) {
            if (pair.Value.HasComponentProperty(typeof(SpawnProperty))) {
                var part = mission.Location.PointsToPartitions[pair.Key];

                // Remove portals placed in the mission origin
                if (part == mission.Location.MissionOrigin) {
                    mission.Location.RemoveArtifact(pair.Value);
                    continue;
                }

                foreach (var morph in mission.MorphologyWeights) {
                    pair.Value.AddSpawnedAgentTemplate(DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph.Key), morph.Value);
                }
            }
        }

        // Place one enemy of each morphology immediately
        foreach (var morph in mission.MorphologyWeights.OrderBy(m => m.Value).Select(m => m.Key)) {
            var enemyTpl = DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph);
            bool placed = MissionBuilder.AddGeneratedEnemy(enemyTpl, mission.Location, criticality.RandomElementByWeight(r => r.Value).Key);
        }

        var portalRooms = mission.Location.PartitionsAccessibleRoomsAndCorridors
            .Where(p => p != mission.Location.MissionOrigin)
            .Select(p => p)
            .ToList();

        // 2 per partition
        TryAddMorphsToPartitions(
            mission.MorphologyWeights.Where(m => m.Key == AgentTemplate.Morphologies.TYPE_A || m.Key == AgentTemplate.Morphologies.TYPE_B).ToDictionary(m => m.Key, m => m.Value),
            mission.Location,
            portalRooms,
            roamersPerPartition * mission.Location.PartitionsAccessibleRoomsAndCorridors.Count);
    }
    /// <summary>
    /// Each round recounts start markers per room and stops early once no listed room is under its
    /// cap. Placement success is not checked, so a failed placement still uses up one of the count
    /// rounds.
    /// </summary>
    void TryAddMorphsToPartitions(Dictionary<AgentTemplate.Morphologies, int> morphologies, LocationGameModel location, IEnumerable<PartitionGameModel> partitions, int count, float perRoomSq = 0.02f) {
        for (int i = 0; i < count; i++) {

            // The cap is the larger of 2 and area × perRoomSq. A 10×10 room allows 2 markers at
            // 0.02, and a 20×10 room allows 4. Rooms holding no artifact at all are absent from
            // the counts, so they are never chosen.
            var roomsObeyingDensiteDeSpawn = GetEnemyStartMarkersPerRoom(location).Where(room => partitions.Contains(room.Key) && room.Value < Mathf.Max(2, room.Key.w * room.Key.h * perRoomSq));
            if (!roomsObeyingDensiteDeSpawn.Any()) {
                return;
            }
            var morph = morphologies.RandomElementByWeight(v => v.Value).Key;
            var rm = roomsObeyingDensiteDeSpawn.Random().Key;
            MissionBuilder.AddGeneratedEnemy(DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph), location, rm);
        }

    }

    /// <summary>
    /// Maps each partition that holds any artifact to its number of start markers. Partitions with
    /// only other artifacts map to 0.
    /// </summary>
    Dictionary<PartitionGameModel, int> GetEnemyStartMarkersPerRoom(LocationGameModel loc) {
        var answer = new Dictionary<PartitionGameModel, int>();
        foreach (var pair in loc.ArtifactPositions) {
            var part = loc.PointsToPartitions[pair.Key];
            if (!answer.ContainsKey(part)) {
                answer.Add(part, 0);
            }
            if (pair.Value.HasComponentProperty(typeof(StartMarkerProperty))) {
                answer[part]++;
            }
        }
        return answer;
    }
}
