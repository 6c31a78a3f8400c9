using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base for timed effects on an agent: Apply and Remove call the OnApply/OnRemove hooks and, only
/// when the hook returns true, stamp the current time and refresh the agent entity's bonus cache.
/// </summary>
public class BuffData {
	protected AgentGameModel Agent;
	protected int Magnitude;
	protected float Milliseconds;
	protected float MillisecondsSinceStart;
	protected string Description;
	/// <summary>
	/// Defaults to true, so every buff type here refreshes the bonus cache on a successful apply or
	/// remove.
	/// </summary>
	protected bool FlushActionCache = true;
	public BuffData () {
	}
	public int GetMagnitude () {
		return Magnitude;
	}
	/// <summary>
	/// A negative Milliseconds means the buff never expires; otherwise, for example, a buff stamped
	/// at 1000 ms with a 500 ms duration reports true from 1501 ms onward.
	/// </summary>
	public bool DurationPassed () {
		if (Milliseconds < 0f) {
			return false;
		}
		return TimeManager.TimeInMilliseconds - MillisecondsSinceStart > Milliseconds;
	}
	public AgentGameModel GetAgent () {
		return Agent;
	}
	public virtual string GetDescription () {
		return Description;
	}
	/// <summary>
	/// A false result from OnApply leaves the start time unchanged and skips the cache refresh, so
	/// subclasses use it to reject the buff.
	/// </summary>
	public bool Apply () {
		if (OnApply()) {
			MillisecondsSinceStart = TimeManager.TimeInMilliseconds;
			if (FlushActionCache && Agent != null) {
				// The cache refresh is skipped when the agent has no matching entity.
				AgentGameEntity agentGameEntity = EntityManager.ModelToEntity<AgentGameEntity>(Agent);
				if (agentGameEntity != null) {
					agentGameEntity.FlushBonusCache();
				}
			}
			return true;
		}
		return false;
	}
	public bool Remove (bool force = false) {
		if (OnRemove(force)) {
			// Remove also overwrites the start time, so DurationPassed measures from the removal
			// once it has run.
			MillisecondsSinceStart = TimeManager.TimeInMilliseconds;
			if (FlushActionCache && Agent != null) {
				AgentGameEntity agentGameEntity = EntityManager.ModelToEntity<AgentGameEntity>(Agent);
				if (agentGameEntity != null) {
					agentGameEntity.FlushBonusCache();
				}
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// The base hooks accept unconditionally; subclasses override them to change agent state.
	/// </summary>
	public virtual bool OnApply () {
		return true;
	}
	public virtual bool OnRemove (bool force = false) {
		return true;
	}
}
public class CombatBuff : BuffData {
	private ArtifactTemplateManager.DamageCriticals affectedByCrit;
	public CombatBuff(AgentGameModel agent, string description, int magnitude, float duration, ArtifactTemplateManager.DamageCriticals crit) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
		affectedByCrit = crit;
	}
	public ArtifactTemplateManager.DamageCriticals GetCriticalEffect () {
		return affectedByCrit;
	}
	public override bool OnApply () {
		return true;
	}
	public override bool OnRemove (bool force = false) {
		return true;
	}
}
public class DeafBuff : BuffData {
	public DeafBuff(AgentGameModel agent, string description, int magnitude, float duration) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
	}
	public override bool OnApply () {
		return true;
	}
	public override bool OnRemove (bool force = false) {
		return true;
	}
}
/// <summary>
/// Scales every current skill bonus of the agent while it is active, allowing only one such buff on
/// the agent at a time.
/// </summary>
public class MultiSkillBuff : BuffData {
	public HashSet<DeadnautAgentGameEntity> othersInGrp;
	public MultiSkillBuff(AgentGameModel agent, string description, int magnitude, float duration, HashSet<DeadnautAgentGameEntity> otherDNs) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
		othersInGrp = otherDNs;
	}
	public override bool OnApply () {
		// Rejects the buff if Agent.Buffs already contains any MultiSkillBuff.
		if (Enumerable.Any<BuffData>(Agent.Buffs, (BuffData b) => b is MultiSkillBuff)) {
			return false;
		}
		foreach (KeyValuePair<BackstorySkill, int> kvp in Agent.SkillBonuses) {
			// The multiplier grows by a quarter per magnitude step, so magnitude 2 gives 1 + 2 ×
			// 0.25 = 1.5.
			Agent.ApplyRelationshipSkillBonusOrCurse(kvp.Key, 1f + (float)Magnitude * 0.25f);
		}
		return true;
	}
	public override bool OnRemove (bool force = false) {
		// Removal goes by skill label for each entry in SkillBonuses at removal time, not at apply
		// time.
		foreach (KeyValuePair<BackstorySkill, int> kvp in Agent.SkillBonuses) {
			Agent.RemoveSkillBuffFromRelEvent(kvp.Key.label);
		}
		return true;
	}
}
public class RelationshipBuff : BuffData {
	private HashSet<DeadnautAgentGameEntity> OtherDNs;
	private bool fromFlaw;
	public RelationshipBuff(AgentGameModel agent, string description, int magnitude, float duration, IEnumerable<DeadnautAgentGameEntity> otherDNs, bool fromFlaw) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
		OtherDNs = GeneralUtilities.ToHashSet<DeadnautAgentGameEntity>(otherDNs);
		this.fromFlaw = fromFlaw;
	}
	public bool IsFromFlawEvent () {
		return fromFlaw;
	}
	public override bool OnApply () {
		// Adds Magnitude as a temporary relationship modifier toward each other agent; OnRemove
		// adds the negated amount for the same set.
		foreach (AgentGameModel item in OtherDNs.Select((DeadnautAgentGameEntity o) => o.GetGameModel<AgentGameModel>())) {
			Agent.AddRelationshipTempMod(item, Magnitude, false);
		}
		return true;
	}
	public override bool OnRemove (bool force = false) {
		// This reverses only the temporary relationship changes that this buff added.
		foreach (AgentGameModel item in OtherDNs.Select((DeadnautAgentGameEntity o) => o.GetGameModel<AgentGameModel>())) {
			Agent.AddRelationshipTempMod(item, -Magnitude, false);
		}
		return true;
	}
}
public class SkillBuff : BuffData {
	private Skills affectedSkill;
	private float SkillMod;
	private bool FromFlaw;
	public SkillBuff(AgentGameModel agent, string description, int magnitude, float duration, Skills skill, float skillMod, bool fromFlaw) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
		affectedSkill = skill;
		FromFlaw = fromFlaw;
		SkillMod = skillMod;
	}
	public override bool OnApply () {
		// First throws if no registered backstory skill has the affected label.
		Agent.ApplyRelationshipSkillBonusOrCurse(Singleton<RootTemplateManager>.Instance.backstory.RegisteredSkills.First((BackstorySkill s) => s.label == affectedSkill), SkillMod);
		return true;
	}
	public override bool OnRemove (bool force = false) {
		// The flaw flag picks which removal routine undoes the bonus.
		if (FromFlaw) {
			Agent.RemoveSkillBuffFromFlawEvent(affectedSkill);
		}
		else {
			Agent.RemoveSkillBuffFromRelEvent(affectedSkill);
		}
		return true;
	}
}
public class StabilityBuff : BuffData {
	private float mod;
	public StabilityBuff(AgentGameModel agent, string description, int magnitude, float duration, float stabilityMod, bool onlyOne) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
		mod = stabilityMod;
	}
	public override bool OnApply () {
		// Only one StabilityBuff may act at a time; if Agent.Buffs already holds one,
		// SituationModifier is left unchanged.
		if (Enumerable.Any<BuffData>(Agent.Buffs, (BuffData b) => b is StabilityBuff)) {
			return false;
		}
		Agent.SituationModifier += mod;
		return true;
	}
	public override bool OnRemove (bool force = false) {
		// Removal subtracts the same mod that apply added.
		Agent.SituationModifier -= mod;
		return true;
	}
}
/// <summary>
/// Shifts attribute modifiers while active and, when it expires normally, chains into a withdrawal
/// StimBuff with penalties.
/// </summary>
public class StimBuff : BuffData {
	private Dictionary<AgentTemplate.Attributes, int> buffAmounts;
	private int stimPhase;
	private float withdrawalDuration;
	public StimBuff(AgentGameModel agent, string description, int magnitude, float duration, bool flushActionCache, Dictionary<AgentTemplate.Attributes, int> buffs, int phase, float withdrawalTimeLimit) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
		buffAmounts = buffs;
		stimPhase = phase;
		withdrawalDuration = withdrawalTimeLimit;
	}
	public override bool OnApply () {
		foreach (KeyValuePair<AgentTemplate.Attributes, int> buffAmount in buffAmounts) {
			// Each modifier is kept within -5 to 5, so a current 4 plus a buff of 3 becomes 5.
			Agent.VAWGmods[buffAmount.Key] = Mathf.Clamp(Agent.VAWGmods[buffAmount.Key] + buffAmount.Value, -5, 5);
		}
		return true;
	}
	public override bool OnRemove (bool force = false) {
		foreach (KeyValuePair<AgentTemplate.Attributes, int> buffAmount in buffAmounts) {
			Agent.VAWGmods[buffAmount.Key] = Mathf.Clamp(Agent.VAWGmods[buffAmount.Key] - buffAmount.Value, -5, 5);
		}
		// Withdrawal happens only on an unforced removal of a positive-magnitude stim; the
		// withdrawal buff has magnitude -1, so it never spawns another.
		if (!force && Magnitude > 0) {
			Dictionary<AgentTemplate.Attributes, int> dictionary = new Dictionary<AgentTemplate.Attributes, int>();
			// Each phase picks a random base attribute above 1 for a -1 penalty. A repeated pick
			// just rewrites the same key, so three phases may give fewer than three penalties, and
			// none when no attribute qualifies.
			for (int j = 0; j < stimPhase; j++) {
				IEnumerable<AgentTemplate.Attributes> candidates = from kvp in Agent.VAWGBase
																   where kvp.Value > 1
																   select kvp.Key;
				if (Enumerable.Any(candidates)) {
					dictionary[NumericUtilities.Random<AgentTemplate.Attributes>(candidates)] = -1;
				}
			}
			// Builds the description from the penalized attribute names in lower case, joined with
			// commas.
			string text = "Withdrawal: " + StringUtilities.JoinAsString<string>(from k in dictionary.Keys
																		select k.ToString().ToLower(), ",", true);
			// The withdrawal buff keeps the stim phase and lasts withdrawalDuration. Its own
			// withdrawal limit is 0, which never matters because its magnitude blocks further
			// chaining.
			StimBuff buff = new StimBuff(Agent, text, -1, withdrawalDuration, flushActionCache: true, dictionary, stimPhase, 0f);
			Agent.TryApplyBuff(buff);
		}
		return true;
	}
}
public class TakingDamageBuff : BuffData {
	public TakingDamageBuff(AgentGameModel agent, string description, int magnitude, float duration) {
		Agent = agent;
		Description = description;
		Magnitude = magnitude;
		Milliseconds = duration;
	}
	public override bool OnApply () {
		return true;
	}
	public override bool OnRemove (bool force = false) {
		return true;
	}
}
