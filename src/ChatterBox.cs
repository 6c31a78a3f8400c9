using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;

/// <summary>
/// The crew's words: chat templates by type and tone, the pronoun table and the description tables,
/// all filled from the core database by RootTemplateManager.InitialiseChatter, plus the combat
/// and species texts that have no table of their own.
/// </summary>
public class ChatterBox
{
	public enum PronounTypes
	{
		SUBJECT,
		OBJECT,
		POSSESSIVE,
		POSSESSIVE_ADJECTIVE,
		REFLEXIVE
	}

	public enum PronounPerspectives
	{
		THIRD_PERSON
	}

	public enum PronounGroups
	{
		SINGULAR,
		PLURAL
	}

	/// <summary>
	/// Species forms as the crew name them, e.g. "the Type Bs".
	/// </summary>
	public static Dictionary<AgentTemplate.Morphologies, string> MorphologyToName = new Dictionary<AgentTemplate.Morphologies, string>()
	{
		{ AgentTemplate.Morphologies.TYPE_A, "Type A" },
		{ AgentTemplate.Morphologies.TYPE_B, "Type B" },
		{ AgentTemplate.Morphologies.TYPE_C, "Type C" },
		{ AgentTemplate.Morphologies.TYPE_D, "Type D" },
	};

	public Dictionary<int, ChatTemplate> ChatTemplateIDLookup = new Dictionary<int, ChatTemplate>();

	/// <summary>
	/// The placeholder each variable is written as in template text, e.g. "%NAME%".
	/// </summary>
	private Dictionary<ChatVariables, string> chatVariableSymbols = new Dictionary<ChatVariables, string>();
	private Dictionary<ChatType, Dictionary<ChatTones, HashSet<ChatTemplate>>> chatTemplatesByTypeAndTone = new Dictionary<ChatType, Dictionary<ChatTones, HashSet<ChatTemplate>>>();

	// The tables take their rows as plain ints and text, in the column order declared here.
	public DataTable PronounTable = NewTable("gender", "pronoun_type", "perspective", "grouping");
	public DataTable AttributeDescriptions = NewTable("format", "level", "attribute");
	public DataTable CharacteristicDescriptions = NewTable("format", "level", "dimension");
	public DataTable CompositionDescriptions = NewTable("format", "composition");
	public DataTable CultureDescriptions = NewTable("format", "level", "dimension");
	public DataTable SituationFactorDescriptions = NewTable("format", "level", "factor");

	static DataTable NewTable(params string[] keyColumns)
	{
		DataTable table = new DataTable();
		foreach (string column in keyColumns)
		{
			table.Columns.Add(column, typeof(int));
		}
		// The text is always the last column.
		table.Columns.Add("text", typeof(string));
		return table;
	}

	#region Chat templates
	public void RegisterChatVariable(ChatVariables variable, string symbol)
	{
		chatVariableSymbols[variable] = symbol;
	}

	/// <summary>
	/// Files the template under every pairing of its types and tones. It may be handed in again as
	/// more pairings are read; a template already filed under a pairing is not added twice.
	/// </summary>
	public void LoadChatTemplate(ChatTemplate template)
	{
		foreach (ChatType chatType in template.ChatTypes)
		{
			Dictionary<ChatTones, HashSet<ChatTemplate>> byTone;
			if (!chatTemplatesByTypeAndTone.TryGetValue(chatType, out byTone))
			{
				byTone = new Dictionary<ChatTones, HashSet<ChatTemplate>>();
				chatTemplatesByTypeAndTone.Add(chatType, byTone);
			}

			foreach (ChatTones chatTone in template.ChatTones)
			{
				HashSet<ChatTemplate> templates;
				if (!byTone.TryGetValue(chatTone, out templates))
				{
					templates = new HashSet<ChatTemplate>();
					byTone.Add(chatTone, templates);
				}
				templates.Add(template);
			}
		}
	}

