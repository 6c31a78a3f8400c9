/*
 * Holds the goals of one mission on a location, checks them against live game state, and turns the
 * same goals into player-facing briefing text and a debug balance report. Each goal is a flag, a
 * nullable target or a non-empty set, and GoalAchieved passes only when every enabled goal's check
 * passes. CompleteMission flips a one-way completion flag. GetMissionProfile builds averaged
 * ChallengeProfile records for the deadnauts and for each enemy morphology, then prints how their
 * ratings compare. The ship log is built lazily from Events on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Mission
{
	/// <summary>
	/// Backing list for ShipLog; it stays null until the first read or set.
	/// </summary>
	private List<string> _shipLog;
	private bool _isComplete;

	public List<EventCard> Events { get; set; }
	/// <summary>
	/// The getter fills the log from Events only while the list is empty, with one "[yyyy.MM.dd
	/// HH:mm] text" entry per event followed by a blank line. Events added after the first fill are
	/// not picked up. Setting an empty list makes the next read rebuild it from Events.
	/// </summary>
	public List<string> ShipLog
	{
		get
		{
			if (_shipLog == null)
			{
				_shipLog = new List<string>();
			}
			if (!_shipLog.Any() && Events != null)
			{
				foreach (var e in Events)
				{
					_shipLog.Add($"[{e.Date.ToString("yyyy.MM.dd HH:mm")}] {e.EventCardText}\n\n");
				}
			}
			return _shipLog;
		}

		set
		{
			_shipLog = value;
		}
	}

	public long dbRef = 1;
	public Campaign Campaign { get; set; }
	public string Title { get; set; }
	public string Desc { get; set; }
	public MissionMirror Knowledge { get; set; }
	public DateTime DeadnautDiscoveryDate { get; set; }
	public LocationGameModel Location { get; set; }
	/// <summary>
	/// Reads through Location, so Location must be assigned before Sector is used.
	/// </summary>
	public SectorGameModel Sector { get {
			return Location.sector;
		} }
	public List<ChatEntry> ChatLog = new List<ChatEntry>();
	public int Level { get; set; }
	/// <summary>
	/// Read-only; the only place in this class that changes it is CompleteMission.
	/// </summary>
	public bool IsComplete { get { return _isComplete; } }
	public PeripheralMissionTypes? PeripheralMissionType { get; set; }
	public DateTime HistoricalStartDate { get; set; }

	/// <summary>
	/// Briefing text per goal; entries ending in a colon, and "Enter", get a list or number
	/// appended by MissionBriefing.
	/// </summary>
	public static Dictionary<MissionGoalTypes, string> GoalDescription = new Dictionary<MissionGoalTypes, string>
	{
		{ MissionGoalTypes.ACCUMULATE_KNOWLEDGE, "Accumulate knowledge:" },
		{ MissionGoalTypes.ENTER_ROOMS, "Enter" },
		{ MissionGoalTypes.INVESTIGATE_ALL, "Investigate all clues" },
		{ MissionGoalTypes.KILL_ALL_ARTIFACTS, "Destroy all mysterious artifacts" },
		{ MissionGoalTypes.KILL_ALL_PORTALS, "Destroy all portals" },
		{ MissionGoalTypes.KILL_SPECIFIC, "Kill threats:" },
		{ MissionGoalTypes.KILL_THREATS, "Kill all threats" },
		{ MissionGoalTypes.RECOVER_LOG, "Recover Ship's log" },
		{ MissionGoalTypes.PURIFY, "Repair all power controls to remove contagion" },
	};

	/// <summary>
	/// Titles keyed by goal type; the %ship_name% token is not replaced anywhere in this class.
	/// </summary>
	public static Dictionary<MissionGoalTypes, string> DNMissionTitle = new Dictionary<MissionGoalTypes, string>
	{
		{ MissionGoalTypes.ACCUMULATE_KNOWLEDGE, "Investigate the %ship_name%" },
		{ MissionGoalTypes.INVESTIGATE_ALL, "Explore the %ship_name%" },
		{ MissionGoalTypes.KILL_ALL_ARTIFACTS, "Neutralise artifacts" },
		{ MissionGoalTypes.KILL_ALL_PORTALS, "Seal the gates" },
		{ MissionGoalTypes.KILL_SPECIFIC, "Seek and destroy" },
		{ MissionGoalTypes.KILL_THREATS, "Pacify the %ship_name%" },
		{ MissionGoalTypes.RECOVER_LOG, "Infiltrate the %ship_name%" },
		{ MissionGoalTypes.PURIFY, "Purify the %ship_name%" },
	};

	/// <summary>
	/// Looked up with the indexer in MissionBriefing, so the dominant security factor must be one
	/// of these four keys or the lookup throws.
	/// </summary>
	private static Dictionary<PlacesTemplateManager.SecurityFactors, string> securityFactorToBriefingString = new Dictionary<PlacesTemplateManager.SecurityFactors, string>
	{
		{ PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, "door strength" },
		{ PlacesTemplateManager.SecurityFactors.WATCHER_POWER, "Watchers" },
		{ PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, "signal damping" },
		{ PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, "Sentinels" }
	};

	/// <summary>
	/// Each of these goal flags, when true, adds one check to GoalAchieved and one objective line
	/// to the briefing.
	/// </summary>
	public bool Purify { get; set; }
	/// <summary>
	/// Null means there is no knowledge goal; any value is a threshold to reach, not an amount to
	/// gain.
	/// </summary>
	public int? KnowledgeTarget { get; set; }
	public bool KillAllPortals { get; set; }
	public bool KillAllArtifacts { get; set; }
	public bool KillAllThreats { get; set; }
	public bool RecoverShipLog { get; set; }
	public bool InvestigateAllClues { get; set; }
	public Dictionary<AgentTemplate.Morphologies, int> MorphologyWeights = new Dictionary<AgentTemplate.Morphologies, int>();
	public List<string> Transcript = new List<string>();
	public List<TrapTrigger> TrapTriggers = new List<TrapTrigger>();

	/// <summary>
	/// Compares against the current domain's global KnowledgeAvailable, not knowledge gained in
	/// this mission, and uses &gt;=, so a target of 50 is met at exactly 50.
	/// </summary>
	public bool KnowledgeAchieved()
	{
		if (KnowledgeTarget != null && DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable >= KnowledgeTarget) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps the Location model to its entity and counts the goal as met once no enemy spawners
	/// remain at any point.
	/// </summary>
	public bool PortalsDestroyed()
	{
		return !EntityManager.ModelToEntity<LocationGameEntity>(Location).GetEnemySpawnersAtPoints().Any();
	}

	/// <summary>
	/// Phrase tables for the briefing; lifeformCounts and structuralIntegrity are indexed 0 to 2 by
	/// the thresholds in MissionBriefing.
	/// </summary>
	private static string[] leads = { "Ship discovered", "Approaching vessel" };
	private static string[] lifeformCounts = { "A few", "Several", "Many" };
	private static string[] structuralIntegrity = { "dangerously low. Be very careful", "low. Be cautious", "low, but stable" };

	public bool AllEnemiesKilled()
	{
		// Met when Location.Enemies is empty, so it relies on dead enemies being removed from that
		// collection.
		return !Location.Enemies.Any();
	}

	/// <summary>
	/// Specific enemy targets; an empty set means there is no kill-specific goal.
	/// </summary>
	public HashSet<EnemyAgentGameModel> KillSpecificEnemy = new HashSet<EnemyAgentGameModel>();

	public bool SpecificEnemiesKilled()
	{
		// Fails while any target is still a key in Location.Enemies; targets that were never in
		// Enemies count as killed.
		if (Location.Enemies.Keys.Intersect(KillSpecificEnemy).Any())
		{
			return false;
		}
		return true;
	}

	public bool AllCluesDiscovered()
	{
		// A clue counts as investigated once GetClues stops returning it; a location with no
		// artifacts passes at once.
		foreach(var artifact in Location.ArtifactPositions.Values)
		{
			if (artifact.GetClues().Any())
			{
				return false;
			}
		}
		return true;
	}

	public HashSet<PartitionGameModel> EnterRooms = new HashSet<PartitionGameModel>();

	public bool RequiredRoomsEntered()
	{
		foreach(var room in EnterRooms)
		{
            var partitionEntityView = EntityManager.ModelToEntity<PartitionGameEntity>(room);
			// Partial sight is not enough: a room counts as entered only when its entity's
			// SeenState is Full. An empty EnterRooms set passes.
			if (partitionEntityView.SeenState != GameEntity.SeenStates.Full)
			{
				return false;
			}
		}
		return true;
	}

	public bool ShipLogRecovered()
	{
		// Knowledge must be set; the goal is met as soon as it holds any ship log at all.
		return Knowledge.ShipLog != null;
	}

	public bool ArtifactsDestroyed()
	{
		// A portal or mission artifact counts as destroyed once it no longer has a
		// ControllerProperty component.
		return !Location.GetAllPortalsOrMissionArtifacts().Any(a=>a.HasComponentProperty(typeof(ControllerProperty)));
	}

	public bool IsPurified()
	{
		// Passes when every power controller reports a functional system; a location with no
		// controllers passes.
		return !Location.GetPowerControllersAtPoints().Values.Any(pc => !pc.IsSystemFunctional());
	}

	/// <summary>
	/// Logical AND of every enabled goal. Each flag is tested before its check, so live state is
	/// queried only for goals this mission has. A mission with no goals counts as achieved.
	/// </summary>
	public bool GoalAchieved()
	{
		if (KnowledgeTarget != null && !KnowledgeAchieved())
		{
			return false;
		}
		if (KillAllPortals && !PortalsDestroyed())
		{
			return false;
		}
		if (KillAllArtifacts && !ArtifactsDestroyed())
		{
			return false;
		}
		if (KillAllThreats && !AllEnemiesKilled())
		{
			return false;
		}
		if (KillSpecificEnemy.Any() && !SpecificEnemiesKilled())
		{
			return false;
		}
		if (InvestigateAllClues && !AllCluesDiscovered())
		{
			return false;
		}
		if (EnterRooms.Count > 0 && !RequiredRoomsEntered())
		{
			return false;
		}
		if (RecoverShipLog && !ShipLogRecovered())
		{
			return false;
		}
		if (Purify && !IsPurified())
		{
			return false;
		}
		return true;
	}

	public void CompleteMission()
	{
		// Completion is one-way: a second call throws, so callers must check IsComplete first.
		if (_isComplete)
		{
			throw new Exception("Cannot complete mission, already completed");
		}
		_isComplete = true;
	}

	/// <summary>
	/// Debug report text. It lists species, per-template counts and the sentinel count for this
	/// location, then challenge profiles built from every entity EntityManager returns for each
	/// group, not only those on Location.
	/// </summary>
	public string GetMissionProfile()
	{
		var profile = new StringBuilder();
		profile.AppendLine("== Mission profile ==");
		profile.AppendLine("Ship: " + Location.template.locationType);
		profile.AppendLine("Challenge: " + Level);
		var currentEnemies = Location.GetAllEnemiesOrStartMarkers().ToHashSet();
		// GetSpawnedAgentTemplates yields pairs, so the result selector keeps only each pair's
		// template key; Distinct removes templates shared by several spawners.
		var possibleEnemies = Location.GetAllPortalsOrMissionArtifacts().SelectMany(p => p.GetSpawnedAgentTemplates(), (p, template) => template.Key).Distinct();
		// Species present now are merged with those that could spawn later, so a template appears
		// once even when it is in both.
		var allEnemies = currentEnemies.Select(e => e.template).Distinct().Concat(possibleEnemies).ToHashSet();
		profile.AppendLine("Possible species: " + StringUtilities.JoinAsString(allEnemies.Select(x => x.name + " " + x.Morphology), ";"));
		profile.AppendLine("Current species");
		// Keys are "name - Morphology" strings, so two distinct templates sharing both name and
		// morphology would collide in ToDictionary.
		var currentEnemyCounts = currentEnemies.GroupBy(e => e.template, e => e).Select(g => new { template = g.Key.name + " - " + g.Key.Morphology, count = g.Count() }).ToDictionary(kvp => kvp.template, kvp => kvp.count);
		foreach (var enemyCount in currentEnemyCounts)
		{
			profile.AppendLine("> " + enemyCount.Key + ": " + enemyCount.Value);
		}
        // A sentinel is any artifact that has both a FurnitureProperty and an OffensiveProperty.
        var sentryGuns = Location.ArtifactPositions.Values.Where(a => a.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty))).Distinct();
        profile.AppendLine("Sentinels: " + sentryGuns.Count());
		var groupProfiles = new List<ChallengeProfile>();
		var dnChallenge = GenerateChallengeProfile(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList());
		profile.AppendLine("DN CHALLENGE PROFILE");
		// Append rather than AppendLine is enough here because Report begins with its own newline.
		profile.Append(dnChallenge.Report);
		profile.AppendLine("TYPE A CHALLENGE PROFILE");
		var typeA = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(e => e.GetGameModel<AgentGameModel>().template.Morphology == AgentTemplate.Morphologies.TYPE_A).ToList();
		var typeAChallenge = GenerateChallengeProfile(typeA);
		profile.AppendLine(typeAChallenge.Report);
		var typeB = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(e => e.GetGameModel<AgentGameModel>().template.Morphology == AgentTemplate.Morphologies.TYPE_B).ToList();
		var typeBChallenge = GenerateChallengeProfile(typeB);
		profile.AppendLine("TYPE B CHALLENGE PROFILE");
		profile.AppendLine(typeBChallenge.Report);
		var typeC = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(e => e.GetGameModel<AgentGameModel>().template.Morphology == AgentTemplate.Morphologies.TYPE_C).ToList();
		var typeCChallenge = GenerateChallengeProfile(typeC);
		profile.AppendLine("TYPE C CHALLENGE PROFILE");
		profile.AppendLine(typeCChallenge.Report);
		var typeD = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(e => e.GetGameModel<AgentGameModel>().template.Morphology == AgentTemplate.Morphologies.TYPE_D).ToList();
		var typeDChallenge = GenerateChallengeProfile(typeD);
		profile.AppendLine("TYPE D CHALLENGE PROFILE");
		profile.AppendLine(typeDChallenge.Report);
		// A ratio above 1 means the deadnaut rating is higher; for example 12 against 6 prints 2.
		// An empty enemy group has rating 0, so the quotient is a float division by zero.
		profile.AppendLine("DEADNAUTS VS TYPE A: " + dnChallenge.ChallengeRating / typeAChallenge.ChallengeRating);
		profile.AppendLine("DEADNAUTS VS TYPE B: " + dnChallenge.ChallengeRating / typeBChallenge.ChallengeRating);
		profile.AppendLine("DEADNAUTS VS TYPE C: " + dnChallenge.ChallengeRating / typeCChallenge.ChallengeRating);
		profile.AppendLine("DEADNAUTS VS TYPE D: " + dnChallenge.ChallengeRating / typeDChallenge.ChallengeRating);
		return profile.ToString();
	}

	/// <summary>
	/// Single-agent wrapper; a one-element group skips the averaging step, so the sums are returned
	/// as they are.
	/// </summary>
	static ChallengeProfile GenerateChallengeProfile(AgentGameEntity agent)
	{
		return GenerateChallengeProfile(new List<AgentGameEntity> { agent});
	}
	static ChallengeProfile GenerateChallengeProfile(DeadnautAgentGameEntity agent)
	{
		return GenerateChallengeProfile(new List<AgentGameEntity> { agent });
	}

	/// <summary>
	/// List&lt;T&gt; is not covariant, so the derived-type list is copied into a
	/// List&lt;AgentGameEntity&gt; before the shared overload is called.
	/// </summary>
	private static ChallengeProfile GenerateChallengeProfile(List<DeadnautAgentGameEntity> group)
	{
		var asAgents = new List<AgentGameEntity>();
		group.ForEach(dn => asAgents.Add(dn));
		return GenerateChallengeProfile(asAgents);
	}
	private static ChallengeProfile GenerateChallengeProfile(List<EnemyAgentGameEntity> group)
	{
		var asAgents = new List<AgentGameEntity>();
		group.ForEach(dn => asAgents.Add(dn));
		return GenerateChallengeProfile(asAgents);
	}
	/// <summary>
	/// Each entity has four dictionaries: penetration resistances (armour), damage effects, damage
	/// penetrations and damage resistances. For each one, total is the sum, types counts positive
	/// values, st dev covers only positive values, and avg covers all values, zeros included. For
	/// example {0, 4, 8} gives total 12, types 2 and avg 4. Per-entity figures are summed, then
	/// divided by group size.
	/// </summary>
	private static ChallengeProfile GenerateChallengeProfile(List<AgentGameEntity> group)
	{
		var profile = new ChallengeProfile();
		foreach (var entity in group)
		{
			var penetrations = entity.GetPenetrationResistances();
			profile.totalArmour += penetrations.Values.Sum();
			profile.armourTypes += penetrations.Count(kvp => kvp.Value > 0);
			profile.armourStDev += (float)penetrations.Where(kvp => kvp.Value > 0).StdDev(kvp => kvp.Value);
			profile.armourAvg += (float)penetrations.Average(kvp => kvp.Value);
			var effects = entity.GetDamageEffectsForAttack();
			profile.totalEffects += effects.Values.Sum();
			profile.effectTypes += effects.Count(kvp => kvp.Value > 0);
			profile.effectStDev += (float)effects.Where(kvp => kvp.Value > 0).StdDev(kvp => kvp.Value);
			profile.effectAvg += (float)effects.Average(kvp => kvp.Value);
			var damages = entity.GetDamagePenetrationsForAttack();
			profile.totalPenetration += damages.Values.Sum();
			profile.penetrationTypes += damages.Count(kvp => kvp.Value > 0);
			profile.penetrationStDev += (float)damages.Where(kvp => kvp.Value > 0).StdDev(kvp => kvp.Value);
			profile.penetrationAvg += (float)damages.Average(kvp => kvp.Value);
			var resistances = entity.GetDamageResistances();
			// Any agent without resistances aborts the whole profile; the message names its
			// morphology, template and body parts.
			if (resistances.Any() == false)
			{
				var agent = entity.GetGameModel<AgentGameModel>();
				throw new Exception("Could not find resistances on agent " + agent.template.Morphology + " " + agent.template.name + " => " + StringUtilities.JoinAsString(agent.bodyParts.Select(bp => bp.name), ","));
			}
			profile.totalResistance += resistances.Values.Sum();
			profile.resistanceTypes += resistances.Count(kvp => kvp.Value > 0);
			profile.resistanceStDev += (float)resistances.Where(kvp => kvp.Value > 0).StdDev(kvp => kvp.Value);
			profile.resistanceAvg += (float)resistances.Average(kvp => kvp.Value);
			profile.MaxHealth += entity.MaximumHealth;
		}
		var groupSize = (float)group.Count;
		// With one member the sums already equal the mean. With zero members no division happens
		// and every field stays 0.
		if (groupSize > 1)
		{
			// take an average rather than sum
			profile.totalArmour /= groupSize;
			profile.armourTypes /= groupSize;
			profile.armourStDev /= groupSize;
			profile.armourAvg /= groupSize;
			profile.totalEffects /= groupSize;
			profile.effectTypes /= groupSize;
			profile.effectStDev /= groupSize;
			profile.effectAvg /= groupSize;
			profile.totalPenetration /= groupSize;
			profile.penetrationTypes /= groupSize;
			profile.penetrationStDev /= groupSize;
			profile.penetrationAvg /= groupSize;
			profile.totalResistance /= groupSize;
			profile.resistanceTypes /= groupSize;
			profile.resistanceStDev /= groupSize;
			profile.resistanceAvg /= groupSize;
			profile.MaxHealth /= groupSize;
		}
		return profile;
	}

	private enum ChallengeFactors
	{
		MAX_HEALTH,
		ARMOUR,
		RESISTANCE,
		PENETRATION,
		EFFECTS
	}

	/// <summary>
	/// Mutable accumulator. Its fields hold per-group means once GenerateChallengeProfile returns.
	/// </summary>
	private class ChallengeProfile
	{
		public float MaxHealth;
		public float totalPenetration;
		public float penetrationTypes;
		public float penetrationStDev;
		public float penetrationAvg;
		public float totalResistance;
		public float resistanceTypes;
		public float resistanceStDev;
		public float resistanceAvg;
		public float totalArmour;
		public float armourTypes;
		public float armourStDev;
		public float armourAvg;
		public float totalEffects;
		public float effectTypes;
		public float effectStDev;
		public float effectAvg;

		/// <summary>
		/// Each rating is types × avg; the earlier {0, 4, 8} example gives 2 × 4 = 8. Totals and st
		/// dev are only reported and do not feed any rating.
		/// </summary>
		public float PenetrationRating { get { return penetrationTypes * penetrationAvg; } }
		public float ResistanceRating { get { return resistanceTypes * resistanceAvg; } }
		public float ArmourRating { get { return armourTypes * armourAvg; } }
		public float EffectRating { get { return effectTypes * effectAvg; } }
		public float ChallengeRating { get
			{
				// Offence outweighs defence three to one. With armour 4, resistance 4, penetration
				// 8 and effects 0, the rating is 0.25 × 8 + 0.75 × 8 = 8.
				return (0.25f * (ArmourRating + ResistanceRating) + 0.75f * (PenetrationRating + EffectRating));
			}
		}
		public string Report { get
			{
				var sb = new StringBuilder();
				sb.AppendLine("\n== Profile ==");
				sb.AppendLine("TOTAL CHALLENGE: " + ChallengeRating);
				sb.AppendLine("Penetration");
				sb.AppendLine("Total: " + totalPenetration);
				sb.AppendLine("Types: " + penetrationTypes);
				sb.AppendLine("St dev: " + penetrationStDev);
				sb.AppendLine("Avg: " + penetrationAvg);
				sb.AppendLine("RATING: " + PenetrationRating);
				sb.AppendLine("Effects");
				sb.AppendLine("Total: " + totalEffects);
				sb.AppendLine("Types: " + effectTypes);
				sb.AppendLine("St dev: " + effectStDev);
				sb.AppendLine("Avg: " + effectAvg);
				sb.AppendLine("RATING: " + EffectRating);
				sb.AppendLine("Resistance");
				sb.AppendLine("Total: " + totalResistance);
				sb.AppendLine("Types: " + resistanceTypes);
				sb.AppendLine("St dev: " + resistanceStDev);
				sb.AppendLine("Avg: " + resistanceAvg);
				sb.AppendLine("RATING: " + ResistanceRating);
				sb.AppendLine("Armour");
				sb.AppendLine("Total: " + totalArmour);
				sb.AppendLine("Types: " + armourTypes);
				sb.AppendLine("St dev: " + armourStDev);
				sb.AppendLine("Avg: " + armourAvg);
				sb.AppendLine("RATING: " + ArmourRating);
				return sb.ToString();
			}
		}
	}

	public string MissionBriefing()
	{
		StringBuilder sb = new StringBuilder();
		// Uses the first family of the location template, so the template needs at least one
		// family.
		sb.AppendFormat("{0}: {1} {2}.\n\n", NumericUtilities.Random(leads), Location.template.families.First().name.ToLower(), Location.template.locationType.ToString().ToLower());
		int currentEnemies = Location.GetAllEnemiesOrStartMarkers().Count;
		string briefingText = string.Empty;
		// Under 10 gives "A few", 10 to 19 "Several", 20 or more "Many"; for example 15 gives
		// "Several". With a count of 0 the phrase is computed but not used.
		if (currentEnemies < 10)
		{
			briefingText = lifeformCounts[0];
		}
		else if (currentEnemies < 20)
		{
			briefingText = lifeformCounts[1];
		}
		else
		{
			briefingText = lifeformCounts[2];
		}
		if (currentEnemies > 0)
		{
			// Each case handles one result of Dice.Roll(3); any other result would leave out the
			// lifeform sentence.
			switch (Dice.Roll(3))
			{
				case 1:
					sb.AppendFormat("Sensors detect {0} potential lifeforms on board.\n\n", briefingText.ToLower());
					break;
				case 2:
					sb.AppendFormat("Sensors picked up {0} motion sources.\n\n", briefingText.ToLower());
					break;
				case 3:
					sb.AppendFormat("{0} entities detected on board.\n\n", briefingText);
					break;
			}
		}
		else
		{
			sb.AppendFormat("No {0} detected on board.\n\n", NumericUtilities.Random(new string[] { "movement", "lifeforms", "entities" }));
		}
		string structuralIntegrityString = string.Empty;
		// Below 20 is dangerous, 20 to 39 means caution, and 40 or more reads "low, but stable";
		// for example 35 gives "low. Be cautious".
		if (Location.AverageStructuralIntegrity < 20)
		{
			structuralIntegrityString = structuralIntegrity[0];
		}
		else if (Location.AverageStructuralIntegrity < 40)
		{
			structuralIntegrityString = structuralIntegrity[1];
		}
		else
		{
			structuralIntegrityString = structuralIntegrity[2];
		}
		string blockages = string.Empty;
		// 0 inaccessible partitions gives "All", 1 to 4 "Some", 5 to 9 "Several" and 10 or more
		// "Many".
		int inaccessibleCount = Location.Partitions.Count(p => p.InAccessible == true);
		if (inaccessibleCount == 0)
		{
			blockages = "All areas accessible";
		}
		else if (inaccessibleCount < 5)
		{
			blockages = "Some areas inaccessible";
		}
		else if (inaccessibleCount < 10)
		{
			blockages = "Several areas inaccessible";
		}
		else
		{
			blockages = "Many areas inaccessible";
		}
		sb.AppendFormat("Structural integrity is {0}. {1}.\n\n", structuralIntegrityString, blockages);
		// Power counts as even when the spread between the largest and smallest factor is under
		// 10; for example 55 and 48 differ by 7. The even case ends with a space and no blank
		// line, so the security sentence joins the same paragraph.
		bool allSimilar = Location.PowerFactors.Values.Max() - Location.PowerFactors.Values.Min() < 10;
		if (allSimilar)
		{
			sb.AppendFormat("Power is distributed evenly among all ship systems. ");
		}
		else
		{
			// On a tie for the maximum, the first matching key in dictionary order is reported.
			PlacesTemplateManager.PowerFactors primary = Location.PowerFactors.First(kvp => kvp.Value == Location.PowerFactors.Values.Max()).Key;
			sb.AppendFormat("Power is distributed primarily to {0}.\n\n", primary.ToString().ToLower());
		}
		allSimilar = Location.SecurityFactors.Values.Max() - Location.SecurityFactors.Values.Min() < 10;
		if (allSimilar)
		{
			sb.AppendFormat("All security subsystems operational.\n\n");
		}
		else
		{
			// Same tie rule as for power. The chosen key is then translated through
			// securityFactorToBriefingString.
			PlacesTemplateManager.SecurityFactors primary = Location.SecurityFactors.First(kvp => kvp.Value == Location.SecurityFactors.Values.Max()).Key;
			sb.AppendFormat("Internal security priority: {0}.\n\n", securityFactorToBriefingString[primary]);
		}
		// 0 sources gives "No notable", 1 to 4 "Some", and 5 or more "Many".
		int powerPoints = Location.GetAllPortalsOrMissionArtifacts().Count;
		briefingText = string.Empty;
		if (powerPoints == 0)
		{
			briefingText = "No notable energy fluctuations detected";
		}
		else if (powerPoints < 5)
		{
			briefingText = "Some energy fluctuations detected";
		}
		else
		{
			briefingText = "Many energy fluctuations detected";
		}
		sb.AppendFormat("{0}.\n\n", briefingText);
		// Objectives are added in the same order as GetPrimaryMissionTitle checks the goals.
		var objectives = new List<string>();
		if (EnterRooms.Any())
		{
			objectives.Add(GoalDescription[MissionGoalTypes.ENTER_ROOMS] + " " + StringUtilities.JoinAsString(EnterRooms.Select(r => r.FullName), ",", "and", true, true));
		}
		if (KillAllPortals)
		{
			objectives.Add(GoalDescription[MissionGoalTypes.KILL_ALL_PORTALS]);
		}
		if (KillAllArtifacts)
		{
			objectives.Add(GoalDescription[MissionGoalTypes.KILL_ALL_ARTIFACTS]);
		}
		if (InvestigateAllClues)
		{
			objectives.Add(GoalDescription[MissionGoalTypes.INVESTIGATE_ALL]);
		}
		if (KillAllThreats)
		{
			objectives.Add(GoalDescription[MissionGoalTypes.KILL_THREATS]);
		}
		if (KillSpecificEnemy.Any())
		{
			objectives.Add(GoalDescription[MissionGoalTypes.KILL_SPECIFIC] + " " + StringUtilities.JoinAsString(KillSpecificEnemy.Select(t => t.template.name), ",", "and", true, true));
		}
		if (KnowledgeTarget != null)
		{
			objectives.Add(GoalDescription[MissionGoalTypes.ACCUMULATE_KNOWLEDGE] + " " + KnowledgeTarget);
		}
		if (RecoverShipLog)
		{
			objectives.Add(GoalDescription[MissionGoalTypes.RECOVER_LOG]);
		}
		if (Purify)
		{
			objectives.Add(GoalDescription[MissionGoalTypes.PURIFY]);
		}
		// Exactly one objective is written inline. Two or more get a header with one objective per
		// line, and zero leaves only the header.
		if (objectives.Count == 1)
		{
			sb.AppendFormat("Objective: {0}\n\n", objectives.First());
		}
		else
		{
			sb.AppendLine("Objectives");
			foreach(var objective in objectives)
			{
				sb.AppendLine(objective);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Gathers the enabled goal types in briefing order and returns one of them picked through
	/// NumericUtilities.Random, so repeated calls may differ when several goals are set.
	/// </summary>
	public MissionGoalTypes GetPrimaryMissionTitle()
	{
		var objectives = new List<MissionGoalTypes>();
		if (EnterRooms.Any())
		{
			objectives.Add(MissionGoalTypes.ENTER_ROOMS);
		}
		if (KillAllPortals)
		{
			objectives.Add(MissionGoalTypes.KILL_ALL_PORTALS);
		}
		if (KillAllArtifacts)
		{
			objectives.Add(MissionGoalTypes.KILL_ALL_ARTIFACTS);
		}
		if (InvestigateAllClues)
		{
			objectives.Add(MissionGoalTypes.INVESTIGATE_ALL);
		}
		if (KillAllThreats)
		{
			objectives.Add(MissionGoalTypes.KILL_THREATS);
		}
		if (KillSpecificEnemy.Any())
		{
			objectives.Add(MissionGoalTypes.KILL_SPECIFIC);
		}
		if (KnowledgeTarget != null)
		{
			objectives.Add(MissionGoalTypes.ACCUMULATE_KNOWLEDGE);
		}
		if (RecoverShipLog)
		{
			objectives.Add(MissionGoalTypes.RECOVER_LOG);
		}
		if (Purify)
		{
			objectives.Add(MissionGoalTypes.PURIFY);
		}
		return NumericUtilities.Random(objectives);
	}
}
