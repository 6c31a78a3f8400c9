/*
 * Holds one agent's persistent state: names, gender, VAWG attributes, relationships, body parts,
 * equipment, buffs and the offsets that feed its skill bonuses. FromTemplate builds an agent by
 * running the Generate methods in a fixed order and then ResetAgent. Static lookup tables for
 * size, variant and crit multipliers are built lazily on first read and shared by every agent.
 * SkillBonuses is cached and only rebuilt after InvalidateSkillBonusCache. Equipment lives in two
 * places: the EquippedItems dictionary for ordinary slots and the EquippedStimItems array for belt
 * slots. Both EquipItem overloads store the result of item.Clone(false) rather than the item
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Data;
using UnityEngine.Serialization;

// DeadNaut Data Model
// Used to persist all data about a particular player agent
// Either the Player of a IT922 bot or an Enemy
[Serializable()]
public class AgentGameModel : GameModel
{
	public long dbRef = -1;
	// start fresh
	public AgentTemplate template { get; set; }
	/// <summary>
	/// When _firstName is null the agent is mononymous, and the getter returns SecondName, so
	/// FirstName is never null unless SecondName is too. Setting FirstName to null makes the agent
	/// mononymous again.
	/// </summary>
	public string FirstName {
		get {
			if (_firstName == null) {
				return SecondName;
			}
			return _firstName;
		}
		set {
			_firstName = value;
		}
	}
	private string _firstName;
	public string SecondName { get; set; }
	/// <summary>
	/// A mononymous agent yields SecondName alone. Otherwise the two names are joined with one
	/// space, e.g. "A" and "B" give "A B".
	/// </summary>
	public string FullName {
		get {
			if (_firstName == null) {
				return SecondName;
			}
			return FirstName + " " + SecondName;
		}
	}
	public bool IsMononymous {
		get {
			return _firstName == null;
		}
	}
	public bool IsDead { get; set; }
	/// <summary>
	/// A value of -1 marks a preference not yet chosen. GenerateSituationalPreferences only
	/// replaces -1 entries, so values set before generation are kept.
	/// </summary>
	public Dictionary<AgentManager.SituationFactors, int> SituationPreference = new Dictionary<AgentManager.SituationFactors, int>(EnumComparer<AgentManager.SituationFactors>.Comparer) {
		{ AgentManager.SituationFactors.COLLAPSE, -1 },
		{ AgentManager.SituationFactors.ISOLATION, -1 },
		{ AgentManager.SituationFactors.DEATH, -1 },
		{ AgentManager.SituationFactors.CONFINEMENT, -1 },
		{ AgentManager.SituationFactors.COMBAT, -1 },
	};
	/// <summary>
	/// UpdateSituationalFactors overwrites these entries with 0 or 1 flags describing the agent's
	/// current surroundings.
	/// </summary>
	public Dictionary<AgentManager.SituationFactors, int> SituationEnvironment = new Dictionary<AgentManager.SituationFactors, int>(EnumComparer<AgentManager.SituationFactors>.Comparer) {
		{ AgentManager.SituationFactors.COLLAPSE, 0 },
		{ AgentManager.SituationFactors.ISOLATION, 0 },
		{ AgentManager.SituationFactors.DEATH, 0 },
		{ AgentManager.SituationFactors.CONFINEMENT, 0 },
		{ AgentManager.SituationFactors.COMBAT, 0 },
	};
	/// <summary>
	/// ResetFlawMods puts this back to 1.
	/// </summary>
	public float SituationModifier = 1f;
	public AgentTemplate.Genders gender { get; set; }

	// I don't like duplication, but handling serialization seems to get complex if I want to have this as part of the
	// the model AND the template
	private static Dictionary<BodySize, float> _sizeHealthMods;
	/// <summary>
	/// The table is built once from the body sizes registered in the RootTemplateManager singleton,
	/// so that singleton must be loaded before the first read. A size whose type is not one of the
	/// five listed gets no entry, and looking it up throws KeyNotFoundException.
	/// </summary>
	private static Dictionary<BodySize, float> sizeHealthMods {
		get {
			if (_sizeHealthMods == null) {
				_sizeHealthMods = new Dictionary<BodySize, float>();
				foreach (BodySize size in Singleton<RootTemplateManager>.Instance.characteristics.bodySizes) {
					if (size.type == CharacteristicsManager.AgentSizes.TINY) {
						_sizeHealthMods.Add(size, 0.5f);
					} else if (size.type == CharacteristicsManager.AgentSizes.SMALL) {
						_sizeHealthMods.Add(size, 0.75f);
					} else if (size.type == CharacteristicsManager.AgentSizes.MEDIUM) {
						_sizeHealthMods.Add(size, 1f);
					} else if (size.type == CharacteristicsManager.AgentSizes.LARGE) {
						_sizeHealthMods.Add(size, 1.25f);
					} else if (size.type == CharacteristicsManager.AgentSizes.HUGE) {
						_sizeHealthMods.Add(size, 1.5f);
					}
				}
			}
			return _sizeHealthMods;
		}
	}
	private static Dictionary<BodySize, float> _sizeSpeedMods;
	/// <summary>
	/// Built the same way as sizeHealthMods, but with the opposite trend: smaller bodies move
	/// faster, from 1.25 for TINY down to 0.25 for HUGE.
	/// </summary>
	private static Dictionary<BodySize, float> sizeSpeedMods {
		get {
			if (_sizeSpeedMods == null) {
				_sizeSpeedMods = new Dictionary<BodySize, float>();
				foreach (BodySize size in Singleton<RootTemplateManager>.Instance.characteristics.bodySizes) {
					if (size.type == CharacteristicsManager.AgentSizes.TINY) {
						_sizeSpeedMods.Add(size, 1.25f);
					} else if (size.type == CharacteristicsManager.AgentSizes.SMALL) {
						_sizeSpeedMods.Add(size, 1.1f);
					} else if (size.type == CharacteristicsManager.AgentSizes.MEDIUM) {
						_sizeSpeedMods.Add(size, 1f);
					} else if (size.type == CharacteristicsManager.AgentSizes.LARGE) {
						_sizeSpeedMods.Add(size, 0.5f);
					} else if (size.type == CharacteristicsManager.AgentSizes.HUGE) {
						_sizeSpeedMods.Add(size, 0.25f);
					}
				}
			}
			return _sizeSpeedMods;
		}
	}
	private static Dictionary<AgentTemplate.AgentVariants, float> _variantHealthMods;
	/// <summary>
	/// Keyed by enum value, so unlike the size tables it needs no template data. A variant missing
	/// here makes HealthModifier throw.
	/// </summary>
	private static Dictionary<AgentTemplate.AgentVariants, float> variantHealthMods {
		get {
			if (_variantHealthMods == null) {
				_variantHealthMods = new Dictionary<AgentTemplate.AgentVariants, float>();
				_variantHealthMods.Add(AgentTemplate.AgentVariants.CONTROLLER, 1.5f);
				_variantHealthMods.Add(AgentTemplate.AgentVariants.HORROR, 2f);
				_variantHealthMods.Add(AgentTemplate.AgentVariants.POSSESSED, 0.91f);
				_variantHealthMods.Add(AgentTemplate.AgentVariants.DISEASED, 3f);
				_variantHealthMods.Add(AgentTemplate.AgentVariants.ENHANCED, 1.5f);
				_variantHealthMods.Add(AgentTemplate.AgentVariants.GHOST, 1.5f);
				_variantHealthMods.Add(AgentTemplate.AgentVariants.CRITTER, 0.75f);
				_variantHealthMods.Add(AgentTemplate.AgentVariants.HUMAN, 1f);
			}
			return _variantHealthMods;
		}
	}
	private static Dictionary<AgentTemplate.AgentVariants, float> _variantSpeedMods;
	private static Dictionary<AgentTemplate.AgentVariants, float> variantSpeedMods {
		get {
			if (_variantSpeedMods == null) {
				_variantSpeedMods = new Dictionary<AgentTemplate.AgentVariants, float>();
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.CONTROLLER, 0.55f);
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.HORROR, 0.55f);
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.POSSESSED, 0.8f);
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.DISEASED, 0.25f);
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.ENHANCED, 1f);
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.GHOST, 0.5f);
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.CRITTER, 1.15f);
				_variantSpeedMods.Add(AgentTemplate.AgentVariants.HUMAN, 1f);
			}
			return _variantSpeedMods;
		}
	}
	private static Dictionary<AgentTemplate.AgentVariants, float> _critVariantModifiers;
	/// <summary>
	/// Read only through CritModifier. The agent's template must be set and its baseVariantType
	/// must be one of the eight keys.
	/// </summary>
	private static Dictionary<AgentTemplate.AgentVariants, float> critVariantModifiers {
		get {
			if (_critVariantModifiers == null) {
				_critVariantModifiers = new Dictionary<AgentTemplate.AgentVariants, float>();
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.CONTROLLER, 2f);
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.HORROR, 2f);
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.POSSESSED, 1.2f);
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.DISEASED, 1.2f);
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.ENHANCED, 1.3f);
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.GHOST, 1.5f);
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.CRITTER, 1.1f);
				_critVariantModifiers.Add(AgentTemplate.AgentVariants.HUMAN, 1f);
			}
			return _critVariantModifiers;
		}
	}
	public float CritModifier {
		get {
			return critVariantModifiers[template.baseVariantType];
		}
	}
	/// <summary>
	/// Multiplies the size factor, VIGOR from VAWGBase divided by 5, and the variant factor.
	/// VAWGmods are ignored. Example: LARGE (1.25) with VIGOR 5 (5/5 = 1) and HUMAN (1) gives 1.25.
	/// VIGOR 3 gives 0.6, because the division is done in float.
	/// </summary>
	public float HealthModifier {
		get {
			return sizeHealthMods[bodySize] * (VAWGBase[AgentTemplate.Attributes.VIGOR] / 5f) 
				* variantHealthMods[template.baseVariantType];
		}
	}
	/// <summary>
	/// The explicit null check gives a clearer message than the ArgumentNullException a dictionary
	/// throws on a null key. Example: HUGE (0.25) times CRITTER (1.15) gives 0.2875.
	/// </summary>
	public float SpeedModifier {
		get {
			if (bodySize == null)
				throw new Exception("Body size is null");
			return sizeSpeedMods[bodySize] * variantSpeedMods[template.baseVariantType];
		}
	}

	// Colours
	public Color c0; // base colour
	public Color c1; // secondary colour
	public Color c2; // tertiary colour

	// Social
	public Dictionary<AgentGameModel, int> _relationships = new Dictionary<AgentGameModel, int>();
	/// <summary>
	/// These temporary offsets are added on top of _relationships. They are not clamped, are
	/// accumulated by AddRelationshipTempMod and are cleared by ResetFlawMods.
	/// </summary>
	public Dictionary<AgentGameModel, int> RelationshipTempChange = new Dictionary<AgentGameModel, int>();
	/// <summary>
	/// Recomputed on every read by combining the stored scores with the temporary offsets through
	/// MergeAndSum. A read therefore shows clamped base values plus unclamped offsets.
	/// </summary>
	public Dictionary<AgentGameModel, int> Relationships {
		get {
			return _relationships.MergeAndSum(RelationshipTempChange, 1);
		}
	}

	// Age at this point in their timeline, units not specified.
	public int age { get; set; }

	// Contextually fixed properties
	public Dictionary<AgentTemplate.Attributes, int> VAWGBase = new Dictionary<AgentTemplate.Attributes, int>(EnumComparer<AgentTemplate.Attributes>.Comparer) {
		{ AgentTemplate.Attributes.VIGOR,1},
		{AgentTemplate.Attributes.ACUITY,1},
		{AgentTemplate.Attributes.WITS,1},
		{AgentTemplate.Attributes.GRIT,1},
	};

	// Run-time variables
	public Dictionary<AgentTemplate.Attributes, int> VAWGmods = new Dictionary<AgentTemplate.Attributes, int>(EnumComparer<AgentTemplate.Attributes>.Comparer) {
		{AgentTemplate.Attributes.VIGOR,0},
		{AgentTemplate.Attributes.ACUITY,0},
		{AgentTemplate.Attributes.WITS,0},
		{AgentTemplate.Attributes.GRIT,0},
	};
	/// <summary>
	/// TryApplyBuff adds buffs to this list only when they apply; TryEndBuffs and EndBuff take them
	/// out.
	/// </summary>
	public List<BuffData> Buffs = new List<BuffData>();


	// tick timer count in milliseconds
	float stimTimerInMilliseconds;
	// about 5 minutes for start stim
	static int startStimTimeLimitMilliseconds = 300000;
	// minute for withdrawals
	static int startWithdrawalLimitMilliseconds = 60000;

	/// <summary>
	/// These two limits start at the base values. Each ActivateStim call shortens the stim limit
	/// and lengthens the withdrawal limit, and ResetStimVariables restores both.
	/// </summary>
	int currentStimTimeLimitMilliseconds = startStimTimeLimitMilliseconds;
	int currentWithdrawalLimitMilliseconds = startWithdrawalLimitMilliseconds;
	/// <summary>
	/// Counts stim activations since the last reset and is passed to each new StimBuff.
	/// </summary>
	int stimPhase;

	public void ResetStimVariables() {
		currentStimTimeLimitMilliseconds = startStimTimeLimitMilliseconds;
		currentWithdrawalLimitMilliseconds = startWithdrawalLimitMilliseconds;
		stimTimerInMilliseconds = 0;
		stimPhase = 0;
	}

	// Has any positive modifier
	public bool IsStimulated {
		// The agent can be stimulated and withdrawing at once when one modifier is positive and
		// another is negative. Max works here because VAWGmods is created with four entries.
		get {
			return VAWGmods.Values.Max() > 0;
		}
	}

	public bool IsWithdrawing {
		get {
			return VAWGmods.Values.Min() < 0;
		}
	}

	// Some elements require this check, don't procrastinate so hard next time
	private bool isSkillBonusCacheStale = true;
	/// <summary>
	/// Changes to VAWGBase, VAWGmods, BackstoryOptions or the three skill offset dictionaries are
	/// not seen by SkillBonuses until this is called. ResetAgent and ApplySkillMutation call it
	/// themselves.
	/// </summary>
	public void InvalidateSkillBonusCache() {
		isSkillBonusCacheStale = true;
	}

	private Dictionary<BackstorySkill, int> cachedSkillBonuses = new Dictionary<BackstorySkill, int>(16);
	/// <summary>
	/// Each registered skill starts from its attribute part; trainer bonuses and the flaw,
	/// relationship-event and mutation offsets are then added. The result is kept until the cache
	/// is marked stale again.
	/// </summary>
	public Dictionary<BackstorySkill, int> SkillBonuses {
		get {

			if (isSkillBonusCacheStale) {

				Dictionary<BackstorySkill, int> baseBonuses = new Dictionary<BackstorySkill, int>();
				foreach (BackstorySkill skill in Singleton<RootTemplateManager>.Instance.backstory.RegisteredSkills) {
					baseBonuses.Add(skill, 0);
					foreach (KeyValuePair<AgentTemplate.Attributes, int> kvp in skill.VAWGBonuses) {
						// Modifiers weigh eight times as much as base values. Example: a skill
						// weighting VIGOR by 2, with base 3 and mod 1, gets (3 + 1*8) * 2 = 22.
						baseBonuses[skill] += (VAWGBase[kvp.Key] + VAWGmods[kvp.Key] * 8) * kvp.Value;
					}
				}

				// List of training on each skill
				Dictionary<BackstorySkill, int> badSkillStuff = BackstoryOptions
					.SelectMany(optionList => optionList.Value.Where(option =>
						option.GetType() == typeof(BackstoryTrainer)))
					.SelectMany(p => ((BackstoryTrainer)p).SkillBonuses, (p, kvp) => new { p, kvp })
					.GroupBy(a => a.kvp.Key, a => a.kvp)
					.Select(g => new { skill = g.Key, bonus = (g.Sum(v => v.Value) * 4) })
					.ToDictionary(kvp => kvp.skill, kvp => kvp.bonus);

				// The offsets are merged into the trainer totals before being added to the
				// attribute-based values. A skill that appears only in an offset dictionary still
				// ends up in the result.
				badSkillStuff = badSkillStuff.MergeAndSum(_skillFlawMods);
				badSkillStuff = badSkillStuff.MergeAndSum(_skillRelEventMods);
				badSkillStuff = badSkillStuff.MergeAndSum(_skillMutations);

				cachedSkillBonuses =  baseBonuses.MergeAndSum(badSkillStuff);
				// The flag is cleared only after a full rebuild, so an exception during the
				// rebuild leaves the cache stale and the next read tries again.
				isSkillBonusCacheStale = false;
			}

			// The same dictionary instance is returned until the next rebuild, so callers that
			// change it change the cache.
			return cachedSkillBonuses;
		}
	}
	/// <summary>
	/// Empties the caller's dictionary and refills it keyed by each skill's label, converting the
	/// int bonus to float. Add throws ArgumentException if two skills share a label.
	/// </summary>
	public void GetSkillBonuses(Dictionary<Skills, float> skillDict) {
		skillDict.Clear();

		Dictionary<BackstorySkill, int> bonuses = SkillBonuses;
		foreach (KeyValuePair<BackstorySkill, int> kvp in bonuses) {
			skillDict.Add(kvp.Key.label, kvp.Value);
		}

	}

	// Background info
	public List<BackstoryFlaw> Flaws {
		// Options are taken phase by phase in order of the phase's minAge, and only exact
		// BackstoryFlaw instances are kept. The list is built again on each read.
		get {
			return BackstoryOptions.OrderBy((KeyValuePair<BackstoryPhase, List<BackstoryOption>> kvp) => kvp.Key.minAge).SelectMany(optionList => optionList.Value.Where(option =>
				option.GetType() == typeof(BackstoryFlaw))).Select((BackstoryOption backStoryOption) => (BackstoryFlaw)backStoryOption).ToList();
		}
	}
	/// <summary>
	/// Built like Flaws, but keeps only exact BackstoryRelMod instances.
	/// </summary>
	public List<BackstoryRelMod> RelationshipMods {
		get {
			return BackstoryOptions.OrderBy((KeyValuePair<BackstoryPhase, List<BackstoryOption>> kvp) => kvp.Key.minAge).SelectMany(optionList => optionList.Value.Where(option =>
				option.GetType() == typeof(BackstoryRelMod))).Select((BackstoryOption backStoryOption) => (BackstoryRelMod)backStoryOption).ToList();
		}
	}
	public Dictionary<BackstoryPhase, List<BackstoryOption>> BackstoryOptions = new Dictionary<BackstoryPhase, List<BackstoryOption>>();

	// methods: Stats dependant on both base and mods ----
	public int GetVAWG(AgentTemplate.Attributes attribute) {
		// Throws KeyNotFoundException if the attribute is missing from either dictionary.
		return VAWGBase[attribute] + VAWGmods[attribute];
	}
	public Dictionary<AgentTemplate.Attributes, int> GetVAWGAll() {
		// When every modifier is zero the base dictionary itself is returned, so callers must not
		// change it.
		if (VAWGmods.Values.All(v => v == 0)) {
			return VAWGBase;
		} else {
			return VAWGBase.MergeAndSum(VAWGmods);
		}
	}
	/// <summary>
	/// Both action dictionaries are the template's own instances, shared with every agent made from
	/// that template.
	/// </summary>
	public Dictionary<Action, bool> activeActions {
		get {
			return template.activeActions;
		}
	}
	public Dictionary<Action, bool> passiveActions {
		get {
			return template.passiveActions;
		}
	}

	// used when initializing locations
	public Point position { get; set; }

	/// <summary>
	/// A HIGH bias picks the high aspect; any other bias picks the low one. A dimension missing
	/// from the template throws.
	/// </summary>
	public CultureAspect GetCultureAspect(CultureDimension dimension) {
		return (template.cultureBiases[dimension] == AgentTemplate.Biases.HIGH) ? dimension.highAspect : dimension.lowAspect;
	}

	public CharacteristicAspect GetCharacteristicAspect(CharacteristicDimension dimension) {
		return (template.characteristicBiases[dimension] == AgentTemplate.Biases.HIGH) ? dimension.highAspect : dimension.lowAspect;
	}

	/// <summary>
	/// Every ordered pair is visited, so for n agents SetRelationship runs n(n-1) times, e.g. 6
	/// times for 3 agents. Because each call is bidirectional by default, every pair is written
	/// twice with the same clamped score.
	/// </summary>
	public static void SetGroupRelationship(IEnumerable<DeadnautAgentGameModel> agents, int score) {
		var _agents = agents.ToList();
		foreach (var agent in _agents) {
			foreach (var agent2 in _agents) {
				if (agent != agent2) {
					agent.SetRelationship(agent2, score);
				}
			}
		}
	}

	/// <summary>
	/// Scores are clamped to 1..5, so 9 is stored as 5 and 0 as 1. The mirrored call gets the
	/// already clamped value and passes bidirectional false, which stops the recursion after one
	/// hop. A call with the agent itself does nothing.
	/// </summary>
	public void SetRelationship(AgentGameModel otherAgent, int score, bool bidirectional = true) {

		if (otherAgent == this) {
			return;
		}

		if (!_relationships.ContainsKey(otherAgent)) {
			_relationships.Add(otherAgent, 0);
		}

		_relationships[otherAgent] = Mathf.Clamp(score, 1, 5);

		if (bidirectional) {
			otherAgent.SetRelationship(this, _relationships[otherAgent], false);
		}
	}

	public void AdjustRelationship(AgentGameModel otherAgent, int adjustment, bool bidirectional = true) {
		int currentRelationship = 0;
		// A missing relationship counts as 0, so adjusting an unknown agent by 2 stores 2, and by
		// -3 stores 1 after clamping. The other agent receives this agent's new value, not its own
		// score plus the adjustment.
		_relationships.TryGetValue(otherAgent, out currentRelationship);
		SetRelationship(otherAgent, currentRelationship + adjustment, bidirectional);
	}

	/// <summary>
	/// Unlike SetRelationship, the bonus is added to any existing offset and is never clamped. The
	/// other agent receives the same bonus.
	/// </summary>
	public void AddRelationshipTempMod(AgentGameModel otherAgent, int bonus, bool bidirectional = true) {
		if (otherAgent == this) {
			return;
		}
		if (!RelationshipTempChange.ContainsKey(otherAgent)) {
			RelationshipTempChange.Add(otherAgent, 0);
		}
		RelationshipTempChange[otherAgent] += bonus;
		if (bidirectional) {
			otherAgent.AddRelationshipTempMod(this, bonus, false);
		}
	}


	/// <summary>
	/// Only age is reset; names, attributes, body parts and equipment are left as they are.
	/// </summary>
	public void GenerateBlankSlate() {
		age = 0;
	}

	#region procedural_speciation

	// Body Composition
	[FormerlySerializedAs("bodyCompositions")]
	public BodyComposition bodyComposition;
	// Body Motility
	[FormerlySerializedAs("bodyMotility")]
	public Motility motility;
	// Body Size
	[FormerlySerializedAs("bodySize")]
	public BodySize bodySize;

	#endregion

	// Menu Agents
	public void GenerateBodyParts() {

		// Picks composition, motility and size by weight, then builds parts for each body part
		// entry of the template. Candidates are templates matching both the composition and the
		// part label. New parts and augments are appended to bodyParts without clearing it first.
		// Last, weapon-like and skin parts get the template's component mods.
		ArtifactTemplateManager artTemplateManager = Singleton<RootTemplateManager>.Instance.artifacts;

		bodyComposition = NumericUtilities.RandomElementByWeight(template.bodyCompositionWeights, weight => weight.Value).Key;
		motility = NumericUtilities.RandomElementByWeight(template.motilityWeights, weight => weight.Value).Key;
		bodySize = NumericUtilities.RandomElementByWeight(template.bodySizeWeights, weight => weight.Value).Key;

		HashSet<ArtifactTemplate> validTemplates = artTemplateManager.templatesOfBodyComposition(bodyComposition.type);

		foreach (var partMinMax in template.bodyPartsMinMax) {
			BodyPart part = partMinMax.Key;
			// Unity's integer Random.Range excludes its maximum, hence the +1. Example: min 2 and
			// max 4 call Range(2, 5) and yield 2, 3 or 4 parts.
			int numberOfParts = UnityEngine.Random.Range(partMinMax.Value[0], partMinMax.Value[1] + 1);
			if (numberOfParts > 100) {
				throw new Exception("Too many parts needed, data error");
			}
			// The intersection is evaluated lazily, again on each Count and each pick.
			var presetsMatchingmethodAndComposition = validTemplates.Intersect(artTemplateManager.templatesOfBodyPart(part.label));
			if (presetsMatchingmethodAndComposition.Count() == 0) {
				throw new Exception("No templates found for " + template.name + " with " + bodyComposition.name + " and " + part.name);
			}
			Dictionary<ArtifactTemplate, int> preferenceWeights = new Dictionary<ArtifactTemplate, int>();
			// Only candidates that have a preference weight enter this table. If any do,
			// candidates without a weight are never chosen; if none do, all candidates are picked
			// from through NumericUtilities.Random.
			foreach (var preset in presetsMatchingmethodAndComposition.Where(t => template.bodyPartTemplatePreferences.Keys.Contains(t))) {
				preferenceWeights.Add(preset, template.bodyPartTemplatePreferences[preset]);
			}
			for (int i = 0; i < numberOfParts; i++) {
				ArtifactTemplate selectedTemplate;
				if (preferenceWeights.Count > 0) {
					selectedTemplate = NumericUtilities.RandomElementByWeight(preferenceWeights, templateWeight => templateWeight.Value).Key;
				} else {
					selectedTemplate = NumericUtilities.Random(presetsMatchingmethodAndComposition);
				}

				if (selectedTemplate != null) {
					ArtifactGameModel bodyPart = new ArtifactGameModel();
					bodyPart.FromTemplate(selectedTemplate);
					bodyParts.Add(bodyPart);
				}
			}
		}
		//BodyAugments
		foreach (var preset in template.bodyAugments) {
			for (int i = 0; i < preset.Value; i++) {
				ArtifactGameModel bodyAugment = new ArtifactGameModel();
				bodyAugment.FromTemplate(preset.Key);
				bodyParts.Add(bodyAugment);
			}
		}
		foreach (var part in bodyParts) {
			// A part counts as weapon-like when its offensive effect and method bonuses sum above
			// zero. Weapon components are then added only if the part can also be equipped as
			// PRIMARY. Skin handling runs only for parts that are not weapon-like.
			if (part.GetOffensiveDamageEffectBonuses().Values.Sum() + part.GetOffensiveDamageMethodBonuses().Values.Sum() > 0) {
				if (part.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)) {
					foreach (var componentTemplate in template.bodyPartWeaponComponentMods) {
						ComponentGameModel addedComponent = new ComponentGameModel();
						addedComponent.FromTemplate(componentTemplate);
						part.AddComponent(addedComponent, false);
					}
				}
			} else if (part.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN) {
				foreach (var componentTemplate in template.bodyPartSkinComponentMods) {
					ComponentGameModel addedComponent = new ComponentGameModel();
					addedComponent.FromTemplate(componentTemplate);
					part.AddComponent(addedComponent, false);
				}
				// The loop runs over a snapshot list, so RemoveComponent calls inside it change
				// the part without disturbing this enumeration.
				var defItems = part.ComponentsWithProperty[typeof(DefensiveProperty)].ToList();
				foreach (ComponentGameModel skinComponent in defItems) {
					// Each skin component gets two separate coin flips, one for effect
					// vulnerabilities and one for method vulnerabilities. Each flip passes about
					// half the time.
					if (UnityEngine.Random.Range(0f, 1f) > 0.5f) {
						foreach (ArtifactTemplateManager.DamageEffects effect in template.bodyPartSkinEffectVulnerabilities) {
							var damageEffects = skinComponent.GetDefensiveDamageEffectBonuses();
							// A component is removed only when its single defensive effect bonus
							// is the listed vulnerability and is positive. Components with several
							// bonuses always survive.
							if (damageEffects.Count == 1 && damageEffects.ContainsKey(effect)
								&& damageEffects[effect] > 0) {
								part.RemoveComponent(skinComponent, false);
							}
						}
					}
					if (UnityEngine.Random.Range(0f, 1f) > 0.5f) {
						foreach (ArtifactTemplateManager.DamageMethods method in template.bodyPartSkinMethodVulnerabilities) {
							var damageMethods = skinComponent.GetDefensiveDamageMethodBonuses();
							if (damageMethods.Count == 1 && damageMethods.ContainsKey(method)
								&& damageMethods[method] > 0) {
								part.RemoveComponent(skinComponent, false);
							}
						}
					}
				}
			}
		}
	}


	/// <summary>
	/// The gender is picked first because the first-name list depends on it. Names already used by
	/// othersCreated are avoided while unused ones remain; otherwise duplicates are allowed. An
	/// empty name list falls back to a generated word from the culture's word generator or from
	/// AlmostEnglish.
	/// </summary>
	public void GenerateNameAndGender(HashSet<AgentGameModel> othersCreated = null) {
		gender = NumericUtilities.RandomElementByWeight(template.genderWeights, kvp => kvp.Value).Key;
		HashSet<string> fNamesInUse = new HashSet<string>();
		HashSet<string> sNamesInUse = new HashSet<string>();
		if (othersCreated != null) {
			foreach (var agent in othersCreated) {
				// For a mononymous agent FirstName returns its SecondName, so that name also
				// enters the first-name exclusion set.
				fNamesInUse.Add(agent.FirstName);
				sNamesInUse.Add(agent.SecondName);
			}
		}
		// The filter is lazy: it is evaluated by Count and again by the weighted pick.
		var unusedNames = template.firstNamesByGender[gender].Where(nameWeight => !fNamesInUse.Contains(nameWeight.Key));
		if (template.firstNamesByGender[gender].Count == 0) {
			if (template.DefiningCultureAspectPrimary != null) {
				FirstName = template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10, true).StringToTitleCase();
			} else {
				FirstName = TextGenerator.AlmostEnglish.GenerateWord(2, 3).StringToTitleCase();
			}
		} else if (unusedNames.Count() > 0) {
			FirstName = NumericUtilities.RandomElementByWeight(unusedNames, kvp => kvp.Value).Key;
		} else {
			FirstName = NumericUtilities.RandomElementByWeight(template.firstNamesByGender[gender], kvp => kvp.Value).Key;
		}
		// Surnames follow the same three cases as first names, but the list does not depend on
		// gender.
		var unusedLastNames = template.secondNames.Where(nameWeight => !sNamesInUse.Contains(nameWeight.Key));
		if (template.secondNames.Count() == 0) {
			if (template.DefiningCultureAspectPrimary != null) {
				SecondName = template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10, true).StringToTitleCase();
			} else {
				SecondName = TextGenerator.AlmostEnglish.GenerateWord(3, 3).StringToTitleCase();
			}

		} else if (unusedLastNames.Count() > 0) {
			SecondName = NumericUtilities.RandomElementByWeight(unusedLastNames, kvp => kvp.Value).Key;
		} else {
			SecondName = NumericUtilities.RandomElementByWeight(template.secondNames, kvp => kvp.Value).Key;
		}
	}
	/// <summary>
	/// Every attribute starts at its template minimum. The remaining points up to maxVAWGAllocation
	/// are then handed out at random, with weights and amounts set by each attribute's bias.
	/// Attributes in VAWGBase that are not in MinMaxAttributes keep their earlier values, and those
	/// values count against the allocation.
	/// </summary>
	public void GenerateVAWG(AgentTemplate.Attributes? preference = null) {
		foreach (var kvp in template.MinMaxAttributes) {
			VAWGBase[kvp.Key] = kvp.Value[0];
		}

		// Only DeadnautAgentGameModel honours a preference. The bias is written into the shared
		// template, so later agents made from the same template also see HIGH for that attribute.
		if (this is DeadnautAgentGameModel && preference.HasValue) {
			template.AttributeBiases[(AgentTemplate.Attributes)preference] = AgentTemplate.Biases.HIGH;
			VAWGBase[(AgentTemplate.Attributes)preference] = 4;
		}
		// Example: with an allocation of 12 and four attributes at minimum 1, 12 - 4 = 8 points
		// remain to assign.
		int remainingPoints = (template.maxVAWGAllocation - VAWGBase.Values.Sum());
		HashSet<AgentTemplate.Attributes> possibleAttributes = template.MinMaxAttributes.Keys.Where((att) => VAWGBase[att] < template.MinMaxAttributes[att][1]).ToHashSet();
		int assignable = remainingPoints;
		int sanityCheck = 100;
		while (assignable > 0 && possibleAttributes.Count() > 0 && sanityCheck>0) {
			sanityCheck--;
			// The bias enum is cast to double, so its underlying number serves as the selection
			// weight.
			AgentTemplate.Attributes toAssign = NumericUtilities.RandomElementByWeight<AgentTemplate.Attributes>(possibleAttributes, vawg => (double)template.AttributeBiases[vawg]);
			int assignVal = 0;
				int maxAdditional = (template.MinMaxAttributes[toAssign][1] - VAWGBase[toAssign]);
				switch (template.AttributeBiases[toAssign]) {
					case AgentTemplate.Biases.ANY: {
							assignVal++;
							break;
						}
					case AgentTemplate.Biases.HIGH: {
						// HIGH assigns at least half of the room left. Example: with maxAdditional
						// 5 this calls Range(3, 6) and adds 3 to 5.
						assignVal += UnityEngine.Random.Range(Mathf.CeilToInt((float)(float)maxAdditional / 2f), maxAdditional + 1);
						break;
					}
					case AgentTemplate.Biases.LOW: {
						// LOW may add 0, which uses up an iteration without progress, so
						// sanityCheck bounds the loop at 100 iterations.
						assignVal += UnityEngine.Random.Range(0, 2);
						break;
					}
				}
			
			// The amount is capped by both the unassigned points and the attribute's room to its
			// maximum. Example: HIGH draws 5, but only 2 points remain, so 2 are added.
			assignVal = Mathf.Min(assignable, assignVal, maxAdditional);
			VAWGBase[toAssign] += assignVal;
			assignable -= assignVal;
			// An attribute at its maximum is no longer picked, so the loop also ends once every
			// attribute is full.
			if (VAWGBase[toAssign] >= template.MinMaxAttributes[toAssign][1]) {
				possibleAttributes.Remove(toAssign);
			}
		}
		// Reaching the iteration limit logs the partial values and throws instead of returning
		// half-built stats.
		if (sanityCheck < 1) {
			UnityEngine.Debug.Log("Failed to create: " + StringUtilities.JoinAsString(VAWGBase.Select(kvp => kvp.Key + ": " + kvp.Value), ","));
			throw new Exception("Sanity check went mad while generating VAWG stats for " + template.name + ": " + StringUtilities.JoinAsString(template.AttributeBiases.Select(s => s.Key + ": " + s.Value.ToString()), ","));
		}
	}
	/// <summary>
	/// Unset entries get 0 or 1, since the integer Range excludes 2. An enum value missing from the
	/// dictionary throws.
	/// </summary>
	public void GenerateSituationalPreferences() {
		foreach (AgentManager.SituationFactors situation in Enum.GetValues(typeof(AgentManager.SituationFactors))) {
			if (SituationPreference[situation] == -1) {
				SituationPreference[situation] = UnityEngine.Random.Range(0, 2);
			}
		}
	}
	/// <summary>
	/// The template is set first because every Generate step reads it. GenerateVAWG runs with no
	/// preference here. Only an exact EnemyAgentGameModel auto-equips, not a subclass. ResetAgent
	/// runs last, ending buffs, clearing bonus offsets and marking the skill cache stale.
	/// </summary>
	public void FromTemplate(AgentTemplate template, HashSet<AgentGameModel> othersCreated = null) {
		this.template = template;
		GenerateBlankSlate();
		GenerateBodyParts();
		GenerateNameAndGender(othersCreated);
		GenerateVAWG();
		GenerateSituationalPreferences();
		if (GetType() == typeof(EnemyAgentGameModel)) {
			((EnemyAgentGameModel)this).AutoEquip();
		}
		ResetAgent();
	}
	// -----


	// Inventory: Items carried by the agent regardless of being equipped
	public HashSet<ArtifactGameModel> inventory = new HashSet<ArtifactGameModel>();
	// Equipment
	public Dictionary<ArtifactTemplateManager.EquipTypes, ArtifactGameModel> EquippedItems = new Dictionary<ArtifactTemplateManager.EquipTypes, ArtifactGameModel>(EnumComparer<ArtifactTemplateManager.EquipTypes>.Comparer) {
		{ ArtifactTemplateManager.EquipTypes.PRIMARY, null },
		{ ArtifactTemplateManager.EquipTypes.SIDE_ARM, null },
		{ ArtifactTemplateManager.EquipTypes.PASSIVE, null },
		{ ArtifactTemplateManager.EquipTypes.SUIT, null },
	};
	// belt slots for stims
	public ArtifactGameModel[] EquippedStimItems = new ArtifactGameModel[2];
	/// <summary>
	/// GenerateBodyParts fills this list with both generated parts and augments.
	/// </summary>
	public List<ArtifactGameModel> bodyParts = new List<ArtifactGameModel>();

	#region Equippables
	/// <summary>
	/// This overload equips only STIM items; any other type returns false. It does not check
	/// EquippableTypes. Any previous stim in the slot is cleared before the clone is stored, and a
	/// position outside the two belt slots throws IndexOutOfRangeException.
	/// </summary>
	public bool EquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item, int position, bool checkFreeSlot = true) {

		if (equipType != ArtifactTemplateManager.EquipTypes.STIM) {
			return false;
		}

		if (checkFreeSlot) {
			if (!IsSlotFree(equipType, position)) {
				return false;
			}
		}

		UnEquipItem(ArtifactTemplateManager.EquipTypes.STIM, position);
		
		var currentItem = item.Clone(false);
		EquippedStimItems[position] = currentItem;

		return true;
	}


	/// <summary>
	/// The checks run in this order: equippable type, attach points, STIM rejection, then free
	/// slot. Because IsSlotFree reports SUIT as always free, a new suit replaces the current one.
	/// </summary>
	public bool EquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item, bool checkFreeSlot = true) {
		if (!item.EquippableTypes.Contains(equipType)) {
			return false;
		}

		if (!AttachPointsAvailableForItem(item)) {
			return false;
		}

		if (equipType == ArtifactTemplateManager.EquipTypes.STIM) {
			throw new Exception("Must supply belt slot position to equip stim item. ");
		}

		if (checkFreeSlot) {
			if (!IsSlotFree(equipType)) {
				return false;
			}
		}

		// This clears the slot only if it already holds an item with the same name.
		UnEquipItem(equipType, item);

		// Equipping a suit clears every non-stim slot, since those items used the old suit's
		// attach points.
		if (equipType == ArtifactTemplateManager.EquipTypes.SUIT) {
			UnEquipAllItems(true);
		}

		var currentItem = item.Clone(false);

		EquippedItems[equipType] = currentItem;

		return true;
	}

	/// <summary>
	/// Tries each equip type in enum order and stops at the first one that succeeds.
	/// </summary>
	public bool UnEquipItem(ArtifactGameModel item) {
		foreach (ArtifactTemplateManager.EquipTypes equipType in Enum.GetValues(typeof(ArtifactTemplateManager.EquipTypes))) {
			if (UnEquipItem(equipType, item)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Always returns true for STIM, whether or not the slot held anything.
	/// </summary>
	public bool UnEquipItem(ArtifactTemplateManager.EquipTypes equipType, int position) {
		if (equipType != ArtifactTemplateManager.EquipTypes.STIM) {
			return false;
		}

		EquippedStimItems[position] = null;
		return true;
	}

	/// <summary>
	/// Stims are matched with ==, other slots by name. A clone stored by EquipItem therefore
	/// matches its original in ordinary slots.
	/// </summary>
	public bool UnEquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item) {
		if (item == null || !item.EquippableTypes.Contains(equipType)) {
			return false;
		}

		if (equipType == ArtifactTemplateManager.EquipTypes.STIM) {
			for (int i = 0; i < EquippedStimItems.Length; i++) {
				if (EquippedStimItems[i] == item) {
					EquippedStimItems[i] = null;
					return true;
				}
			}
			return false;
		} else {
			if (EquippedItems[equipType] != null && EquippedItems[equipType].name == item.name) {
				// The suit slot is nulled before the cascade, so the nested UnEquipItem for SUIT
				// finds it empty and the recursion stops.
				EquippedItems[equipType] = null;
				if (equipType == ArtifactTemplateManager.EquipTypes.SUIT) {
					UnEquipAllItems(true);
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// For STIM, success reflects only the last slot, which is always true. For other types, the
	/// current item is passed to UnEquipItem(item), which searches every type by name.
	/// </summary>
	public bool UnEquipItem(ArtifactTemplateManager.EquipTypes equipType) {
		if (equipType == ArtifactTemplateManager.EquipTypes.STIM) {
			// in this case all stim slots are emptied
			bool success = true;
			for (int i = 0; i < EquippedStimItems.Length; i++) {
				success = UnEquipItem(ArtifactTemplateManager.EquipTypes.STIM, i);
			}
			return success;
		} else {
			ArtifactGameModel currentItem = EquippedItems[equipType];
			if (currentItem == null) {
				return false;
			}
			return UnEquipItem(currentItem);
		}
	}

	/// <summary>
	/// Stims are skipped by default, so belt slots survive suit changes.
	/// </summary>
	public void UnEquipAllItems(bool skipStims = true) {
		foreach (ArtifactTemplateManager.EquipTypes equipType in Enum.GetValues(typeof(ArtifactTemplateManager.EquipTypes))) {
			if (skipStims && equipType == ArtifactTemplateManager.EquipTypes.STIM) {
				continue;
			}
			UnEquipItem(equipType);
		}
	}

	/// <summary>
	/// Returns null when no suit is worn. Otherwise each non-suit item's requirements are
	/// subtracted from what the suit provides. Example: a suit providing 3 points of one type, with
	/// two items needing 1 each, leaves 1.
	/// </summary>
	public Dictionary<ArtifactTemplateManager.AttachmentTypes, int> AttachmentPointsRemaining() {
		if (EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null) {
			return null;
		}
		var attachPointsAvailable = EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided();
		foreach (ArtifactGameModel item in EquippedItems.Where(kvp => (kvp.Key != ArtifactTemplateManager.EquipTypes.SUIT && kvp.Key != ArtifactTemplateManager.EquipTypes.STIM)).Select(kvp => kvp.Value)) {
			if (item != null) {
				foreach (var request in item.GetAttachPointsRequired()) {
					attachPointsAvailable[request.Key] -= request.Value;
				}
			}
		}
		return attachPointsAvailable;
	}

	#endregion Equippables

	#region EquippablesCheck

	/// <summary>
	/// A stim needs at least one empty belt slot; any other type only needs to be listed in the
	/// item's EquippableTypes.
	/// </summary>
	public bool CanEquipItemInEquipSlot(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item) {
		if (equipType == ArtifactTemplateManager.EquipTypes.STIM && item.EquippableTypes.Contains(equipType)) {
			if (EquippedStimItems.Count(el => el != null) == EquippedStimItems.Length) {
				return false;
			}
			return true;
		} else if (item.EquippableTypes.Contains(equipType)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// SUIT always counts as free because EquipItem replaces the current suit. STIM has no single
	/// slot, so callers must use the positional overload.
	/// </summary>
	public bool IsSlotFree(ArtifactTemplateManager.EquipTypes equipType) {
		if (equipType == ArtifactTemplateManager.EquipTypes.STIM) {
			throw new Exception("Specify position to check belt slot.");
		} else if (equipType == ArtifactTemplateManager.EquipTypes.SUIT) {
			return true;
		} else {
			return EquippedItems[equipType] == null;
		}
	}

	public bool IsSlotFree(ArtifactTemplateManager.EquipTypes equipType, int position) {
		if (equipType != ArtifactTemplateManager.EquipTypes.STIM) {
			return IsSlotFree(equipType);
		} else {
			return EquippedStimItems[position] == null;
		}
	}

	/// <summary>
	/// Suits and stims skip the attach-point check. Any other item needs a worn suit with enough
	/// remaining points of each required type. An item with no requirements passes even without a
	/// suit, since the loop never runs.
	/// </summary>
	public bool AttachPointsAvailableForItem(ArtifactGameModel item) {
		if (item.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT)) {
			return CanEquipItemInEquipSlot(ArtifactTemplateManager.EquipTypes.SUIT, item);
		} else if (item.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.STIM)) {
			return CanEquipItemInEquipSlot(ArtifactTemplateManager.EquipTypes.STIM, item);
		} else {
			var required = item.GetAttachPointsRequired();
			var provided = AttachmentPointsRemaining();
			foreach (var kvp in required) {
				if (provided == null || !provided.ContainsKey(kvp.Key)) {
					return false;
				}
				if (provided[kvp.Key] < kvp.Value) {
					return false;
				}
			}
		}
		return true;
	}
	#endregion EquippablesCheck

	#region GAMEPLAY EFFECTS

	/// <summary>
	/// Only one StimBuff may be active at a time. Each activation uses the current limits and then
	/// sets up the next one: stim time drops by 60000 ms to a floor of 60000, and withdrawal time
	/// grows by 60000 ms.
	/// </summary>
	public bool ActivateStim(ArtifactGameModel stim) {

		// This should be confirmation handled before hand, but is here for fail safe
		// for instance if a boss key appears while the window is open allow it to happen,
		// but prevent a due from exiting and entering again before the timer expires.
		if (Buffs.Any((b) => b is StimBuff)) {
			return false;
		}

		stimPhase++;
		Dictionary<AgentTemplate.Attributes, int> currentStimBonuses = new Dictionary<AgentTemplate.Attributes, int>();
		var stimulantBonus = stim.GetStimulantBonuses();
		foreach (KeyValuePair<AgentTemplate.Attributes, int> kvp in stimulantBonus) {
			currentStimBonuses.Add(kvp.Key, kvp.Value);
		}
		// Start the timer running from now
		// Create stim buff
		string label = "Stimulated: " + StringUtilities.JoinAsString(currentStimBonuses.Keys.Select(k => k.ToString().ToLower()), ",");
		StimBuff currentStim = new StimBuff(
			this,
			label,
			1,
			currentStimTimeLimitMilliseconds,
			true, currentStimBonuses,
			stimPhase,
			currentWithdrawalLimitMilliseconds);
		// The result of TryApplyBuff is not checked. Once past the guard, the phase, timer and
		// limits advance and the method returns true.
		TryApplyBuff(currentStim);
		stimTimerInMilliseconds = TimeManager.TimeInMilliseconds;
		// Example: 300000 becomes 240000, 180000, 120000 and then 60000. From the fifth activation
		// on, the stim time stays at 60000 while withdrawal reaches 300000.
		currentStimTimeLimitMilliseconds = Mathf.Max(60000,currentStimTimeLimitMilliseconds-60000);
		currentWithdrawalLimitMilliseconds += 60000;
		// Units in milliseconds

		return true;
	}

	// more common interface is to pass the slot
	public bool ActivateStim(int stimSlot) {
		// An empty slot throws, and a slot index other than 0 or 1 throws
		// IndexOutOfRangeException.
		ArtifactGameModel stim = EquippedStimItems[stimSlot];
		if (stim == null) {
			throw new Exception("Cannot find stim in slot");
		}
		return ActivateStim(stim);
	}

	// Flaw Methods

	private Dictionary<BackstorySkill, int> _skillFlawMods = new Dictionary<BackstorySkill, int>();

	// Multipliers should be float
	public BackstorySkill ApplyFlawSkillBonusOrCurse(float multiplier, bool oneActiveCurseOnly = true) {

		// Sanity check in case of old saved variables being loaded
		if (oneActiveCurseOnly && _skillFlawMods.Values.Sum() > 0) {
			return null;
		}

		// A skill is picked with its current bonus as the weight, so higher skills are picked more
		// often. The offset is ceil(m*v - v): v 20 with m 1.25 gives 5, v 20 with m 0.5 gives -10,
		// and v 7 with m 0.5 gives -3. The guard blocks only when the stored offsets sum above
		// zero, so negative offsets alone never block. The skill cache is not invalidated here.
		KeyValuePair<BackstorySkill, int> selectedSkill = NumericUtilities.RandomElementByWeight(SkillBonuses, kvp => kvp.Value);
		int actualMod = Mathf.CeilToInt((multiplier * selectedSkill.Value) - (selectedSkill.Value));
		if (!_skillFlawMods.ContainsKey(selectedSkill.Key)) {
			_skillFlawMods.Add(selectedSkill.Key, 0);
		}
		_skillFlawMods[selectedSkill.Key] += actualMod;
		return selectedSkill.Key;

	}

	/// <summary>
	/// The skill is picked with its current bonus as the weight, the same way as in
	/// ApplyFlawSkillBonusOrCurse.
	/// </summary>
	public BackstorySkill GetSkillToReduce() {
		return NumericUtilities.RandomElementByWeight(SkillBonuses, kvp => kvp.Value).Key;
	}

	// Always applies a buff now
	public bool ApplyRelationshipSkillBonusOrCurse(BackstorySkill skill, float multiplier) {
		// Uses the same ceil(m*v - v) formula as flaws, with no limit on how many may stack. A
		// skill missing from SkillBonuses throws, and the cache is not invalidated here.
		int actualMod = Mathf.CeilToInt((multiplier * SkillBonuses[skill]) - (SkillBonuses[skill]));
		if (!_skillRelEventMods.ContainsKey(skill)) {
			_skillRelEventMods.Add(skill, 0);
		}
		_skillRelEventMods[skill] += actualMod;
		return true;
	}
	
	/// <summary>
	/// ResetRelEventMods and RemoveAllBonuses clear these offsets.
	/// </summary>
	private Dictionary<BackstorySkill, int> _skillRelEventMods = new Dictionary<BackstorySkill, int>();
	
	/// <summary>
	/// No method in this class clears mutations, so they survive ResetAgent.
	/// </summary>
	private Dictionary<BackstorySkill, int> _skillMutations = new Dictionary<BackstorySkill, int>();

	/// <summary>
	/// Besides the skill offsets, RemoveAllBonuses also clears RelationshipTempChange and resets
	/// SituationModifier. The offset added at the end is not in the cache rebuilt by the read
	/// below, so it takes effect only after the next InvalidateSkillBonusCache.
	/// </summary>
	public void ApplySkillMutation(BackstorySkill skill, float multiplier) {
		RemoveAllBonuses();
		InvalidateSkillBonusCache();

		// The cache is rebuilt here, so this reads the bonus without the offsets just cleared.
		int actualMod = Mathf.CeilToInt((multiplier * SkillBonuses[skill]) - (SkillBonuses[skill]));

		if (!_skillMutations.ContainsKey(skill)) {
			_skillMutations.Add(skill, 0);
		}
		_skillMutations[skill] += actualMod;
	}

	/// <summary>
	/// Returns true if at least one of the three resets changed something. The skill cache is not
	/// invalidated here.
	/// </summary>
	public bool ResetFlawMods() {

		bool flushing = false;
		if (RelationshipTempChange.Count > 0) {
			RelationshipTempChange.Clear();
			flushing = true;
		}
		if (SituationModifier != 1f) {
			SituationModifier = 1f;
			flushing = true;
		}
		if (_skillFlawMods.Count > 0) {
			_skillFlawMods.Clear();
			flushing = true;
		}
		return flushing;
	}

	public bool ResetRelEventMods() {

		bool flushing = false;
		if (_skillRelEventMods.Count > 0) {
			_skillRelEventMods.Clear();
			flushing = true;
		}

		return flushing;
	}

	/// <summary>
	/// All offsets whose skill has this label are removed. Iterating a copy of the keys avoids the
	/// InvalidOperationException that removing during dictionary enumeration would raise.
	/// </summary>
	public void RemoveSkillBuffFromRelEvent(Skills skill) {
		foreach (BackstorySkill skillModel in _skillRelEventMods.Keys.ToList()) {
			if (skillModel.label == skill) {
				_skillRelEventMods.Remove(skillModel);
			}
		}
	}
	public void RemoveSkillBuffFromFlawEvent(Skills skill) {
		foreach (BackstorySkill skillModel in _skillFlawMods.Keys.ToList()) {
			if (skillModel.label == skill) {
				_skillFlawMods.Remove(skillModel);
			}
		}
	}
	#endregion
	/// <summary>
	/// Mutation offsets are kept.
	/// </summary>
	public void RemoveAllBonuses() {
		ResetFlawMods();
		ResetRelEventMods();
	}

	public void FlushEntityCache() {
		// The entity can be null when no entity exists for this model, in which case nothing is
		// flushed.
		AgentGameEntity entity = EntityManager.ModelToEntity<AgentGameEntity>(this);
		if (entity != null) {
			entity.FlushBonusCache();
		}
	}

	/// <summary>
	/// Sets one 0/1 flag per situation factor from the agent's current location. Early exits leave
	/// flags at their previous values. A missing partition returns after ISOLATION, CONFINEMENT and
	/// COMBAT are updated, so DEATH and COLLAPSE stay stale.
	/// </summary>
	public void UpdateSituationalFactors() {

		LocationGameModel locModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
		if (!locModel.Agents.ContainsKey(this)) {
			Debug.LogWarning("Can't update situational factors, agent not found in location model.");
			return;
		}

		DeadnautAgentGameEntity entity = EntityManager.ModelToEntity<DeadnautAgentGameEntity>(this);
		if (entity.IsNullOrDestroyed() || entity.IsDead) {
			Debug.LogWarning("Can't update situational factors, entity is destroyed or dead.");
			return;
		}

		// Refills the static sharedVisDict, a single buffer used by every agent's call.
		LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict, false);

		// ISOLATION is 1 when no other agent is visible and 0 when at least one is.
		bool lonely = !sharedVisDict[entity].Any();
		SituationEnvironment[AgentManager.SituationFactors.ISOLATION] = lonely ? 1 : 0;

		int freeNeighbours = 0;
		// The using block disposes the pooled list as soon as its count is read.
		using (PooledList<Point> neighbours = locModel.GetFreeNeighboursAroundPoint(locModel.Agents[this]))
			freeNeighbours = neighbours.Count;

		// Four or fewer free neighbouring points count as confined. Example: 5 free gives 0, 4
		// free gives 1.
		SituationEnvironment[AgentManager.SituationFactors.CONFINEMENT] = freeNeighbours > 4 ? 0 : 1;

		// Any combat record with this entity as attacker or target within the last 30 seconds sets
		// COMBAT.
		int numberOfRecentCombatEvents = Combat.Encounter.Log.Records.Where(r => (r.TargetAsAgent == entity ||
			r.AttackerAsAgent == entity) && r.GetTimeSpanSinceStart().TotalSeconds < 30).Count();
		SituationEnvironment[AgentManager.SituationFactors.COMBAT] = numberOfRecentCombatEvents == 0 ? 0 : 1;

		PartitionGameModel model = null;
		if (!locModel.PointsToPartitions.TryGetValue(locModel.Agents[this], out model)) {
			Debug.LogWarning("Can't find partition that " + FullName + " is in");
			return;
		}

		// DEATH is set when any point in the agent's partition holds an artifact that has a
		// CorpseProperty component.
		int numberOfCorpsesInPartition = locModel.PartitionPoints[model].Where((p) =>
		locModel.ArtifactPositions.ContainsKey(p) && locModel.ArtifactPositions[p].HasComponentProperty(typeof(CorpseProperty))).Count();
		SituationEnvironment[AgentManager.SituationFactors.DEATH] = numberOfCorpsesInPartition == 0 ? 0 : 1;


		// A structural integrity of 20 or less counts as collapse.
		SituationEnvironment[AgentManager.SituationFactors.COLLAPSE] = model.StructuralIntegrity > 20 ? 0 : 1;
	}

	public override string ToString() {
		return FullName;
	}

	/// <summary>
	/// A buff whose Apply fails is still passed to EndBuff so its Remove runs. It was never added
	/// to Buffs, so List.Remove just returns false.
	/// </summary>
	public bool TryApplyBuff(BuffData buff) {
		bool success = false;
		if (buff.Apply()) {
			success = true;
			Buffs.Add(buff);
		} else {
			EndBuff(buff);
		}
		return success;
	}

	/// <summary>
	/// Ended buffs are gathered while looping over a copy and removed afterwards. With force set,
	/// every buff ends regardless of its duration, and the flag is passed on to Remove.
	/// </summary>
	public void TryEndBuffs(bool force = false) {
		List<BuffData> ended = new List<BuffData>();
		foreach (BuffData buff in Buffs.ToList()) {
			if (force || buff.DurationPassed()) {
				ended.Add(buff);
				buff.Remove(force);
			}
		}
		foreach (BuffData buff in ended) {
			Buffs.Remove(buff);
		}
	}

	public void EndBuff(BuffData b) {
		b.Remove(false);
		Buffs.Remove(b);
	}

	/// <summary>
	/// Ends all buffs first, then clears flaw and relationship-event offsets, flushes the entity's
	/// bonus cache, marks the skill cache stale and restores the stim limits. Mutation offsets are
	/// kept.
	/// </summary>
	public void ResetAgent() {
		TryEndBuffs(true);
		RemoveAllBonuses();
		FlushEntityCache();
		InvalidateSkillBonusCache();
		ResetStimVariables();
	}

	/// <summary>
	/// Builds a multi-line text dump of the stim state; apart from this method,
	/// stimTimerInMilliseconds is only written.
	/// </summary>
	public string GetStimStats() {
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.AppendLine("Stim variables: " + FullName);
		sb.AppendLine("Timer: " + stimTimerInMilliseconds);
		sb.AppendLine("Base start: " + startStimTimeLimitMilliseconds);
		sb.AppendLine("Base w/d: " + startWithdrawalLimitMilliseconds);
		sb.AppendLine("Current start: " + currentStimTimeLimitMilliseconds);
		sb.AppendLine("Current w/d: " + currentWithdrawalLimitMilliseconds);
		sb.AppendLine("Stim phase: " + stimPhase);
		return sb.ToString();
	}

	/// <summary>
	/// One static dictionary is shared by all agents and refilled on each UpdateSituationalFactors
	/// call, so its contents reflect only the most recent call.
	/// </summary>
	private static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();
}