	/// <summary>
	/// Writes the entry's chatter from a random template of its type and tone whose variables the
	/// entry can fill; if the tone has none, any tone of the type will do. With no template at all
	/// the chatter is left empty.
	/// </summary>
	public void SetChatText(ChatEntry chatEntry)
	{
		Dictionary<ChatTones, HashSet<ChatTemplate>> byTone;
		if (!chatTemplatesByTypeAndTone.TryGetValue(chatEntry.ChatType, out byTone))
		{
			Debug.LogWarning("No chat templates for " + chatEntry.ChatType);
			chatEntry.Chatter = string.Empty;
			return;
		}

		HashSet<ChatTemplate> sameTone;
		ChatTemplate template = null;
		if (byTone.TryGetValue(chatEntry.ChatTone, out sameTone))
		{
			template = sameTone.Where(t => CanFill(t, chatEntry)).Random();
		}
		if (template == null)
		{
			template = byTone.Values.SelectMany(t => t).Distinct().Where(t => CanFill(t, chatEntry)).Random();
		}
		if (template == null)
		{
			Debug.LogWarning("No chat template for " + chatEntry.ChatType + " can be filled from this entry");
			chatEntry.Chatter = string.Empty;
			return;
		}

		string text = template.TemplateString;
		foreach (KeyValuePair<ChatVariables, string> symbol in chatVariableSymbols)
		{
			if (text.Contains(symbol.Value))
			{
				text = text.Replace(symbol.Value, GetChatVariableText(symbol.Key, chatEntry));
			}
		}
		chatEntry.Chatter = text;
	}

