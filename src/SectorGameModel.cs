/*
 * Keeps a sector's locations and its deadnauts in two sets, living and dead, each capped at five.
 * KillDeadnaut moves an agent from living to dead and removes it from any location holding it.
 * ReviveDeadnaut moves it back through AddLivingDeadnaut, which enforces the living cap. The
 * sector's coordinate is generated at random on first read unless set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SectorGameModel: GameModel {
	public long dbRef = -1;
	public int templateID { get; set; }
	public string templateName { get; set; }
	public string templateDesc { get; set; }

	public HashSet<LocationGameModel> locations = new HashSet<LocationGameModel>();

	public string Name {
		get {
			return "Sector " + this.Coord;
		}
	}

	private string _coord;

	public string Coord {
		get {
			if (this._coord == null) {
				// A digit from 1 to 9 followed by one generated character, upper-cased.
				this._coord = UnityEngine.Random.Range(1,10) + StringUtilities.GenerateRandomString(1).ToUpper();	
			}
			return this._coord;
		}
		set {
			this._coord = value;
		}
	}

	HashSet<AgentGameModel> LivingDeadnauts = new HashSet<AgentGameModel>();
	HashSet<AgentGameModel> DeadDeadnauts = new HashSet<AgentGameModel>();

	public HashSet<AgentGameModel> AllDeadnauts {
		get { 
			// Builds a new set on each call, so changing it leaves the sector's sets unchanged.
			return DeadDeadnauts.Concat(LivingDeadnauts).ToList().ToHashSet();
		}
	}

	public void AddLivingDeadnaut(AgentGameModel dn) {
		// Checked before the add, so this throws at five even when dn is already living.
		if (this.LivingDeadnauts.Count == 5) {
			throw new Exception("Can't add living deadnaut, already have 5");
		}
		DeadDeadnauts.Remove(dn);
		LivingDeadnauts.Add(dn);
	}

	public void KillDeadnaut(AgentGameModel dn, bool checkLocation = true) {
		if (!LivingDeadnauts.Contains(dn)) {
			throw new Exception("Can't remove from living deadnauts, not in living set");
		}

		// Both checks come before any change, so a failed check leaves the sets as they were.
		if (DeadDeadnauts.Count == 5) {
			throw new Exception("Can't add dead deadnaut, already have 5");
		}

		LivingDeadnauts.Remove(dn);
		DeadDeadnauts.Add(dn);



		//Remove dead deadnaut from any active locations
		bool foundAndKilled = false;
		foreach (LocationGameModel loc in locations) {
			if (loc.Agents.ContainsKey(dn)) {
				// Any agent found in a location must be a DeadnautAgentGameModel, or this cast
				// throws.
				loc.Agents.Remove((DeadnautAgentGameModel)dn);
				foundAndKilled = true;
			}
		}

		// The sets have already changed by now, so this exception does not undo the kill; passing
		// false allows killing an agent that is not on any location.
		if (checkLocation && !foundAndKilled) {
			throw new Exception("Tried to kill " + dn.FullName + " but couldn't find " + dn.HimHerIt() + " on any location. ");
		}
	}

	public void ReviveDeadnaut(AgentGameModel dn) {
		if (!DeadDeadnauts.Contains(dn)) {
			throw new Exception("Can't revive deadnaut, not in dead set");
		}
		DeadDeadnauts.Remove(dn);
		this.AddLivingDeadnaut(dn);
	}

	public HashSet<AgentGameModel> BringOutTheDead() {
		// Returns the sector's own dead set, not a copy, so changes to it change the sector.
		return DeadDeadnauts;
	}

	public override void FromTemplate(ModelTemplate template) {
		SectorTemplate st = (SectorTemplate)template;
		this.templateID = st.id;
		this.templateName = st.name;
		this.templateDesc = st.desc;
	}
}
