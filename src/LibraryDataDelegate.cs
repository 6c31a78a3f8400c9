/*
 * Feeds named values to the library and communications screens: InitialiseDataDelegates registers
 * one lambda per key through the inherited CreateDataDelegate, and each lambda reads the current
 * domain's KnowledgeManager and the selection held in LibraryWorldControl at the moment it runs,
 * so values follow selection changes. Private getters turn the active location, mission, threat
 * and alien selections into knowledge records, and formatters turn those records into text, scaled
 * floats or typed lists. One StringBuilder field is shared by several formatters, and clone
 * reports are cached per deadnaut in a static dictionary that is cleared for a deadnaut once it is
 * dead again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class LibraryDataDelegate : DataDelegate
{
	/// <summary>
	/// Wraps an artifact with the list it is shown in (ordered, available or purchased), so that
	/// one list control can hold entries from several sources and still label them differently.
	/// </summary>
	public class MarketItem
	{
		public enum MarketItemTypes
		{
			Ordered,
			Available,
			Purchased
		}

		/// <summary>
		/// Set only by the constructor; ToString reads its Cost, so it must not be null when the
		/// entry is displayed.
		/// </summary>
		public readonly ArtifactGameModel Item;
		/// <summary>
		/// The Available initializer is always replaced, because the only constructor assigns the
		/// type passed in.
		/// </summary>
		public readonly MarketItemTypes MarketItemType = MarketItemTypes.Available;

		public MarketItem(ArtifactGameModel item, MarketItemTypes type)
		{
			Item = item;
			MarketItemType = type;
		}

		/// <summary>
		/// Purchased entries show "[-]" in place of a price; any other type shows the cost, so an
		/// item costing 150 displays as "&lt;item&gt; [150kn]".
		/// </summary>
		public override string ToString()
		{
			if (MarketItemType == MarketItemTypes.Purchased)
				return string.Format("{0} [-]", Item);
			else
				return string.Format("{0} [{1}kn]", Item, Item.Cost);
		}
	}

	/// <summary>
	/// Shared scratch buffer for missionChatLog, GetShipKnowledge and GetShipRooms; each of them
	/// sets Length to 0 first and copies the result out with ToString before returning, so the
	/// buffer can be reused by the next caller.
	/// </summary>
	private StringBuilder stringBuilder = new StringBuilder(512);

	public LibraryDataDelegate()
	{
	}

	/// <summary>
	/// Each key pairs a name with a lambda that is run later, not now, so none of the knowledge
	/// lookups below happens during registration; they happen each time a key's value is read.
	/// </summary>
	public override void InitialiseDataDelegates()
	{
		// Resolves the KnowledgeManager on every call, not once here, so a change of CurrentDomain
		// after registration is still picked up.
		Func<KnowledgeManager> km = () => DomainGameEntity.CurrentDomain.KnowledgeManager;
		// Shared by hullTopTexture and locationNoScan. It indexes the campaign's Missions list by
		// ActiveLocationIndex, so that index has to be valid for Missions as well as for the
		// location knowledge list.
		Func<Texture2D> locationSnapshot = () =>
		{
			var loc = DomainGameEntity.CurrentDomain.CurrentCampaign.Missions[LibraryWorldControl.ActiveLocationIndex].Location;
			return LocationUserInterfaceObject.GetLocationHullSnapshot(loc);
		};
		CreateDataDelegate<Texture2D>("hullTopTexture", () => locationSnapshot(), false);
		// Returns an empty string whenever a snapshot exists, so the warning text only shows when
		// the hull texture is missing; the snapshot is fetched again here rather than shared with
		// hullTopTexture.
		CreateDataDelegate<string>("locationNoScan", () => { if (locationSnapshot() != null) return string.Empty; else return "SHIP INTERIOR SCAN IS\nNOT AVAILABLE"; }, false);
		// This and the ship, security and power keys below all index the location knowledge list
		// with ActiveLocationIndex through GetLocationKnowledge, so that index must lie inside the
		// list.
		CreateDataDelegate<string>("shipName", () => GetLocationKnowledge().ShipName, false);
		CreateDataDelegate<string>("shipKnowledge", () => GetShipKnowledge(GetLocationKnowledge()), false);
		CreateDataDelegate<string>("shipRooms", () => GetShipRooms(GetLocationKnowledge()), false);
		// The four security keys and the four power keys share GetSecurity and GetPower, which
		// turn a stored percentage into a 0–1 fraction and give 0 for a missing factor.
		CreateDataDelegate<float>("watcherSecurity", () => GetSecurity(PlacesTemplateManager.SecurityFactors.WATCHER_POWER, GetLocationKnowledge()), false);
		CreateDataDelegate<float>("sentinelSecurity", () => GetSecurity(PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, GetLocationKnowledge()), false);
		CreateDataDelegate<float>("signalSecurity", () => GetSecurity(PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, GetLocationKnowledge()), false);
		CreateDataDelegate<float>("doorSecurity", () => GetSecurity(PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, GetLocationKnowledge()), false);
		CreateDataDelegate<float>("lightPower", () => GetPower(PlacesTemplateManager.PowerFactors.LIGHTS, GetLocationKnowledge()), false);
		CreateDataDelegate<float>("securityPower", () => GetPower(PlacesTemplateManager.PowerFactors.SECURITY, GetLocationKnowledge()), false);
		CreateDataDelegate<float>("reservePower", () => GetPower(PlacesTemplateManager.PowerFactors.RESERVE, GetLocationKnowledge()), false);
		CreateDataDelegate<float>("lifeSupportPower", () => GetPower(PlacesTemplateManager.PowerFactors.ATMOSPHERE, GetLocationKnowledge()), false);
		CreateDataDelegate<string>("missionTitle", () => GetMissionKnowledge().MissionName, false);
		// DeadnautDiscoverDate is read through Value, so the mission record must carry a date; it
		// is written as four-digit year, month and day separated by dots.
		CreateDataDelegate<string>("missionDate", () => GetMissionKnowledge().DeadnautDiscoverDate.Value.ToString("yyyy.MM.dd"), false);
		CreateDataDelegate<string>("missionBriefing", () => GetMissionKnowledge().Briefing.Trim(), false);
		// Joins the transcript lines with a newline between them and none after the last, so lines
		// "a", "b", "c" give "a\nb\nc"; an empty transcript gives a fixed message instead.
		CreateDataDelegate<string>("missionChatLog", () =>
		{
			var transcript = GetMissionKnowledge().Transcript;
			if (transcript.Count == 0) return "No transcript is currently available for this mission.";
			// Clears the shared builder, which may still hold text from the ship formatters.
			stringBuilder.Length = 0;

			for (int i = 0; i < transcript.Count; ++i)
			{
				var line = transcript[i];
				stringBuilder.Append(transcript[i]);
				if (i != transcript.Count - 1)
				{
					stringBuilder.Append("\n");
				}
			}
			return stringBuilder.ToString();
		}, false);
		// Falls back to a fixed message both when no threat is known (GetEnemyKnowledge returns
		// null) and when the description is empty.
		CreateDataDelegate<string>("threatBaseDescription", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || string.IsNullOrEmpty(knowledge.CharacteristicDescription)) { return "No information available."; } return string.Format("{0}", knowledge.CharacteristicDescription); }, false);
		CreateDataDelegate<string>("threatAttributes", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || string.IsNullOrEmpty(knowledge.AttributesDescription)) { return "No information available."; } return knowledge.AttributesDescription; }, false);
		// Divisor for the attack and defense values (penetration, armour, resistances and
		// effects): a stored 35 is shown as 3.5.
		const float threatAttackDefenseModifier = 10f;
		// Divisor for the detection and stealth values: a stored 50 is shown as 2.
		const float threatStealthDetectionModifier = 25f;
		// Wraps a label in a grey colour tag; the label keys below use it to grey out a name when
		// the threat has no entry for that category.
		Func<string, string> formatLabel = x => string.Format("<#666666>{0}</color>", x);
		// Each detection, stealth, attack and defense category has a Label key and a value key
		// with the same checks. The label is greyed and the value is -1 when there is no threat,
		// when its dictionary is null, or when the dictionary has no entry for that type.
		// Otherwise the label is plain and the value is the stored number over the divisor.
		CreateDataDelegate<string>("threatDetectionOpticalLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return formatLabel("Optical"); } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL)) { return formatLabel("Optical"); } return "Optical"; }, false);
		// -1 is the value returned for missing data, and it cannot come from a real entry unless
		// the stored number is negative.
		CreateDataDelegate<float>("threatDetectionOptical", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return -1f; } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL)) { return -1f; } return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.OPTICAL] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatDetectionThermalLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return formatLabel("Thermal"); } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL)) { return formatLabel("Thermal"); } return "Thermal"; }, false);
		CreateDataDelegate<float>("threatDetectionThermal", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return -1f; } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL)) { return -1f; } return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.THERMAL] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatDetectionSoundLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return formatLabel("Sound"); } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND)) { return formatLabel("Sound"); } return "Sound"; }, false);
		CreateDataDelegate<float>("threatDetectionSound", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return -1f; } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND)) { return -1f; } return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.SOUND] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatDetectionScentLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return formatLabel("Scent"); } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT)) { return formatLabel("Scent"); } return "Scent"; }, false);
		CreateDataDelegate<float>("threatDetectionScent", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return -1f; } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT)) { return -1f; } return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.SCENT] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatDetectionRadioLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return formatLabel("Radio"); } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO)) { return formatLabel("Radio"); } return "Radio"; }, false);
		CreateDataDelegate<float>("threatDetectionRadio", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return -1f; } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO)) { return -1f; } return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.RADIO] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatDetectionSpectralLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return formatLabel("Spectral"); } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL)) { return formatLabel("Spectral"); } return "Spectral"; }, false);
		CreateDataDelegate<float>("threatDetectionSpectral", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Detection == null) { return -1f; } if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL)) { return -1f; } return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.SPECTRAL] / threatStealthDetectionModifier; }, false);
		// The stealth keys read the Stealth dictionary with the same detection types and divisor
		// of 25 as the detection keys above.
		CreateDataDelegate<string>("threatStealthOpticalLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return formatLabel("Optical"); } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL)) { return formatLabel("Optical"); } return "Optical"; }, false);
		CreateDataDelegate<float>("threatStealthOptical", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return -1f; } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL)) { return -1f; } return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.OPTICAL] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatStealthThermalLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return formatLabel("Thermal"); } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL)) { return formatLabel("Thermal"); } return "Thermal"; }, false);
		CreateDataDelegate<float>("threatStealthThermal", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return -1f; } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL)) { return -1f; } return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.THERMAL] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatStealthSoundLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return formatLabel("Sound"); } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND)) { return formatLabel("Sound"); } return "Sound"; }, false);
		CreateDataDelegate<float>("threatStealthSound", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return -1f; } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND)) { return -1f; } return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.SOUND] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatStealthScentLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return formatLabel("Scent"); } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT)) { return formatLabel("Scent"); } return "Scent"; }, false);
		CreateDataDelegate<float>("threatStealthScent", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return -1f; } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT)) { return -1f; } return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.SCENT] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatStealthRadioLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return formatLabel("Radio"); } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO)) { return formatLabel("Radio"); } return "Radio"; }, false);
		CreateDataDelegate<float>("threatStealthRadio", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return -1f; } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO)) { return -1f; } return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.RADIO] / threatStealthDetectionModifier; }, false);
		CreateDataDelegate<string>("threatStealthSpectralLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return formatLabel("Spectral"); } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL)) { return formatLabel("Spectral"); } return "Spectral"; }, false);
		CreateDataDelegate<float>("threatStealthSpectral", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Stealth == null) { return -1f; } if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL)) { return -1f; } return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.SPECTRAL] / threatStealthDetectionModifier; }, false);
		// The attack keys for physical damage read Penetration and divide by 10; the defense keys
		// for the same damage methods read Armour.
		CreateDataDelegate<string>("threatAttackMeleeLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return formatLabel("Melee"); } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE)) { return formatLabel("Melee"); } return "Melee"; }, false);
		CreateDataDelegate<float>("threatAttackMelee", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return -1f; } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE)) { return -1f; } return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.MELEE] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackBeamLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return formatLabel("Beam"); } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM)) { return formatLabel("Beam"); } return "Beam"; }, false);
		CreateDataDelegate<float>("threatAttackBeam", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return -1f; } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM)) { return -1f; } return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.BEAM] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackBallisticLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return formatLabel("Ballistic"); } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC)) { return formatLabel("Ballistic"); } return "Ballistic"; }, false);
		CreateDataDelegate<float>("threatAttackBallistic", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return -1f; } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC)) { return -1f; } return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.BALLISTIC] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackBlastLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return formatLabel("Blast"); } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST)) { return formatLabel("Blast"); } return "Blast"; }, false);
		CreateDataDelegate<float>("threatAttackBlast", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Penetration == null) { return -1f; } if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST)) { return -1f; } return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.BLAST] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseMeleeLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return formatLabel("Melee"); } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE)) { return formatLabel("Melee"); } return "Melee"; }, false);
		CreateDataDelegate<float>("threatDefenseMelee", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return -1f; } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE)) { return -1f; } return knowledge.Armour[ArtifactTemplateManager.DamageMethods.MELEE] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseBeamLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return formatLabel("Beam"); } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM)) { return formatLabel("Beam"); } return "Beam"; }, false);
		CreateDataDelegate<float>("threatDefenseBeam", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return -1f; } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM)) { return -1f; } return knowledge.Armour[ArtifactTemplateManager.DamageMethods.BEAM] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseBallisticLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return formatLabel("Ballistic"); } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC)) { return formatLabel("Ballistic"); } return "Ballistic"; }, false);
		CreateDataDelegate<float>("threatDefenseBallistic", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return -1f; } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC)) { return -1f; } return knowledge.Armour[ArtifactTemplateManager.DamageMethods.BALLISTIC] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseBlastLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return formatLabel("Blast"); } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST)) { return formatLabel("Blast"); } return "Blast"; }, false);
		CreateDataDelegate<float>("threatDefenseBlast", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Armour == null) { return -1f; } if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST)) { return -1f; } return knowledge.Armour[ArtifactTemplateManager.DamageMethods.BLAST] / threatAttackDefenseModifier; }, false);
		// The defense keys for damage effects read Resistances; the matching attack keys further
		// down read Effects. All of them use the divisor of 10.
		CreateDataDelegate<string>("threatDefenseColdLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Cold"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD)) { return formatLabel("Cold"); } return "Cold"; }, false);
		CreateDataDelegate<float>("threatDefenseCold", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.COLD] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseHeatLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Heat"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT)) { return formatLabel("Heat"); } return "Heat"; }, false);
		CreateDataDelegate<float>("threatDefenseHeat", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.HEAT] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseCyberLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Cyber"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER)) { return formatLabel("Cyber"); } return "Cyber"; }, false);
		CreateDataDelegate<float>("threatDefenseCyber", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.CYBER] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseNeuralLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Neural"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL)) { return formatLabel("Neural"); } return "Neural"; }, false);
		CreateDataDelegate<float>("threatDefenseNeural", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.NEURAL] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseShockLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Shock"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK)) { return formatLabel("Shock"); } return "Shock"; }, false);
		CreateDataDelegate<float>("threatDefenseShock", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.SHOCK] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseChemicalLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Chemical"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL)) { return formatLabel("Chemical"); } return "Chemical"; }, false);
		CreateDataDelegate<float>("threatDefenseChemical", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.CHEMICAL] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseSonicLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Sonic"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC)) { return formatLabel("Sonic"); } return "Sonic"; }, false);
		CreateDataDelegate<float>("threatDefenseSonic", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.SONIC] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatDefenseSpectralLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return formatLabel("Spectral"); } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL)) { return formatLabel("Spectral"); } return "Spectral"; }, false);
		CreateDataDelegate<float>("threatDefenseSpectral", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Resistances == null) { return -1f; } if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL)) { return -1f; } return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.SPECTRAL] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackColdLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Cold"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD)) { return formatLabel("Cold"); } return "Cold"; }, false);
		CreateDataDelegate<float>("threatAttackCold", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.COLD] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackHeatLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Heat"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT)) { return formatLabel("Heat"); } return "Heat"; }, false);
		CreateDataDelegate<float>("threatAttackHeat", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.HEAT] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackCyberLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Cyber"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER)) { return formatLabel("Cyber"); } return "Cyber"; }, false);
		CreateDataDelegate<float>("threatAttackCyber", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.CYBER] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackNeuralLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Neural"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL)) { return formatLabel("Neural"); } return "Neural"; }, false);
		CreateDataDelegate<float>("threatAttackNeural", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.NEURAL] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackShockLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Shock"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK)) { return formatLabel("Shock"); } return "Shock"; }, false);
		CreateDataDelegate<float>("threatAttackShock", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.SHOCK] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackChemicalLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Chemical"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL)) { return formatLabel("Chemical"); } return "Chemical"; }, false);
		CreateDataDelegate<float>("threatAttackChemical", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.CHEMICAL] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackSonicLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Sonic"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC)) { return formatLabel("Sonic"); } return "Sonic"; }, false);
		CreateDataDelegate<float>("threatAttackSonic", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.SONIC] / threatAttackDefenseModifier; }, false);
		CreateDataDelegate<string>("threatAttackSpectralLabel", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return formatLabel("Spectral"); } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL)) { return formatLabel("Spectral"); } return "Spectral"; }, false);
		CreateDataDelegate<float>("threatAttackSpectral", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || knowledge.Effects == null) { return -1f; } if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL)) { return -1f; } return knowledge.Effects[ArtifactTemplateManager.DamageEffects.SPECTRAL] / threatAttackDefenseModifier; }, false);
		// The fallback text is used only when all four body fields are empty; otherwise the four
		// are joined with no separator, so any spacing must be inside the stored strings.
		CreateDataDelegate<string>("threatFeatures", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || (string.IsNullOrEmpty(knowledge.BodySize) && string.IsNullOrEmpty(knowledge.BodyComposition) && string.IsNullOrEmpty(knowledge.BodyParts) && string.IsNullOrEmpty(knowledge.Motility))) { return "No information available."; } return string.Format("{0}{1}{2}{3}", knowledge.BodySize, knowledge.BodyComposition, knowledge.BodyParts, knowledge.Motility); }, false);
		CreateDataDelegate<string>("threatEquipment", () => { var knowledge = GetEnemyKnowledge(); if (knowledge == null || string.IsNullOrEmpty(knowledge.Equipment)) { return "No information available."; } return knowledge.Equipment; }, false);

		// Both alien keys use GetAlienKnowledge, which always takes the first known species, so at
		// least one species must be known.
		CreateDataDelegate<string>("alienName", () => GetAlienKnowledge().SpeciesName, false);
		CreateDataDelegate<string>("alienCulture", () => GetAlienKnowledge().CultureDescription, false);
		// Lists threats in the order GetThreatKnowledge gives them, which is the order
		// ActiveThreatIndex indexes in GetEnemyKnowledge.
		CreateDataDelegate<string[]>("threatsList", delegate
		{
			List<EnemySpeciesMirror> knowledge = km().GetThreatKnowledge();
			// An empty knowledge list still gives one entry, so the list control never receives an
			// empty array here.
			if (knowledge.Count == 0) return new[] { "Data unavailable" };
			// A null species name becomes a placeholder, so the output has the same length as the
			// knowledge list.
			return knowledge.Select(x => x.SpeciesName == null ? "Unknown entity" : x.SpeciesName).ToArray();
		}, false);
		// Builds one "name - class type" line per location, using a pooled list that the using
		// block disposes after ToArray has copied the contents out.
		CreateDataDelegate<string[]>("locationsList", delegate
		{
			var knowledge = km().GetLocationKnowledge();
			using (var ret = new PooledList<string>())
			{
				foreach (var x in knowledge)
				{
					// Locations with a null ship name are left out of this list.
					if (x.ShipName == null) continue;
					ret.Add(string.Format("{0} - {1} {2}", x.ShipName, x.ShipClassName, x.ShipTypeName));
				}
				return ret.ToArray();
			}
		}, false);

		// Lists ships known to carry alien crew. Position i here is meant to match
		// ActiveCrewListIndex in alienCrewList.
		CreateDataDelegate<string[]>("alienShipsForManifests", delegate
		{
			Dictionary<LocationGameModel, List<AlienAgentMirror>> knowledge = km().GetAliensCrewKnowledge();
			using (var ret = new PooledList<string>())
			{
				foreach (LocationGameModel item in knowledge.Keys)
				{
					// Ships without a name are skipped here, and alienCrewList skips the same
					// ships so the indices of the two lists line up.
					if (item.Knowledge.ShipName == null) continue;
					// Complement is the full crew count of the ship, including members with no
					// AgentName that alienCrewList leaves out.
					ret.Add(string.Format("The {0} - {1} - Complement: {2}", item.Knowledge.ShipName, item.Knowledge.ShipTypeName, item.Crew.Count));
				}
				return ret.ToArray();
			}
		}, false);

		// Trims the selected crew member's log; no selection and an empty log give the same
		// fallback text.
		CreateDataDelegate<string>("alienCrewLog", delegate
		{
			AlienAgentMirror alienAgentMirror = LibraryWorldControl.ActiveCrewMember;
			if (alienAgentMirror == null || string.IsNullOrEmpty(alienAgentMirror.CrewLog)) return "No crew member log available.";
			return alienAgentMirror.CrewLog.Trim();
		}, false);

		// Returns the named crew of the ship chosen by ActiveCrewListIndex, as objects so that the
		// list control can hold any type of entry.
		CreateDataDelegate<object[]>("alienCrewList", delegate
		{
			// Filters unnamed ships exactly as alienShipsForManifests does, so indices match as
			// long as both calls see the dictionary in the same order. DefaultIfEmpty adds one
			// empty list when no named ship is known, so index 0 then gives an empty array.
			var knowledge = km().GetAliensCrewKnowledge().Where(x => x.Key.Knowledge.ShipName != null).Select(x => x.Value).DefaultIfEmpty(new List<AlienAgentMirror>()).ToList();
			// ActiveCrewListIndex must be below the number of named ships (or 0 when there are
			// none), or this indexer throws.
			List<AlienAgentMirror> list = knowledge[LibraryWorldControl.ActiveCrewListIndex];
			return (from x in list
					where x.AgentName != null
					select x).ToArray();
		}, false);

		// This key and the two after it read ActiveCrewMember; with no member selected they return
		// a prompt or an empty string so the panel still has text.
		CreateDataDelegate<string>("alienCrewMemberName", delegate
		{
			AlienAgentMirror alienAgentMirror = LibraryWorldControl.ActiveCrewMember;
			if (alienAgentMirror == null)
			{
				return "Select a crew member";
			}
			return alienAgentMirror.AgentName;
		}, false);
		CreateDataDelegate<string>("alienCrewMemberRankBranchStatus", delegate
		{
			AlienAgentMirror alienAgentMirror = LibraryWorldControl.ActiveCrewMember;
			if (alienAgentMirror == null)
			{
				return string.Empty;
			}
			// The status part of the text is a fixed string and does not come from the crew
			// member's record.
			return string.Format("Branch: {0}\nStatus: {1}", alienAgentMirror.Branch, "KIA");
		}, false);
		CreateDataDelegate<string>("alienCrewMemberDiscoveredWounds", delegate
		{
			AlienAgentMirror alienAgentMirror = LibraryWorldControl.ActiveCrewMember;
			if (alienAgentMirror == null)
			{
				return string.Empty;
			}
			return string.Format("Wounds: {0}", alienAgentMirror.HowDied);
		}, false);
		// Builds the market list for the active category: items offered and not yet ordered come
		// first as Available entries, then items already known in that category as Purchased
		// entries.
		CreateDataDelegate<object[]>("commsItemsList", delegate
		{
			var orderedItems = LibraryWorldControl.OrderedMarketItems;
			var marketItems = km().GetMarketItemsInCategories();

			HashSet<ArtifactGameModel> available;
			// A category missing from the market map gives an empty set, so the list still builds.
			if (marketItems.TryGetValue(LibraryWorldControl.ActiveMarketCategory, out available))
			{
				// ExceptWith changes the set returned by the manager in place, taking out every
				// artifact that is also in OrderedMarketItems so that it only shows in the ordered
				// list.
				available.ExceptWith(orderedItems);
			}
			else
			{
				available = new HashSet<ArtifactGameModel>();
			}
			var knownItems = km().GetKnownItemsInCategories();
			HashSet<ArtifactGameModel> purchased;
			// A category with no known items likewise gives an empty purchased set.
			if (!knownItems.TryGetValue(LibraryWorldControl.ActiveMarketCategory, out purchased))
			{
				purchased = new HashSet<ArtifactGameModel>();
			}

			// The pooled list is created with room for 64 entries; Cast and ToArray copy the
			// entries out before the using block disposes the list.
			using (var ret = new PooledList<MarketItem>(64))
			{
				ret.AddRange(available.Select(x => new MarketItem(x, MarketItem.MarketItemTypes.Available)));
				ret.AddRange(purchased.Select(x => new MarketItem(x, MarketItem.MarketItemTypes.Purchased)));
				return ret.Cast<object>().ToArray();
			}
		}, false);
		// The online text depends only on whether MidMissionGameState is active.
		CreateDataDelegate<string>("commsOnline", delegate
		{
			if (GameStateManager.IsGameStateActive<MidMissionGameState>())
				return "Communications: Online";
			else
				return "Communications: Offline";
		}, false);

		// Wraps every ordered artifact as an Ordered entry, so ToString shows each one's cost.
		CreateDataDelegate<object[]>("commsOrderedItemsList", delegate
		{
			var ret = from x in LibraryWorldControl.OrderedMarketItems
						  select new MarketItem(x, MarketItem.MarketItemTypes.Ordered);
			return ret.ToArray();
		}, false);
		// Shows the total cost of the order, which comes from GetOrderedItemsCost.
		CreateDataDelegate<string>("commsOrderedItemsCost", delegate
		{
			int ordered = GetOrderedItemsCost();
			return string.Format("{0} <size=0.9>KN</size>", ordered);
		}, false);
		// Shows knowledge left after the pending order: with 500 available and ordered items
		// costing 120 and 80, it shows 300. The result can be negative if the order costs more
		// than is available.
		CreateDataDelegate<string>("commsKnowledge", delegate
		{
			return string.Format("{0} <size=1.5>KN</size>", km().KnowledgeAvailable - GetOrderedItemsCost());
		}, false);
		// An empty string means no market item is selected; otherwise the text comes from the item
		// description generator in CharacterDataDelegate.
		CreateDataDelegate<string>("commsSelectedItemDescAndStats", delegate
		{
			var marketItem = LibraryWorldControl.ActiveMarketItem;

			if (marketItem != null)
			{
				// A new generator is created for each read.
				var descGen = new CharacterDataDelegate.ItemDescriptionGenerator();
				return descGen.GenerateDescriptionForItem(marketItem);
			}

			return string.Empty;
		}, false);

		// Lists the dead deadnauts in the order the knowledge manager gives them.
		CreateDataDelegate<object[]>("commsDeadCharacterList", delegate
		{
			List<AgentGameModel> dead = km().GetDeadDeadnauts();
			return dead.ToArray();
		}, false);

		// Formats the selected dead character's name as "surname, initial." when both names are
		// non-empty and differ, so first name "Ab" and second name "Cd" give "Cd, A.". Otherwise
		// the one non-empty name is used, and empty when both are empty or nothing is selected.
		var deadNameDelegate = new System.Func<string>(delegate
		{
			if (LibraryWorldControl.ActiveDeadCharacter != null)
			{
				var deadnaut = LibraryWorldControl.ActiveDeadCharacter;
				// Both names must be non-null, because their Length is read; equal names fall
				// through to the first-name branch.
				if (deadnaut.FirstName != deadnaut.SecondName && deadnaut.FirstName.Length > 0 && deadnaut.SecondName.Length > 0)
					return string.Format("{0}, {1}.", deadnaut.SecondName, deadnaut.FirstName.Substring(0, 1));
				else if (deadnaut.FirstName.Length > 0)
					return deadnaut.FirstName;
				else if (deadnaut.SecondName.Length > 0)
					return deadnaut.SecondName;
			}
			return string.Empty;
		});

		// The name lambda is built first as a Func<string> and then registered.
		CreateDataDelegate<string>("commsDeadCharacterName", deadNameDelegate, false);

		// The checks run in order: no corpse selected comes before the cost check, so with nothing
		// selected the text always says a corpse is needed, whatever the knowledge balance.
		CreateDataDelegate<string>("commsCloneButtonText", delegate
		{
			if (LibraryWorldControl.ActiveDeadCharacter == null)
				return string.Format("Clone: {0} <size=0.9>KN</size> [Corpse required]", KnowledgeManager.CloneCost);
			else if (!LibraryWorldControl.CanAffordCloning())
				return string.Format("Clone: {0} <size=0.9>KN</size> [Insufficient KN]", KnowledgeManager.CloneCost);
			else
				return string.Format("Clone: {0} <size=0.9>KN</size>", KnowledgeManager.CloneCost);
		}, false);

		// The cast gives null when the selection is not a DeadnautAgentGameModel, and
		// GetCloneReport turns null into "No data available.".
		CreateDataDelegate<string>("commsCloneReport", () => GetCloneReport(LibraryWorldControl.ActiveDeadCharacter as DeadnautAgentGameModel), false);

		// Genetic integrity is 1 minus Mutation, so a mutation of 0.25 shows 0.75; with nothing
		// selected it is 0.
		CreateDataDelegate<float>("commsGeneticIntegrity", delegate
		{
			if (LibraryWorldControl.ActiveDeadCharacter != null)
				return 1f - (LibraryWorldControl.ActiveDeadCharacter as DeadnautAgentGameModel).Mutation;
			return 0f;
		}, false);

		// Gives the ECG view one of three fixed pairs: (0,0) when the ECG is hidden, (1,1) for a
		// selected character that is alive, and (0,1) for a dead character or when nothing is
		// selected.
		CreateDataDelegate<ECGViewControl.HealthData>("cloneECG", delegate
		{
			// Visibility is checked first, so a hidden ECG gives (0,0) whatever the selection.
			if (!LibraryWorldControl.IsDeadCharacterECGVisible)
			{
				return new ECGViewControl.HealthData(0f, 0f);
			}
			else if (LibraryWorldControl.ActiveDeadCharacter != null)
			{
				if (LibraryWorldControl.ActiveDeadCharacter.IsDead)
				{
					return new ECGViewControl.HealthData(0f, 1f);
				}
				else
				{
					return new ECGViewControl.HealthData(1f, 1f);
				}
			}
			else
			{
				return new ECGViewControl.HealthData(0f, 1f);
			}
		}, false);
	}

	/// <summary>
	/// Static, so the cache is shared by every instance and lasts as long as the class is loaded.
	/// It keeps an alive deadnaut's report the same across reads, since the report is built from
	/// random rolls.
	/// </summary>
	static Dictionary<DeadnautAgentGameModel, string> lastCloneReport = new Dictionary<DeadnautAgentGameModel, string>();
	/// <summary>
	/// Builds the clone screen text. For a living deadnaut it returns a cached success report,
	/// rolling a new one only when none is cached. For a dead one it drops the cache entry and
	/// describes the death and the mutation level, and null gives a fixed message.
	/// </summary>
	private string GetCloneReport(DeadnautAgentGameModel deadnaut)
	{
		var sb = new StringBuilder();

		if (deadnaut != null)
		{
			if (!deadnaut.IsDead)
			{
				string last;
				// Only the first read after a deadnaut comes back alive rolls the random text; the
				// result is stored below and returned on every later read.
				if (!lastCloneReport.TryGetValue(deadnaut, out last))
				{
					sb.Append("Cloning procedure completed successfully.");

					// Range with int arguments excludes the upper bound, so random and reactionIndex are
					// each 0 to 3 and every branch below can be reached with equal chance.
					int random = UnityEngine.Random.Range(0, 4);

					// Branch 0 adds one of four behaviour lines, picked by a second roll, into a
					// fixed sentence; branches 1 to 3 each add one fixed paragraph.
					if (random == 0)
					{
						int reactionIndex = UnityEngine.Random.Range(0, 4);
						string msg = string.Empty;
						if (reactionIndex == 0)
						{
							msg = "proceeded to eat the biomimetic gel from which it emerged";
						}
						else if (reactionIndex == 1)
						{
							msg = "tried to wrestle a nearby viewscreen to the ground";
						}
						else if (reactionIndex == 2)
						{
							msg = "attempted to, albeit clumsily, remove its eyes with a scalpel";
						}
						else
						{
							msg = "screamed profanities in a nearly incomprehensible, highly disturbing manner";
						}

						sb.Append(string.Concat("\n\nUpon exiting the cloning chamber, the subject did not immediately recognise its peers and ", msg, ".\n\nThis behaviour was promptly stopped - and noted - by the attending medical droid."));
					}
					else if (random == 1)
					{
						sb.Append("\n\nDuring hyper-mitosis, slight differences were found in several key chromosomes. This may have an impact on the intelligence and / or vitality of the clone.");
					}
					else if (random == 2)
					{
						sb.Append("\n\nThe clone is a near-identical copy of the original subject, however, its personality appears to have been altered by the procedure.");
					}
					else
					{
						sb.Append("\n\nIt should be noted that non-trivial genetic drift was detected in recombinant sample, which may affect the subject's physical and mental abilites.");
					}

					// Add is safe from duplicate keys here only because the TryGetValue above
					// found no entry.
					lastCloneReport.Add(deadnaut, sb.ToString());
				}
				else
				{
					// Returns the stored report as it is, without rolling again.
					sb.Append(last);
				}
			}
			else
			{
				// Removing the entry while dead makes the next revival roll a new report, and
				// Remove does nothing if no entry exists.
				lastCloneReport.Remove(deadnaut);

				sb.Append("Cause of death: ");

				if (string.IsNullOrEmpty(deadnaut.MostRecentDeath))
					sb.Append("Unknown.");
				else
				{
					// Splits the death text on spaces and drops the first word when there is more
					// than one, so "Killed by blast" becomes "by blast". A single word is used
					// whole, and a full stop is added in both cases.
					PooledList<string> parts = new PooledList<string>(deadnaut.MostRecentDeath.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
					if (parts.Count > 1)
					{
						parts.RemoveAt(0);
						sb.Append(StringUtilities.JoinAsString<string>(parts, " ", false));
					}
					else
					{
						sb.Append(deadnaut.MostRecentDeath);
					}
					sb.Append(".");
					// The pooled list is disposed only on this path; it is not created in the
					// other branches.
					parts.Dispose();
				}

				// Set only at the highest mutation level, to swap the viability paragraph for the
				// fatal one.
				bool stop = false;

				// The thresholds are checked from low to high with inclusive upper bounds: 0 or
				// less, up to 0.25, 0.5, 0.75 and 1. A mutation of 0.3 gets the third message, and
				// a value above 1 matches no branch and gets no mutation sentence.
				if (deadnaut.Mutation <= 0f)
				{
					sb.Append("\n\nA detailed analysis of the subject's genetic sequence shows no abnormalities.");
				}
				else if (deadnaut.Mutation <= 0.25f)
				{
					sb.Append("\n\nAn analysis of the subject's genetic sequence reveals slight mutations in several minor chains.");
				}
				else if (deadnaut.Mutation <= 0.5f)
				{
					sb.Append("\n\nScans of the subject's genetic code shows a noticeable and potential harmful drift from its original template.");
				}
				else if (deadnaut.Mutation <= 0.75f)
				{
					sb.Append("\n\nMajor mutations have been detected in the subject's DNA and RNA, suggesting a history of multiple cloning procedures.");
				}
				else if (deadnaut.Mutation <= 1f)
				{
					// Only mutation in the range above 0.75 up to 1 marks the clone as not viable.
					sb.Append("\n\nLife-threatening alterations are present in the subject's genetic code. It is likely the synthetic embryo would not survive cloning.");
					stop = true;
				}

				// Every dead report ends with one of the two closing paragraphs, chosen by stop.
				if (!stop)
					sb.Append("\n\nSubject's deoxyribonucleic acid is a viable candidate for rapid embryonic regeneration, however, as with any RER treatment, the potential for unwanted genetic disturbances is high.");
				else
					sb.Append("\n\nDue to catastrophic damage to the subject's DNA from repeated RER procedures, any further duplication would result in the clone's immediate death.");
			}
		}
		else
		{
			sb.Append("No data available.");
		}

		return sb.ToString();
	}

	/// <summary>
	/// Adds up Cost over every ordered artifact and gives 0 when nothing is ordered;
	/// commsOrderedItemsCost and commsKnowledge both use it.
	/// </summary>
	private int GetOrderedItemsCost()
	{
		int ordered = LibraryWorldControl.OrderedMarketItems.Sum(x => x.Cost);
		return ordered;
	}

	/// <summary>
	/// The only knowledge getter that allows an empty list, returning null, which every threat key
	/// checks for.
	/// </summary>
	private EnemySpeciesMirror GetEnemyKnowledge()
	{
		KnowledgeManager km = DomainGameEntity.CurrentDomain.KnowledgeManager;
		List<EnemySpeciesMirror> knowledge = km.GetThreatKnowledge();
		if (knowledge.Count == 0) return null;
		// ActiveThreatIndex must be inside the list when the list is not empty.
		return knowledge[LibraryWorldControl.ActiveThreatIndex];
	}

	/// <summary>
	/// Unlike GetEnemyKnowledge, this has no empty check, so it throws when ActiveLocationIndex is
	/// outside the list, including when the list is empty.
	/// </summary>
	private LocationMirror GetLocationKnowledge()
	{
		KnowledgeManager km = DomainGameEntity.CurrentDomain.KnowledgeManager;
		List<LocationMirror> knowledge = km.GetLocationKnowledge();
		return knowledge[LibraryWorldControl.ActiveLocationIndex];
	}

	/// <summary>
	/// Always takes the first species; the list must not be empty.
	/// </summary>
	private AlienSpeciesMirror GetAlienKnowledge()
	{
		KnowledgeManager km = DomainGameEntity.CurrentDomain.KnowledgeManager;
		List<AlienSpeciesMirror> knowledge = km.GetAlienSpeciesKnowledge();
		return knowledge[0];
	}

	/// <summary>
	/// Indexes by ActiveMissionIndex with no bounds check, so every mission key needs a valid
	/// index.
	/// </summary>
	private MissionMirror GetMissionKnowledge()
	{
		KnowledgeManager km = DomainGameEntity.CurrentDomain.KnowledgeManager;
		List<MissionMirror> knowledge = km.GetMissionKnowledge();
		return knowledge[LibraryWorldControl.ActiveMissionIndex];
	}

	/// <summary>
	/// Turns a stored percentage into a fraction: 40 gives 0.4. A null distribution or a missing
	/// factor gives 0, so such a factor looks the same as one stored as zero.
	/// </summary>
	private float GetSecurity(PlacesTemplateManager.SecurityFactors factor, LocationMirror knowledge)
	{
		if (knowledge.SecurityDistribution == null || !knowledge.SecurityDistribution.ContainsKey(factor))
		{
			return 0f;
		}
		return knowledge.SecurityDistribution[factor] / 100f;
	}

	/// <summary>
	/// Same scaling and fallback as GetSecurity, applied to the power distribution.
	/// </summary>
	private float GetPower(PlacesTemplateManager.PowerFactors factor, LocationMirror knowledge)
	{
		if (knowledge.PowerDistribution == null || !knowledge.PowerDistribution.ContainsKey(factor))
		{
			return 0f;
		}
		return knowledge.PowerDistribution[factor] / 100f;
	}

	/// <summary>
	/// Gives two lines, type then class, each ending in a newline, written through the shared
	/// builder.
	/// </summary>
	private string GetShipKnowledge(LocationMirror knowledge)
	{
		stringBuilder.Length = 0;
		stringBuilder.AppendFormat("Type: {0}\n", knowledge.ShipTypeName);
		stringBuilder.AppendFormat("Class: {0}\n", knowledge.ShipClassName);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Writes the discovered room count, a blank line, one indented "name: count" line per
	/// RoomCounts entry in that dictionary's order, and the accessible area in square metres.
	/// RoomCounts must not be null.
	/// </summary>
	private string GetShipRooms(LocationMirror knowledge)
	{
		stringBuilder.Length = 0;

		// Clears the shared builder before writing.
		stringBuilder.AppendFormat("Discovered Rooms: {0}\n\n", knowledge.DiscoveredPartitions);

		stringBuilder.Append("Room Counts:\n");

		foreach (var r in knowledge.RoomCounts)
		{
			stringBuilder.AppendFormat("   {0}: {1}\n", r.Key, r.Value);
		}

		// The newline before the area line leaves a blank line after the room list, even when the
		// list is empty.
		stringBuilder.AppendFormat("\nAccessible Area: {0}m2\n", knowledge.AccessibleArea);

		return stringBuilder.ToString();
	}
}