	/// <summary>
	/// A template fits when the entry holds something for each of its variables: exactly one for a
	/// SINGLE variable, more than one for a MULTIPLE, at least one for items and partitions.
	/// </summary>
	static bool CanFill(ChatTemplate template, ChatEntry chatEntry)
	{
		foreach (ChatVariables variable in template.ChatVariables)
		{
			bool filled;
			switch (variable)
			{
				case ChatVariables.NAME:
					filled = chatEntry.Speaker != null;
					break;
				case ChatVariables.OTHER_PRIMARY_SINGLE:
					filled = chatEntry.OthersPrimary.Count == 1;
					break;
				case ChatVariables.OTHER_SECONDARY_SINGLE:
					filled = chatEntry.OthersSecondary.Count == 1;
					break;
				case ChatVariables.OTHER_PRIMARY_MULTIPLE:
					filled = chatEntry.OthersPrimary.Count > 1;
					break;
				case ChatVariables.OTHER_SECONDARY_MULTIPLE:
					filled = chatEntry.OthersSecondary.Count > 1;
					break;
				case ChatVariables.OTHER_PRIMARY_ALIEN_SINGLE:
					filled = chatEntry.OthersPrimaryAliens.Count == 1;
					break;
				case ChatVariables.ITEMS_PRIMARY:
					filled = chatEntry.ItemsPrimary.Count > 0;
					break;
				case ChatVariables.ITEMS_SECONDARY:
					filled = chatEntry.ItemsSecondary.Count > 0;
					break;
				case ChatVariables.PARTITIONS_PRIMARY:
					filled = chatEntry.PartitionsPrimary.Count > 0;
					break;
				case ChatVariables.PARTITIONS_SECONDARY:
					filled = chatEntry.PartitionsSecondary.Count > 0;
					break;
				default:
					filled = false;
					break;
			}
			if (!filled)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Crew go by their second name, threats by their species form, host crew by their full name.
	/// </summary>
	static string GetChatVariableText(ChatVariables variable, ChatEntry chatEntry)
	{
		switch (variable)
		{
			case ChatVariables.NAME:
				return chatEntry.Speaker == null ? string.Empty : chatEntry.Speaker.SecondName;
			case ChatVariables.OTHER_PRIMARY_SINGLE:
			case ChatVariables.OTHER_PRIMARY_MULTIPLE:
				return ListNames(chatEntry.OthersPrimary.Select(a => NameInChat(a)));
			case ChatVariables.OTHER_SECONDARY_SINGLE:
			case ChatVariables.OTHER_SECONDARY_MULTIPLE:
				return ListNames(chatEntry.OthersSecondary.Select(a => NameInChat(a)));
			case ChatVariables.OTHER_PRIMARY_ALIEN_SINGLE:
				return ListNames(chatEntry.OthersPrimaryAliens.Select(a => a.FullName));
			case ChatVariables.ITEMS_PRIMARY:
				return ListNames(chatEntry.ItemsPrimary.Select(i => i.name));
			case ChatVariables.ITEMS_SECONDARY:
				return ListNames(chatEntry.ItemsSecondary.Select(i => i.name));
			case ChatVariables.PARTITIONS_PRIMARY:
				return ListNames(chatEntry.PartitionsPrimary.Select(p => p.FullName));
			case ChatVariables.PARTITIONS_SECONDARY:
				return ListNames(chatEntry.PartitionsSecondary.Select(p => p.FullName));
			default:
				return string.Empty;
		}
	}

	static string NameInChat(AgentGameModel agent)
	{
		if (agent is EnemyAgentGameModel)
		{
			return MorphologyToName[agent.template.Morphology];
		}
		return agent.SecondName;
	}

	static string ListNames(IEnumerable<string> names)
	{
		// "a", "a and b", "a, b, and c"; nothing gives an empty string.
		return names.JoinAsString(",", "and") ?? string.Empty;
	}

	/// <summary>
	/// The antagonism types double as stability lines: they say what the agent would rather have,
	/// so a situation that is present gives the DISLIKE type and one that is missing the LIKE type.
	/// About another member, who is then the entry's primary other, the ANTAG types serve; about
	/// the speaker itself, the SELF types of the same factor, which name no other. Factors without
	/// chat types give null.
	/// </summary>
	public static ChatType? MatchSituationToChatType(AgentManager.SituationFactors factor, bool situationPresent, bool aboutSelf)
	{
		switch (factor)
		{
			case AgentManager.SituationFactors.ISOLATION:
				if (aboutSelf)
				{
					return situationPresent ? ChatType.SELF_ENVIRO_ISOLATED_DISLIKE : ChatType.SELF_ENVIRO_ISOLATED_LIKE;
				}
				return situationPresent ? ChatType.ANTAG_ENVIRO_ISOLATED_DISLIKE : ChatType.ANTAG_ENVIRO_ISOLATED_LIKE;
			case AgentManager.SituationFactors.COLLAPSE:
				if (aboutSelf)
				{
					return situationPresent ? ChatType.SELF_ENVIRO_DESTRUCTION_DISLIKE : ChatType.SELF_ENVIRO_DESTRUCTION_LIKE;
				}
				return situationPresent ? ChatType.ANTAG_ENVIRO_DESTRUCTION_DISLIKE : ChatType.ANTAG_ENVIRO_DESTRUCTION_LIKE;
			case AgentManager.SituationFactors.COMBAT:
				if (aboutSelf)
				{
					return situationPresent ? ChatType.SELF_ENVIRO_COMBAT_DISLIKE : ChatType.SELF_ENVIRO_COMBAT_LIKE;
				}
				return situationPresent ? ChatType.ANTAG_ENVIRO_COMBAT_DISLIKE : ChatType.ANTAG_ENVIRO_COMBAT_LIKE;
			case AgentManager.SituationFactors.DEATH:
				if (aboutSelf)
				{
					return situationPresent ? ChatType.SELF_ENVIRO_DEATH_DISLIKE : ChatType.SELF_ENVIRO_DEATH_LIKE;
				}
				return situationPresent ? ChatType.ANTAG_ENVIRO_DEATH_DISLIKE : ChatType.ANTAG_ENVIRO_DEATH_LIKE;
			case AgentManager.SituationFactors.CONFINEMENT:
				if (aboutSelf)
				{
					return situationPresent ? ChatType.SELF_ENVIRO_CONFINED_DISLIKE : ChatType.SELF_ENVIRO_CONFINED_LIKE;
				}
				return situationPresent ? ChatType.ANTAG_ENVIRO_CONFINED_DISLIKE : ChatType.ANTAG_ENVIRO_CONFINED_LIKE;
			default:
				return null;
		}
	}
	#endregion

	#region Pronouns and descriptions
	/// <summary>
	/// A gender with no row of its own falls back to the NONE row; with neither, the pronoun is
	/// empty.
	/// </summary>
	public string GetPronoun(AgentTemplate.Genders gender, PronounTypes type, PronounPerspectives perspective, PronounGroups grouping)
	{
		string pronoun = FindText(PronounTable, (int)gender, (int)type, (int)perspective, (int)grouping).FirstOrDefault();
		if (pronoun == null && gender != AgentTemplate.Genders.NONE)
		{
			pronoun = FindText(PronounTable, (int)AgentTemplate.Genders.NONE, (int)type, (int)perspective, (int)grouping).FirstOrDefault();
		}
		return pronoun ?? string.Empty;
	}

	// Where several rows share a key, each call picks one of them at random; a missing key gives an
	// empty string.
	public string GetAttributeDescription(ChatFormat format, RelativeDescriptionQualifiers level, AgentTemplate.Attributes attribute)
	{
		return FindText(AttributeDescriptions, (int)format, (int)level, (int)attribute).Random() ?? string.Empty;
	}

	public string GetCharacteristicDescription(ChatFormat format, RelativeDescriptionQualifiers level, CharacteristicsManager.AgentCharacteristicDimensions dimension)
	{
		return FindText(CharacteristicDescriptions, (int)format, (int)level, (int)dimension).Random() ?? string.Empty;
	}

	public string GetCompositionDescription(ChatFormat format, ArtifactTemplateManager.CompositionTypes composition)
	{
		return FindText(CompositionDescriptions, (int)format, (int)composition).Random() ?? string.Empty;
	}

	public string GetCultureDescription(ChatFormat format, RelativeDescriptionQualifiers level, CultureManager.AgentCultureDimensions dimension)
	{
		return FindText(CultureDescriptions, (int)format, (int)level, (int)dimension).Random() ?? string.Empty;
	}

	public string GetSituationFactorDescription(ChatFormat format, AgentManager.SituationFactors factor, RelativeDescriptionQualifiers level)
	{
		return FindText(SituationFactorDescriptions, (int)format, (int)level, (int)factor).Random() ?? string.Empty;
	}

	/// <summary>
	/// The texts of the rows whose leading columns hold the given keys, in order.
	/// </summary>
	static List<string> FindText(DataTable table, params int[] keys)
	{
		List<string> found = new List<string>();
		foreach (DataRow row in table.Rows)
		{
			bool match = true;
			for (int i = 0; i < keys.Length; i++)
			{
				if ((int)row[i] != keys[i])
				{
					match = false;
					break;
				}
			}
			if (match)
			{
				found.Add((string)row[keys.Length]);
			}
		}
		return found;
	}

	/// <summary>
	/// What the agent fights with, from its equipped items: a body part used as the primary is
	/// told as a natural weapon. Library and backstory share the wording.
	/// </summary>
	public string GetArmamentDescription(ChatFormat format, AgentGameModel agent)
	{
		List<string> sentences = new List<string>();

		ArtifactGameModel primary = agent.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
		ArtifactGameModel sideArm = agent.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
		if (primary != null && agent.bodyParts.Contains(primary))
		{
			sentences.Add("Attacks with its " + primary.name.ToLower());
		}
		else
		{
			string weapons = new ArtifactGameModel[] { primary, sideArm }.Where(i => i != null).Select(i => i.name).JoinAsString(",", "and");
			if (weapons != null)
			{
				sentences.Add("Armed with " + weapons);
			}
		}

		ArtifactGameModel passive = agent.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
		if (passive != null)
		{
			sentences.Add("Carries " + passive.name);
		}
		ArtifactGameModel suit = agent.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
		if (suit != null)
		{
			sentences.Add("Wears " + suit.name);
		}

		if (sentences.Count == 0)
		{
			return "Unarmed.";
		}
		return string.Join(". ", sentences) + ".";
	}

	/// <summary>
	/// The template's body parts with their counts, e.g. "Four to six arms, no eyes". Unless
	/// includeAll is set only the parts whose counts pass the part's importance bounds are told;
	/// when none does, all are.
	/// </summary>
	public string GetBodyPartOverview(ChatFormat format, AgentTemplate template, bool includeAll)
	{
		IEnumerable<KeyValuePair<BodyPart, int[]>> parts = template.bodyPartsMinMax;
		if (!includeAll)
		{
			var important = parts.Where(kvp => kvp.Value[1] > kvp.Key.importantIfMoreThan || kvp.Value[0] < kvp.Key.importantIfLessThan).ToList();
			if (important.Count > 0)
			{
				parts = important;
			}
		}

		string overview = parts.Select(kvp => CountOfPart(kvp.Key, kvp.Value[0], kvp.Value[1])).JoinAsString(",");
		return string.IsNullOrEmpty(overview) ? overview : StringUtilities.StringToTitleCase(overview);
	}

	static string CountOfPart(BodyPart part, int min, int max)
	{
		string singular = part.name.ToLower();
		string plural = part.pluralName.ToLower();
		if (max <= 0)
		{
			return "no " + plural;
		}
		if (min == max)
		{
			return NumberToWord(min) + " " + (min == 1 ? singular : plural);
		}
		return NumberToWord(min) + " to " + NumberToWord(max) + " " + plural;
	}

	static string NumberToWord(int n)
	{
		string[] words = { "no", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" };
		return n >= 0 && n < words.Length ? words[n] : n.ToString();
	}

	/// <summary>
	/// The database descriptions of the template's motilities, likeliest first; null when it has
	/// none.
	/// </summary>
	public string GetMotilityDescription(ChatFormat format, AgentTemplate template)
	{
		var motilities = template.motilityWeights.Where(kvp => kvp.Value > 0).OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key.desc.TrimEnd('.', ' ')).ToList();
		if (motilities.Count == 0)
		{
			return null;
		}
		return string.Join(". ", motilities);
	}
	#endregion

	#region Combat texts
	/// <summary>
	/// Below a quarter of full health is LOW, below a half MED; healthier agents give NONE.
	/// </summary>
	public static RelativeDescriptionQualifiers GetHealthAsQualifier(float healthAsFraction)
	{
		if (healthAsFraction < 0.25f)
		{
			return RelativeDescriptionQualifiers.LOW;
		}
		else if (healthAsFraction < 0.5f)
		{
			return RelativeDescriptionQualifiers.MED;
		}
		return RelativeDescriptionQualifiers.NONE;
	}

	/// <summary>
	/// The description of the buff a critical hit puts on a deadnaut.
	/// </summary>
	public static string GetCritBuffText(ArtifactTemplateManager.DamageCriticals crit)
	{
		switch (crit)
		{
			case ArtifactTemplateManager.DamageCriticals.SLOW:
				return "Critical hit: slowed";
			case ArtifactTemplateManager.DamageCriticals.FLAMING:
				return "Critical hit: burning";
			case ArtifactTemplateManager.DamageCriticals.CONFUSION:
				return "Critical hit: confused";
			case ArtifactTemplateManager.DamageCriticals.STUN:
				return "Critical hit: stunned";
			case ArtifactTemplateManager.DamageCriticals.CHAIN:
				return "Critical hit: arcing charge";
			case ArtifactTemplateManager.DamageCriticals.PANIC:
				return "Critical hit: panicking";
			case ArtifactTemplateManager.DamageCriticals.PENETRATION:
				return "Critical hit: armour pierced";
			case ArtifactTemplateManager.DamageCriticals.DISSOLVE:
				return "Critical hit: armour dissolving";
			case ArtifactTemplateManager.DamageCriticals.KNOCKBACK:
				return "Critical hit: knocked back";
			default:
				return "Critical hit";
		}
	}

	/// <summary>
	/// What a deadnaut calls out when its hit lands a critical on a threat; a null threat is "it".
	/// </summary>
	public static string GetCritOnEnemyText(ArtifactTemplateManager.DamageCriticals crit, EnemyAgentGameEntity enemy)
	{
		EnemyAgentGameModel model = enemy == null ? null : enemy.GetGameModel<EnemyAgentGameModel>();
		string target = model == null ? "it" : "the " + MorphologyToName[model.template.Morphology];
		string text;
		switch (crit)
		{
			case ArtifactTemplateManager.DamageCriticals.SLOW:
				text = "That slowed " + target + " down";
				break;
			case ArtifactTemplateManager.DamageCriticals.FLAMING:
				text = "I've set " + target + " on fire";
				break;
			case ArtifactTemplateManager.DamageCriticals.CONFUSION:
				text = "That's got " + target + " confused";
				break;
			case ArtifactTemplateManager.DamageCriticals.STUN:
				text = "I've stunned " + target;
				break;
			case ArtifactTemplateManager.DamageCriticals.CHAIN:
				text = "The charge is arcing off " + target;
				break;
			case ArtifactTemplateManager.DamageCriticals.PANIC:
				text = "That's got " + target + " panicking";
				break;
			case ArtifactTemplateManager.DamageCriticals.PENETRATION:
				text = "That went right through " + target;
				break;
			case ArtifactTemplateManager.DamageCriticals.DISSOLVE:
				text = "It's eating through " + target;
				break;
			case ArtifactTemplateManager.DamageCriticals.KNOCKBACK:
				text = "That knocked " + target + " back";
				break;
			default:
				text = "Good hit on " + target;
				break;
		}
		return text + "!";
	}

	/// <summary>
	/// The deadnaut's death record, e.g. "Killed by gunfire from a Type A in Cargo Hold". The
	/// attacker and the room are left out when unknown.
	/// </summary>
	public static string GetDeathTextOnDeadnaut(ArtifactTemplateManager.DamageMethods method, GameEntity attacker, PartitionGameEntity partition)
	{
		string text;
		if (attacker is DeadnautAgentGameEntity)
		{
			text = "Killed by friendly fire from " + attacker.GetGameModel<AgentGameModel>().FullName;
		}
		else
		{
			text = "Killed by " + DamageMethodToWords(method);
			if (attacker is EnemyAgentGameEntity)
			{
				text += " from " + MorphologyToName[attacker.GetGameModel<AgentGameModel>().template.Morphology].AorAn();
			}
			else if (attacker != null && attacker.GameModel is ArtifactGameModel)
			{
				text += " from " + ((ArtifactGameModel)attacker.GameModel).name.AorAn();
			}
		}

		if (partition != null && partition.GameModel != null)
		{
			text += " in " + partition.GetGameModel<PartitionGameModel>().FullName;
		}
		return text;
	}

	static string DamageMethodToWords(ArtifactTemplateManager.DamageMethods method)
	{
		switch (method)
		{
			case ArtifactTemplateManager.DamageMethods.BALLISTIC:
				return "gunfire";
			case ArtifactTemplateManager.DamageMethods.BLAST:
				return "an explosion";
			case ArtifactTemplateManager.DamageMethods.BEAM:
				return "a beam weapon";
			default:
				return "a melee attack";
		}
	}

	/// <summary>
	/// How a dead host crewmember's body reads to the coroner: the wound of the primary method,
	/// with the marks of the secondary effect when it is other than BASE.
	/// </summary>
	public static string GetWoundsOnAliens(ArtifactTemplateManager.DamageMethods primary, ArtifactTemplateManager.DamageEffects? secondary)
	{
		string wounds;
		switch (primary)
		{
			case ArtifactTemplateManager.DamageMethods.BALLISTIC:
				wounds = "Gunshot wounds";
				break;
			case ArtifactTemplateManager.DamageMethods.BLAST:
				wounds = "Blast injuries";
				break;
			case ArtifactTemplateManager.DamageMethods.BEAM:
				wounds = "Cauterised beam wounds";
				break;
			default:
				wounds = "Deep lacerations";
				break;
		}

		if (secondary.HasValue)
		{
			switch (secondary.Value)
			{
				case ArtifactTemplateManager.DamageEffects.COLD:
					wounds += ", with frostbite";
					break;
				case ArtifactTemplateManager.DamageEffects.HEAT:
					wounds += ", with severe burns";
					break;
				case ArtifactTemplateManager.DamageEffects.CYBER:
					wounds += ", with burnt-out implants";
					break;
				case ArtifactTemplateManager.DamageEffects.NEURAL:
					wounds += ", with signs of neural trauma";
					break;
				case ArtifactTemplateManager.DamageEffects.SHOCK:
					wounds += ", with electrical burns";
					break;
				case ArtifactTemplateManager.DamageEffects.CHEMICAL:
					wounds += ", with chemical burns";
					break;
				case ArtifactTemplateManager.DamageEffects.SONIC:
					wounds += ", with ruptured eardrums";
					break;
				case ArtifactTemplateManager.DamageEffects.SPECTRAL:
					wounds += ", with unexplained tissue decay";
					break;
			}
		}
		return wounds;
	}
	#endregion
}
