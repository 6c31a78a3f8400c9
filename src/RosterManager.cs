/*
 * Keeps the deadnaut roster in memory as a list, a storage-id lookup and per-deadnaut active
 * flags, and mirrors each change to storage through Singleton<RootTemplateManager>. Roster entries
 * are templates: crews are built from fresh copies of them, not from the rostered objects. Crew
 * building draws up to five active rostered deadnauts, fills any gap with random ones, and then
 * sets situational preferences and relationships between every pair of members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class RosterManager
{
	private List<DeadnautAgentGameModel> RosteredDeadnauts = new List<DeadnautAgentGameModel>();

	/// <summary>
	/// Keys are storage ids from LoadFromDB or SaveRosteredDN; values are the same objects held in
	/// RosteredDeadnauts.
	/// </summary>
	private Dictionary<int, DeadnautAgentGameModel> RosterID = new Dictionary<int, DeadnautAgentGameModel>();

	/// <summary>
	/// Keyed by the model object, so lookups rely on DeadnautAgentGameModel's equality.
	/// </summary>
	private Dictionary<DeadnautAgentGameModel, bool> ActiveDeadnauts = new Dictionary<DeadnautAgentGameModel, bool>();

	public RosterManager()
	{
	}

	public void LoadFromDB(DeadnautAgentGameModel rosteredDN, int id, bool active)
	{
		this.RosteredDeadnauts.Add(rosteredDN);
		this.RosterID.Add(id, rosteredDN);
		this.ActiveDeadnauts.Add(rosteredDN, active);
	}

	/// <summary>
	/// Hands out the internal list itself, so caller edits change the roster without touching
	/// storage.
	/// </summary>
	public List<DeadnautAgentGameModel> GetRoster()
	{
		return this.RosteredDeadnauts;
	}

	public Dictionary<int, DeadnautAgentGameModel> GetRosterIDLookup()
	{
		return this.RosterID;
	}

	/// <summary>
	/// Rejects a deadnaut whose first and second names both match a rostered one. Storage is
	/// written before the id lookup is filled, because the key comes from SaveRosteredDN.
	/// </summary>
	public bool AssignToRoster(DeadnautAgentGameModel dn, bool active = true)
	{
		if (!this.IsUniqueName(dn))
		{
			return false;
		}
		this.RosteredDeadnauts.Add(dn);
		int key = Singleton<RootTemplateManager>.Instance.SaveRosteredDN(dn, active);
		this.RosterID.Add(key, dn);
		this.ActiveDeadnauts.Add(dn, active);
		return true;
	}

	public void SetActive(DeadnautAgentGameModel dn, bool active = true)
	{
		if (!this.ActiveDeadnauts.ContainsKey(dn))
		{
			throw new Exception("Cannot change active status, assign to roster first. ");
		}
		this.ActiveDeadnauts[dn] = active;
		// Finds the storage id by scanning values; First throws InvalidOperationException if no
		// entry matches.
		Singleton<RootTemplateManager>.Instance.SetCrewToActive(this.RosterID.First<KeyValuePair<int, DeadnautAgentGameModel>>((KeyValuePair<int, DeadnautAgentGameModel> kvp) => kvp.Value == dn).Key, active);
	}

	public bool IsActive(DeadnautAgentGameModel dn)
	{
		bool isActive = false;
		// TryGetValue leaves false for an unrostered deadnaut, so that case reads as inactive.
		this.ActiveDeadnauts.TryGetValue(dn, out isActive);
		return isActive;
	}

	/// <summary>
	/// Replaces the stored row instead of editing it: the old row is deleted, the deadnaut is saved
	/// again, and the lookup is re-keyed to the new id. An entry stored under id 0 is reported as
	/// not on the roster.
	/// </summary>
	public void UpdateRosteredDN(DeadnautAgentGameModel dn)
	{
		int oldRosterId = 0;
		foreach (KeyValuePair<int, DeadnautAgentGameModel> kvp in this.RosterID)
		{
			if (kvp.Value != dn)
			{
				continue;
			}
			oldRosterId = kvp.Key;
		}
		if (oldRosterId == 0)
		{
			throw new Exception("Can not update dn, not on roster. ");
		}
		Singleton<RootTemplateManager>.Instance.DeleteRosteredDN(oldRosterId);
		int newRosterId = Singleton<RootTemplateManager>.Instance.SaveRosteredDN(dn, this.ActiveDeadnauts[dn]);
		this.RosterID.Remove(oldRosterId);
		this.RosterID.Add(newRosterId, dn);
	}

	public bool IsUniqueName(DeadnautAgentGameModel dn)
	{
		foreach (DeadnautAgentGameModel rosteredDeadnaut in this.RosteredDeadnauts)
		{
			// Both names must match to count as a duplicate, and a deadnaut already on the roster
			// matches itself.
			if (dn.FirstName != rosteredDeadnaut.FirstName || dn.SecondName != rosteredDeadnaut.SecondName)
			{
				continue;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Calling this for a deadnaut not on the roster does not throw, and storage is only touched
	/// when an id is found.
	/// </summary>
	public void DeleteFromRoster(DeadnautAgentGameModel dn)
	{
		this.RosteredDeadnauts.Remove(dn);
		IEnumerable<KeyValuePair<int, DeadnautAgentGameModel>> keyValuePairs = 
			from kvp in this.RosterID
			where kvp.Value == dn
			select kvp;
		if (keyValuePairs.Any<KeyValuePair<int, DeadnautAgentGameModel>>())
		{
			int key = keyValuePairs.First<KeyValuePair<int, DeadnautAgentGameModel>>().Key;
			this.RosterID.Remove(key);
			Singleton<RootTemplateManager>.Instance.DeleteRosteredDN(key);
		}
		this.ActiveDeadnauts.Remove(dn);
	}

	public DeadnautAgentGameModel GenerateDeadnautFromRostered(DeadnautAgentGameModel rosteredDN, bool autoEquip)
	{
		// The copy gets new dictionaries, but the BackstoryOptions lists are the same List
		// instances as the rostered deadnaut's.
		DeadnautAgentGameModel deadnautAgentGameModel = new DeadnautAgentGameModel()
		{
			template = rosteredDN.template,
			age = rosteredDN.age,
			gender = rosteredDN.gender,
			FirstName = rosteredDN.FirstName,
			SecondName = rosteredDN.SecondName,
			BackstoryOptions = rosteredDN.BackstoryOptions.ToDictionary<KeyValuePair<BackstoryPhase, List<BackstoryOption>>, BackstoryPhase, List<BackstoryOption>>((KeyValuePair<BackstoryPhase, List<BackstoryOption>> kvp) => kvp.Key, (KeyValuePair<BackstoryPhase, List<BackstoryOption>> kvp) => kvp.Value),
			VAWGBase = rosteredDN.VAWGBase.ToDictionary<KeyValuePair<AgentTemplate.Attributes, int>, AgentTemplate.Attributes, int>((KeyValuePair<AgentTemplate.Attributes, int> kvp) => kvp.Key, (KeyValuePair<AgentTemplate.Attributes, int> kvp) => kvp.Value),
			PortraitFileName = rosteredDN.PortraitFileName
		};
		deadnautAgentGameModel.GenerateBodyParts();
		deadnautAgentGameModel.SituationPreference = rosteredDN.SituationPreference.ToDictionary<KeyValuePair<AgentManager.SituationFactors, int>, AgentManager.SituationFactors, int>((KeyValuePair<AgentManager.SituationFactors, int> kvp) => kvp.Key, (KeyValuePair<AgentManager.SituationFactors, int> kvp) => kvp.Value);
		if (autoEquip)
		{
			deadnautAgentGameModel.AutoEquipBestGuess(DomainGameEntity.CurrentDomain.KnowledgeManager);
		}
		return deadnautAgentGameModel;
	}

	public DeadnautAgentGameModel GenerateRandomDeadnaut(bool autoEquip, IEnumerable<DeadnautAgentGameModel> otherDns, AgentTemplate.Attributes? forceVAWGbias = null)
	{
		DeadnautAgentGameModel deadnautAgentGameModel = new DeadnautAgentGameModel();
		deadnautAgentGameModel.template = Singleton<RootTemplateManager>.Instance.agents.DeadnautTemplate;
		deadnautAgentGameModel.GenerateBlankSlate();
		deadnautAgentGameModel.GenerateBodyParts();
		deadnautAgentGameModel.GenerateNameAndGender(GeneralUtilities.ToHashSet<AgentGameModel>(otherDns.Select<DeadnautAgentGameModel, AgentGameModel>((DeadnautAgentGameModel d) => d)));
		// When RollD6 returns 1 or less, forceVAWGbias is dropped and null is passed instead.
		if (Dice.RollD6() <= 1)
		{
			deadnautAgentGameModel.GenerateVAWG(null);
		}
		else
		{
			deadnautAgentGameModel.GenerateVAWG(forceVAWGbias);
		}
		deadnautAgentGameModel.GenerateBackstory(false);
		if (autoEquip)
		{
			deadnautAgentGameModel.AutoEquipBestGuess(DomainGameEntity.CurrentDomain.KnowledgeManager);
		}
		return deadnautAgentGameModel;
	}

	public List<DeadnautAgentGameModel> GenerateDeadnautCrew(bool autoEquip)
	{
		List<DeadnautAgentGameModel> deadnautAgentGameModels = new List<DeadnautAgentGameModel>();
		// A lazy query over deadnauts flagged active.
		IEnumerable<DeadnautAgentGameModel> activeRostered = this.ActiveDeadnauts.Where<KeyValuePair<DeadnautAgentGameModel, bool>>((KeyValuePair<DeadnautAgentGameModel, bool> kvp) => kvp.Value).Select<KeyValuePair<DeadnautAgentGameModel, bool>, DeadnautAgentGameModel>((KeyValuePair<DeadnautAgentGameModel, bool> kvp) => kvp.Key);

		// Example: three active rostered deadnauts give three copies, and the loop below adds two
		// random ones.
		foreach (DeadnautAgentGameModel item in IEnumerableExtensions.Shuffle<DeadnautAgentGameModel>(activeRostered).ToList<DeadnautAgentGameModel>().Take<DeadnautAgentGameModel>(5))
		{
			deadnautAgentGameModels.Add(this.GenerateDeadnautFromRostered(item, autoEquip));
		}
		while (deadnautAgentGameModels.Count < 5)
		{
			// Random fills get a VIGOR bias and receive the crew built so far, for
			// GenerateNameAndGender.
			deadnautAgentGameModels.Add(this.GenerateRandomDeadnaut(autoEquip, deadnautAgentGameModels, new AgentTemplate.Attributes?(AgentTemplate.Attributes.VIGOR)));
		}
		foreach (DeadnautAgentGameModel deadnautAgentGameModel in deadnautAgentGameModels)
		{
			deadnautAgentGameModel.GenerateSituationalPreferences();
		}
		foreach (DeadnautAgentGameModel member in deadnautAgentGameModels)
		{
			// Covers every ordered pair, including a member with itself. Member's feeling toward
			// other depends only on other's BackstoryRelMod options.
			foreach (DeadnautAgentGameModel other in deadnautAgentGameModels)
			{
				IEnumerable<BackstoryOption> backstoryOptions = other.BackstoryOptions.Values.SelectMany<List<BackstoryOption>, BackstoryOption>((List<BackstoryOption> bo) => bo.Where<BackstoryOption>((BackstoryOption b) => b is BackstoryRelMod));
				if (!backstoryOptions.Any<BackstoryOption>())
				{
					// With no relationship modifiers, the integer Range(2, 5) gives a value from 2
					// to 4.
					member.SetRelationship(other, UnityEngine.Random.Range(2, 5), true);
				}
				else
				{
					// Positive cost counts as likeable and negative as unlikeable. If every option
					// costs 0, both counts are 0 and the final branch calls SetUnLikeable with
					// magnitude 0.
					int likeableCount = backstoryOptions.Count<BackstoryOption>((BackstoryOption r) => r.GetCost() > 0);
					int unlikeableCount = backstoryOptions.Count<BackstoryOption>((BackstoryOption r) => r.GetCost() < 0);
					if (likeableCount > 0 && unlikeableCount > 0)
					{
						if (!Coin.Toss())
						{
							this.SetUnLikeable(member, other, unlikeableCount);
						}
						else
						{
							this.SetLikeable(member, other, likeableCount);
						}
					}
					else if (likeableCount > 0)
					{
						this.SetLikeable(member, other, likeableCount);
					}
					else
					{
						this.SetUnLikeable(member, other, unlikeableCount);
					}
				}
			}
		}
		return deadnautAgentGameModels;
	}

	private void SetLikeable(DeadnautAgentGameModel dn1, DeadnautAgentGameModel dn2, int magnitude)
	{
		// Integer Range excludes the maximum. Example: magnitude 1 gives 3 to 5.
		dn1.SetRelationship(dn2, UnityEngine.Random.Range(2 + magnitude, 6), true);
	}

	private void SetUnLikeable(DeadnautAgentGameModel dn1, DeadnautAgentGameModel dn2, int magnitude)
	{
		// Example: magnitude 0 gives 1 to 3, magnitude 1 gives 1 to 2, and magnitude 2 gives 1.
		dn1.SetRelationship(dn2, UnityEngine.Random.Range(1, 4 - magnitude), true);
	}
}
