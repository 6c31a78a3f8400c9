/*
 * Runs crew antagonism in the current location: it picks the living pair of deadnauts with the
 * worst relationship and makes the lower-cohesion one taunt the other. The pair, the cooldown and
 * the one-time counts all reset when the current location changes, because the LocEntity getter
 * calls Initialise. DoAntagonism checks its guards and the cooldown and needs both agents in one
 * visibility group. It then builds candidate chat types and picks one at random. DoDefense then
 * rolls for a defense, then for an interjection, and if both fail it applies mutual relationship
 * buffs.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public static class AntagonismManager 
{
	static DeadnautAgentGameEntity antagonist;
	static DeadnautAgentGameEntity target;
	static DeadnautAgentGameEntity thirdParty;

	//location data
	private static LocationGameEntity _locEntity;
	static LocationGameEntity LocEntity
	{
		get
		{
			// A null cache or a changed current location triggers a full reset, so the pair and
			// the used one-time lines belong to one location.
			if ((_locEntity == null || LocationGameEntity.CurrentLocation != _locEntity))
				Initialise();
			return _locEntity;
		}
	}
	static LocationGameModel locModel { get { return LocEntity.GetGameModel<LocationGameModel>(); } }

	static float lastAntagUtterance;
	/// <summary>
	/// Chat types in this set may be said at most once per location, tracked through antagCounts.
	/// </summary>
	static HashSet<ChatType> oneTimeAntags = new HashSet<ChatType>()
	{
		ChatType.ANTAG_KNOWLEDGE,
		ChatType.ANTAG_HOME,
		ChatType.ANTAG_ENVIRO_ISOLATED_DISLIKE,
		ChatType.ANTAG_ENVIRO_ISOLATED_LIKE,
		ChatType.ANTAG_ENVIRO_CONFINED_DISLIKE,
		ChatType.ANTAG_ENVIRO_CONFINED_LIKE,
		ChatType.ANTAG_ENVIRO_DEATH_DISLIKE,
		ChatType.ANTAG_ENVIRO_DEATH_LIKE,
		ChatType.ANTAG_ENVIRO_COMBAT_DISLIKE,
		ChatType.ANTAG_ENVIRO_COMBAT_LIKE,
		ChatType.ANTAG_ENVIRO_DESTRUCTION_LIKE,
		ChatType.ANTAG_ENVIRO_DESTRUCTION_DISLIKE,
		ChatType.ANTAG_FLAW_BAD_VIBES,
		ChatType.ANTAG_FLAW_SUSPICION,
		ChatType.ANTAG_FLAW_SIPHON,
		ChatType.ANTAG_FLAW_SHORT_CIRCUIT,
		ChatType.ANTAG_FLAW_SIGNAL_TO_NOISE,
		ChatType.ANTAG_FLAW_STIMULATED,
		ChatType.ANTAG_FLAW_PORCELAIN,
		ChatType.ANTAG_FLAW_ATTENTION_SEEKER,
		ChatType.ANTAG_FLAW_SELECTIVE_DEAFNESS,
		ChatType.ANTAG_FLAW_MEMORY_LAPSE,
	};

	static Dictionary<ChatType, int> antagCounts = new Dictionary<ChatType, int>();
	/// <summary>
	/// 3 * 60 * 1000 = 180000 ms, so taunts come at least three minutes apart on the TimeManager
	/// clock.
	/// </summary>
	static float antagDelay = 3 * 60 * 1000;

	/// <summary>
	/// A reused buffer that GetDeadnautVisibilityGroups fills on each DoAntagonism call.
	/// </summary>
	static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();

	static void Initialise()
	{
		_locEntity = LocationGameEntity.CurrentLocation;
		// Starting the cooldown now means the first unforced taunt in a new location waits the
		// full delay.
		lastAntagUtterance = TimeManager.TimeInMilliseconds;
		antagCounts.Clear();
		antagonist = null;
		target = null;
		// This may leave both agents null when no relationship is bad enough. DoAntagonism then
		// returns false until the location changes.
		ConfigureAntagPair();
		thirdParty = null;
	}


	/// <returns>
	/// whether the antagonist was able to make the antagonising comment - if true, handles whether target will respond with defense or interject comment
	/// </returns>
	public static bool DoAntagonism(DeadnautAgentGameEntity subject, bool force = false)
	{
		//guard states
		if (LocEntity == null) { Initialise(); }

		if (antagonist == null || target == null) { return false; }
		if (antagonist.IsDead || target.IsDead) { return false; }
		if (!force)
		{
			// Without force, only the antagonist or target can trigger a taunt, and the cooldown
			// applies.
			if (antagonist != subject && target != subject) { return false; }
			if (TimeManager.TimeInMilliseconds < (lastAntagUtterance + antagDelay)) { return false; }
        }
        // The timestamp is updated before the visibility check, so an attempt that fails on
        // grouping still uses up the cooldown.
        lastAntagUtterance = TimeManager.TimeInMilliseconds;

        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict, true);
        HashSet<DeadnautAgentGameEntity> group = sharedVisDict.Values.MergeSetsAndUnion().FirstOrDefault(g => g.Contains(antagonist) && g.Contains(target));
        if (group == null) { return false; }//not in same group

		List<ChatType> reactions = new List<ChatType>();
		// Added only when the antagonist is above 95% health and healthier than the target.
		if (antagonist.HealthAsPercentage > 0.95f && antagonist.HealthAsPercentage > target.HealthAsPercentage) { reactions.Add(ChatType.ANTAG_GETTING_HURT); }
		// Any combat record with the target as attacker unlocks both shooting taunts.
		if (Combat.Encounter.Log.Records.Any(r => r.AttackerAsAgent == target)) { reactions.Add(ChatType.ANTAG_MISSED_SHOT); reactions.Add(ChatType.ANTAG_STRAY_BULLETS); }
		// ANTAG_SIGNALS is not one-time, so the filtered list below always has at least one
		// option.
		reactions.Add(ChatType.ANTAG_SIGNALS);
		if (target.GetGameModel<DeadnautAgentGameModel>().Mutation > 0) { reactions.Add(ChatType.ANTAG_CLONE); }

		var deadDeadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(dn => dn.IsDead);
		// The chosen dead deadnaut stays in thirdParty on later calls, because only Initialise
		// clears it.
		if (deadDeadnauts.Any()) { reactions.Add(ChatType.ANTAG_BLAME_DEATH); thirdParty = deadDeadnauts.Random(); }

		reactions.Add(ChatType.ANTAG_HOME);
		reactions.Add(ChatType.ANTAG_KNOWLEDGE);

		// Each preference key of the target is looked up in the antagonist's dictionary, so both
		// must hold the same keys. A value of 0 picks the DISLIKE line, and any other value picks
		// LIKE.
		foreach (var envFactor in target.GetGameModel<AgentGameModel>().SituationPreference)
		{
			if (envFactor.Value != antagonist.GetGameModel<AgentGameModel>().SituationPreference[envFactor.Key])
			{
				switch (envFactor.Key)
				{
					case AgentManager.SituationFactors.COLLAPSE:
						if (envFactor.Value == 0) { reactions.Add(ChatType.ANTAG_ENVIRO_DESTRUCTION_DISLIKE); }
						else { reactions.Add(ChatType.ANTAG_ENVIRO_DESTRUCTION_LIKE); }
						break;
					case AgentManager.SituationFactors.COMBAT:
						if (envFactor.Value == 0) { reactions.Add(ChatType.ANTAG_ENVIRO_COMBAT_DISLIKE); }
						else { reactions.Add(ChatType.ANTAG_ENVIRO_COMBAT_LIKE); }
						break;
					case AgentManager.SituationFactors.CONFINEMENT:
						if (envFactor.Value == 0) { reactions.Add(ChatType.ANTAG_ENVIRO_CONFINED_DISLIKE); }
						else { reactions.Add(ChatType.ANTAG_ENVIRO_CONFINED_LIKE); }
						break;
					case AgentManager.SituationFactors.DEATH:
						if (envFactor.Value == 0) { reactions.Add(ChatType.ANTAG_ENVIRO_DEATH_DISLIKE); }
						else { reactions.Add(ChatType.ANTAG_ENVIRO_DEATH_LIKE); }
						break;
					case AgentManager.SituationFactors.ISOLATION:
						if (envFactor.Value == 0) { reactions.Add(ChatType.ANTAG_ENVIRO_ISOLATED_DISLIKE); }
						else { reactions.Add(ChatType.ANTAG_ENVIRO_ISOLATED_LIKE); }
						break;
					default:
						break;
				}
			}
		}

		// Only flaws the target has and the antagonist lacks become taunts.
		foreach (var flaw in target.GetGameModel<AgentGameModel>().Flaws)
		{
			if (!antagonist.GetGameModel<AgentGameModel>().Flaws.Contains(flaw))
			{
				switch (flaw.flawType)
				{
					case FLAWS.ATTENTION_SEEKER:
						reactions.Add(ChatType.ANTAG_FLAW_ATTENTION_SEEKER);
						break;
					case FLAWS.BAD_VIBES:
						reactions.Add(ChatType.ANTAG_FLAW_BAD_VIBES);
						break;
					case FLAWS.MEMORY_LAPSE:
						reactions.Add(ChatType.ANTAG_FLAW_MEMORY_LAPSE);
						break;
					case FLAWS.PORCELAIN:
						reactions.Add(ChatType.ANTAG_FLAW_PORCELAIN);
						break;
					case FLAWS.SELECTIVE_DEAFNESS:
						reactions.Add(ChatType.ANTAG_FLAW_SELECTIVE_DEAFNESS);
						break;
					case FLAWS.SHORT_CIRCUIT:
						reactions.Add(ChatType.ANTAG_FLAW_SHORT_CIRCUIT);
						break;
					case FLAWS.SIGNAL_TO_NOISE:
						reactions.Add(ChatType.ANTAG_FLAW_SIGNAL_TO_NOISE);
						break;
					case FLAWS.SIPHON:
						reactions.Add(ChatType.ANTAG_FLAW_SIPHON);
						break;
					case FLAWS.STIMULATED:
						reactions.Add(ChatType.ANTAG_FLAW_STIMULATED);
						break;
					case FLAWS.SUSPICION:
						reactions.Add(ChatType.ANTAG_FLAW_SUSPICION);
						break;
					default:
						break;
				}
			}
		}

		var allowedReactions = reactions.Where(u => (!oneTimeAntags.Contains(u)) || (oneTimeAntags.Contains(u) && !antagCounts.ContainsKey(u)));//filter reactions restricted to one use
		if (allowedReactions.Any())
		{
			ChatType reaction = allowedReactions.Random();

			//keep count of one time uses
			if (!antagCounts.ContainsKey(reaction)) { antagCounts.Add(reaction, 1); }
			else { antagCounts[reaction]++; }

			antagonist.Say(reaction, target.GetGameModel<AgentGameModel>(), thirdParty == null ? null : thirdParty.GetGameModel<AgentGameModel>());

			// The bystander in the group with the highest cohesion bonus. This is null when the
			// group holds only the pair, and every agent needs a COHESION skill entry.
			var interjector = group.Where(dn => dn != target && dn != antagonist).OrderByDescending(dn => dn.GetGameModel<AgentGameModel>().SkillBonuses.First(sb => sb.Key.label == Skills.COHESION).Value).FirstOrDefault();
			DoDefense(interjector);
		}
		return true;
	}

	/// <returns>
	/// whether the target will respond with a defense line instead of an interjection
	/// </returns>
	static bool DoDefense(DeadnautAgentGameEntity interjector)
	{
		AgentGameModel agent = target.GetGameModel<AgentGameModel>();
		AgentGameModel antag = antagonist.GetGameModel<AgentGameModel>();

		// The chance lies between 0.1 and 0.9. The defense succeeds when the random roll is at
		// most this value.
		float defencePercent = CohesionAsPercent(agent);

		if (UnityEngine.Random.Range(0f, 1f) > defencePercent) 
		{
			//failed to defend
			if (interjector != null && TryInterject(interjector)) //interjector succeeded
			{
				interjector.Say(ChatType.ANTAG_INTERJECT);
			}
			else //failed tp defend and/or interjector unable to interject
			{
				// The buffs mirror each other: each one names the other agent and is limited to
				// that one entity.
				RelationshipBuff buff = new RelationshipBuff(agent, "Antagonised by " + antag.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>() { antagonist }, true);
				agent.TryApplyBuff(buff);
				RelationshipBuff buff2 = new RelationshipBuff(antag, "Antagonising " + agent.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>() { target }, true);
				antag.TryApplyBuff(buff2);
			}
			return false;
		}
		else
		{
			//successful defence
			target.Say(ChatType.ANTAG_DEFENSE, antagonist.GetGameModel<AgentGameModel>());
		}
		return true;
	}

	/// <returns>
	/// whether the interjector will interject or return to their antagonised state
	/// </returns>
	static bool TryInterject(DeadnautAgentGameEntity interjector)
	{
		if (interjector == null) { return false; }

		// The roll uses the target's cohesion, not the interjector's.
		float interjectPercent = CohesionAsPercent(target.GetGameModel<AgentGameModel>());
		if (UnityEngine.Random.Range(0f, 1f) > interjectPercent)
		{
			//failed to interject
			return false;
		}
		return true;
	}

	static float CohesionAsPercent(AgentGameModel agent)
	{
		float skill = agent.SkillBonuses.First(s => s.Key.label == Skills.COHESION).Value;
		// Example values: a skill of 40 gives 0.4; 5 gives 0.05, which clamps to 0.1; 250 clamps
		// to 0.9.
		skill = Mathf.Clamp(skill / 100f, 0.1f, 0.9f);
		return skill;
	}

	/// <returns>
	/// whether an agent with relationship problems was found
	/// </returns>
	static bool ConfigureAntagPair()
	{
		var areOkay = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(dn => !dn.IsDead);
		if (!areOkay.Any()) { return false; }

		Tuple<DeadnautAgentGameEntity, DeadnautAgentGameEntity> antagPair = null;
		// Starting at 6 means only scores below 6 are considered. Because of the strict less-than,
		// a later deadnaut replaces the pair only with a lower score, so the first one found wins
		// a tie.
		int worstRelScore = 6;

		foreach (var dn in areOkay)
		{
			// Each living deadnaut offers its lowest-scored living relationship.
			var unhappyRel = dn.GetRelationships().Where(kvp => !kvp.Key.IsDead && kvp.Value < worstRelScore).OrderBy(kvp => kvp.Value);
			if (unhappyRel.Any())
			{
				var rel = unhappyRel.First();
				antagPair = new Tuple<DeadnautAgentGameEntity, DeadnautAgentGameEntity>(dn, rel.Key as DeadnautAgentGameEntity);
				worstRelScore = rel.Value;
			}
		}

		// The worst score must be 3 or lower. If nothing scored below 6, antagPair is still null,
		// but this return comes before it is used.
		if (worstRelScore > 3) { return false; }//not bad enough feeling

		var fromCohesion = antagPair.First.GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.COHESION).Value;
		var subjCohesion = antagPair.Second.GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.COHESION).Value;

		// The agent with lower cohesion antagonises. On a tie, the second agent becomes the
		// antagonist.
		if (fromCohesion < subjCohesion)
		{
			antagonist = antagPair.First;
			target = antagPair.Second;
		}
		else
		{
			antagonist = antagPair.Second;
			target = antagPair.First;
		}
		return true;
	}
}
