/*
 * Builds one character by moving its age through backstory phases while spending a fixed point
 * budget on attribute raises, situation preferences and backstory options, then saves it to the
 * roster. All methods read and change the one DeadnautInProgress object. The current phase is
 * never stored; it is worked out from the character's age on every call. Options are filed under
 * the phase they were picked in. EndCurrentPhase moves the age into the next phase, and
 * RemovePhase or RewindHistory takes those picks back and resets the age.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CharacterGenerator {
	/// <summary>
	/// Total budget. GetPointsRemaining subtracts every spend from it, and options with a negative
	/// cost add points back.
	/// </summary>
	private int startPoints = 34;
	private BackstoryManager backstoryTemplates;
	private RosterManager rosterManager;

	public int VAWGPointCost = 2;
	public int SituationPointCost = 1;

	public DeadnautAgentGameModel DeadnautInProgress;

	/// <summary>
	/// Starts a new character from the agent template and resets it to a blank slate.
	/// </summary>
	public CharacterGenerator() {
		backstoryTemplates = RootTemplateManager.Instance.backstory;
		rosterManager = RootTemplateManager.Instance.rosterManager;
		DeadnautAgentGameModel dn = new DeadnautAgentGameModel();
		dn.template = RootTemplateManager.Instance.agents.DeadnautTemplate;
		dn.GenerateBlankSlate();
		DeadnautInProgress  = dn;
	}

	/// <summary>
	/// Wraps a character that already exists, with no reset, so its age and selections carry on.
	/// </summary>
	public CharacterGenerator(DeadnautAgentGameModel existingDeadnaut) {
		backstoryTemplates = RootTemplateManager.Instance.backstory;
		rosterManager = RootTemplateManager.Instance.rosterManager;
		DeadnautInProgress = existingDeadnaut;
	}

	/// <summary>
	/// Picks the first phase whose range covers the age, with minAge inclusive and maxAge
	/// exclusive. For phases 0–5 and 5–10, age 5 falls in the second. Returns null if no phase
	/// covers the age.
	/// </summary>
	public BackstoryPhase GetCurrentPhase() {
		int currentAge = DeadnautInProgress.age;
		return backstoryTemplates.RegisteredPhases.Where(p => currentAge >= p.minAge && currentAge < p.maxAge).FirstOrDefault();
	}

	/// <summary>
	/// Worked example: VAWG values summing to 6 cost (6-4)*2 = 4; two non-neutral preferences cost
	/// 2; options in any phase costing 3 and -1 cost 2; this leaves 34-4-2-2 = 26.
	/// </summary>
	public int GetPointsRemaining() {

		//Take the total used in VAWG, ignore the first 4 points, multiply by cost
		int vawgCost = (DeadnautInProgress.VAWGBase.Values.Sum() - 4) * VAWGPointCost;

		//For each non-neutral situation selection, 1pt
		int situationCost = DeadnautInProgress.SituationPreference.Count( kvp => {return kvp.Value != -1;} ) * SituationPointCost;

		//For each option selected, their cost
		return startPoints - vawgCost - situationCost - DeadnautInProgress.BackstoryOptions.SelectMany( boList => {return boList.Value.Select( bo => {return bo.GetCost();});}).Sum();
	}

	/// <summary>
	/// Returns an empty string on success and an error message otherwise. The name is trimmed
	/// first, and the roster check ignores case and skips this character itself.
	/// </summary>
	public string SetFirstName(string name) {
		name = name.Trim();
		if( name.Length == 0 || string.IsNullOrEmpty(name)) {
			return "First name cannot be blank";
		}

		if(rosterManager.GetRoster().Any(dn => dn != DeadnautInProgress && dn.FirstName.ToLower() == name.ToLower())) {
			return "First name already taken";
		}
		DeadnautInProgress.FirstName = name;
		return string.Empty;
	}

	/// <summary>
	/// A blank second name is allowed. Only a non-blank name is checked against the roster.
	/// </summary>
	public string SetSecondName(string name) {
		name = name.Trim();
		if(name.Length > 0 && rosterManager.GetRoster().Any(dn => dn != DeadnautInProgress && dn.SecondName.ToLower() == name.ToLower())) {
			return "Second name already taken";
		}
		DeadnautInProgress.SecondName = name;
		return  string.Empty;
	}

	/// <summary>
	/// Returns false until the current phase has an options entry. Phases starting at age 0 or 5
	/// need nothing more. Every other phase needs at least one option whose exact runtime type is
	/// BackstoryTrainer, so a subclass does not count.
	/// </summary>
	public bool CanEndPhase() {
		List<BackstoryOption> boList;
		bool success = DeadnautInProgress.BackstoryOptions.TryGetValue(GetCurrentPhase(), out boList);
		if(!success) {
			return false;
		} else {
			if(GetCurrentPhase().minAge == 0) {
				return true;
			}
			if(GetCurrentPhase().minAge == 5) {
				return true;
			}
			return boList.Count( p => p.GetType() == typeof(BackstoryTrainer) ) > 0;
		}
	}

	/// <summary>
	/// Adds the phase's yearsAdded to the age, which moves the character into whichever phase
	/// covers the new age. Passing force skips the CanEndPhase check.
	/// </summary>
	public void EndCurrentPhase(bool force = false) {
		if(force || CanEndPhase()) {
			DeadnautInProgress.age  = DeadnautInProgress.age + GetCurrentPhase().yearsAdded;
		}
	}

	/// <summary>
	/// Gathers trainers, attribute adjustments, situation preference adjustments and flaws, in that
	/// order. It does not look at cost. With filterForDeadnaut it uses the IsAvailable overload
	/// that also takes the character; otherwise eligibility depends only on the phase.
	/// </summary>
	private List<BackstoryOption> GetAllOptionsForPhase(bool filterForDeadnaut = false) {
		BackstoryPhase current = GetCurrentPhase();
		    
	    List<BackstoryOption> rtn = new List<BackstoryOption>();

	    foreach(var a in backstoryTemplates.RegisteredTrainers) {
	    	bool available = false;
	    	if(filterForDeadnaut) {
	    		available =  a.IsAvailable( current, DeadnautInProgress );
	    	} else {
	    		available =  a.IsAvailable( current );
	    	}
	      	if(available) {
	        	rtn.Add(a);
	      	}
	    }

	    foreach(var a in backstoryTemplates.RegisteredAttribAdj) {
      		bool available = false;
      		if(filterForDeadnaut) {
      			available = a.IsAvailable( current, DeadnautInProgress );
      		} else {
      			available = a.IsAvailable( current );
      		}
      		if(available) {
        		rtn.Add(a);
      		}
    	}

	    foreach(var a in backstoryTemplates.RegisteredSitPrefAdj) {
	    	bool available = false;
	    	if(filterForDeadnaut) {
	    		available = a.IsAvailable( current, DeadnautInProgress );
	    	} else {
	    		available = a.IsAvailable( current );
	    	}
      		if(available) {
        		rtn.Add(a);
      		}
    	}

	    // Flaws give points back, so a character can take one to afford more training.
	    rtn.AddRange(backstoryTemplates.RegisteredFlaws.Where(a => filterForDeadnaut ? a.IsAvailable( current, DeadnautInProgress ) : a.IsAvailable( current )));

    	return rtn;
	}

	/// <summary>
	/// Options that suit this character in this phase and that fit within the points left now.
	/// </summary>
	public List<BackstoryOption> GetAvailableOptions() {
		int pointsAvailable = GetPointsRemaining();

		return GetAllOptionsForPhase(true).Where( bo => {return bo.GetCost() <= pointsAvailable;}).ToList();
	}

	/// <summary>
	/// Options that suit the phase but that the character can't take, either because they fail the
	/// character check or because they cost more than the points left.
	/// </summary>
	public List<BackstoryOption> GetUnavailableOptions() {
		int pointsAvailable = GetPointsRemaining();
		return GetAllOptionsForPhase().Where( bo => {return !bo.IsAvailable(GetCurrentPhase(), DeadnautInProgress) || bo.GetCost() > pointsAvailable;}).ToList();
	}

	/// <summary>
	/// Throws unless the option is available or force is set. The phase's list is created with its
	/// first option, and a duplicate is not prevented.
	/// </summary>
	public void AddOptionToCurrentPhase(BackstoryOption option, bool force = false) {
		BackstoryPhase current = GetCurrentPhase();
		if(!force && !option.IsAvailable(current, DeadnautInProgress)) {
			throw new Exception("Cannot add option, not available for this phase or Deadnaut. ");
		}
		if(!DeadnautInProgress.BackstoryOptions.ContainsKey(current)) {
			DeadnautInProgress.BackstoryOptions.Add(current, new List<BackstoryOption>());
		}
		DeadnautInProgress.BackstoryOptions[current].Add(option);
	}

	/// <summary>
	/// Every option other than a trainer undoes itself through its own RemoveBackstoryOption.
	/// </summary>
	public void RemoveOption(BackstoryOption option) {
		// A trainer can be taken in several phases; only the current phase gives it up.
		if(option is BackstoryTrainer) {
			GetSelectedOptions().Remove(option);
			return;
		}
		option.RemoveBackstoryOption(DeadnautInProgress);
	}

	//backs you up to before a given phase started, removing all history
	public void RemovePhase(BackstoryPhase phase) {
		//figure out what the phase beforehand was
		BackstoryPhase prevPhase = backstoryTemplates.RegisteredPhases.Where( ph => ph.minAge < phase.minAge ).OrderBy( ph => ph.minAge ).LastOrDefault();

		//if null, why?
		if(prevPhase == null) {
			return;
		}

		//remove all options for this current phase
		if( DeadnautInProgress.BackstoryOptions.ContainsKey(phase)) {
			// Iterates a copy, because RemoveOption can remove items from this same list.
			foreach(var item in DeadnautInProgress.BackstoryOptions[phase].ToList()) {
				RemoveOption(item);
			}
			DeadnautInProgress.BackstoryOptions.Remove(phase);
		}

		//set age to prev's age, after the removal above, which works on the current phase
		DeadnautInProgress.age = prevPhase.minAge;
	}

	/// <summary>
	/// Takes back the current phase's picks and moves the age to the start of the phase before it.
	/// </summary>
	public void RewindHistory() {
		RemovePhase( GetCurrentPhase());
	}


	/// <summary>
	/// Fails when the budget can't cover VAWGPointCost*amount. For example, 3 points left with
	/// amount 2 gives 3 &lt; 4, so it fails. A negative amount always passes this check. The new
	/// value must stay within the template's [min, max] for the attribute.
	/// </summary>
	public bool AdjustVAWG(AgentTemplate.Attributes attribute, int amount) {
		if(GetPointsRemaining() < (VAWGPointCost * amount)) {
			return false;
		}

		int[] minMax = DeadnautInProgress.template.MinMaxAttributes[attribute];
		int newVal = DeadnautInProgress.VAWGBase[attribute] + amount;
		if( newVal < minMax[0] || newVal > minMax[1]) {
			return false;
		}

		DeadnautInProgress.VAWGBase[attribute] = newVal;

		//eventually do this in an intelligence fashion where we look for situational flaws based on attributes, but for now, random!
		BackstoryOption opt = GetAvailableOptions().Random();
			// Adds the random option to the current phase directly, with no availability check and
			// no duplicate entry. The method returns true whether or not an option was found.
			if(opt != null ) {
			//bypassing censor here since there may be an available but unselected situation preference that gets removed
	  		BackstoryPhase current = GetCurrentPhase();
	  		if(!DeadnautInProgress.BackstoryOptions.ContainsKey(current)) {
	  			DeadnautInProgress.BackstoryOptions.Add(current, new List<BackstoryOption>());
	  		}
	  		if(!DeadnautInProgress.BackstoryOptions[current].Contains(opt)) {
	  			DeadnautInProgress.BackstoryOptions[current].Add(opt);
	  		}
	  	}

		return true;
	}

	/// <summary>
	/// At least one point must remain, even when a preference that is already set is changed. After
	/// setting the value, the first affordable situation adjustment is added to the current phase.
	/// </summary>
	public bool ApplySituationPreference(AgentManager.SituationFactors sitFactor, int val) {
		if(GetPointsRemaining() < SituationPointCost) {
			return false;
		}

		DeadnautInProgress.SituationPreference[sitFactor] = val;
		UnityEngine.Debug.Log("Setting situation factor: " + sitFactor + " to " + val);

		BackstoryOption opt = GetAvailableOptions().FirstOrDefault( bo => bo is BackstorySituationAdjustment);
		if(opt != null ) {
			//bypassing censor here since there may be an available but unselected situation preference that gets removed
	  		BackstoryPhase current = GetCurrentPhase();
	  		if(!DeadnautInProgress.BackstoryOptions.ContainsKey(current)) {
	  			DeadnautInProgress.BackstoryOptions.Add(current, new List<BackstoryOption>());
	  		}
	  		if(!DeadnautInProgress.BackstoryOptions[current].Contains(opt)) {
	  			DeadnautInProgress.BackstoryOptions[current].Add(opt);
	  		}
	  	}

		return true;
	}

	/// <summary>
	/// -1 is the neutral value that GetPointsRemaining does not charge for.
	/// </summary>
	public bool ResetSituationPreference(AgentManager.SituationFactors sitFactor) {
		DeadnautInProgress.SituationPreference[sitFactor] = -1;
		return true;
	}

	public bool HasUniqueName() {
		return rosterManager.IsUniqueName(DeadnautInProgress);
	}

	/// <summary>
	/// Adds the character to the roster the first time and updates its roster entry after that.
	/// </summary>
	public void SaveToRoster() {
		if( !rosterManager.GetRoster().Contains( DeadnautInProgress ))  {
			rosterManager.AssignToRoster( DeadnautInProgress, true );
		} else {
			UpdateRosteredDN();	
		}
	}

	public void UpdateRosteredDN() {
		rosterManager.UpdateRosteredDN( DeadnautInProgress );
	}

	public void DeleteFromRoster() {
		rosterManager.DeleteFromRoster(DeadnautInProgress);
	}

	/// <summary>
	/// Returns the stored list itself, so changes made by a caller, as RemoveOption does, change
	/// the character. A fresh empty list is returned when no phase or no entry exists.
	/// </summary>
	public List<BackstoryOption> GetSelectedOptions() {

		BackstoryPhase current = GetCurrentPhase();
		if(current == null) {
			return new List<BackstoryOption>();
		}
		if(DeadnautInProgress.BackstoryOptions.ContainsKey(current)) {
	  		return DeadnautInProgress.BackstoryOptions[current];
	  	} else {
	  		return new List<BackstoryOption>();
	  	}
	}

	public List<BackstoryOption> GetAllOptions() {
		return GetAllOptionsForPhase();
	}

	/// <summary>
	/// Uses `is`, so a subclass of T also matches. Returns null when the current phase has no
	/// entry.
	/// </summary>
	public BackstoryOption GetOptionOfTypeInCurrentPhase<T>() where T : BackstoryOption {
		BackstoryPhase current = GetCurrentPhase();
	  	if(DeadnautInProgress.BackstoryOptions.ContainsKey(current)) {
	  		return DeadnautInProgress.BackstoryOptions[current].FirstOrDefault( x => x is T );
	  	} else {
	  		return null;
	  	}
	}

	public List<BackstoryFlaw> GetAssignedFlaws() {
		return DeadnautInProgress.Flaws;
	}
	
	public List<BackstoryRelMod> GetAssignedRelMods() {
		return DeadnautInProgress.RelationshipMods;
	}


	/// <summary>
	/// Clears the cache before reading, so the bonuses are not left over from earlier selections.
	/// </summary>
	public Dictionary<BackstorySkill, int> GetSkillBonuses() {
		DeadnautInProgress.InvalidateSkillBonusCache();
	  	return DeadnautInProgress.SkillBonuses;
	}

	public void AssignPortraitFilename(string filename) {
		DeadnautInProgress.PortraitFileName = filename;
	}

	public string GetPortraitFilename() {
		return DeadnautInProgress.PortraitFileName;
	}

	/// <summary>
	/// Keeps affordable trainers that have at least one skill. It ranks them highest first by the
	/// mean cosine similarity between the character's VAWG values and each skill's VAWG bonuses.
	/// </summary>
	public List<BackstoryTrainer> GetTrainersOrderedByVAWGMatch() {
		Dictionary<AgentTemplate.Attributes, int> dnVAWG = DeadnautInProgress.VAWGBase;

		return GetAvailableOptions().Where( o => o is BackstoryTrainer).Select( o => new { o, t = (BackstoryTrainer)o }).Where( a => a.t.Skills.Count > 0).OrderByDescending(a => a.t.Skills.Average( s => NumericUtilities.CosineSimilarity<AgentTemplate.Attributes>(dnVAWG, s.VAWGBonuses))).Select( a => a.t).ToList();
	}

	/// <summary>
	/// Returns one random affordable option with a negative cost, or null if there is none.
	/// </summary>
	public BackstoryOption ChooseRandomNegativeTrait() {
		var rtn = GetAvailableOptions().Where( bo => bo.GetCost() < 0 ).Shuffle().ToList();
		if(rtn.Any()) {
			return rtn.First();
		}
		return null;
	}

	/// <summary>
	/// Applies the random negative traits to score. Original intent was to ensure you ended with 0 point to spend in order to maximize resulting AI performance
	/// </summary>
	/// <returns><c>true</c>, if the points remaining reach pointsNeeded, <c>false</c> otherwise</returns>
	public bool ApplyRandomNegativeTraitsToScore(int pointsNeeded) {
		// The list is taken once and shuffled. Each flaw added raises the points left. For
		// example, with 2 left, 5 needed and two -2 flaws, the points go 2 → 4 → 6, so the result
		// is true. The final check reports false if the flaws run out first.
		var availableTreats = GetAvailableOptions().Where( bo => bo.GetCost() < 0 ).Shuffle().ToList();
		foreach( BackstoryOption bo in availableTreats) {
			if(GetPointsRemaining() >= pointsNeeded) {
				break;
			}

			AddOptionToCurrentPhase(bo);
		}
		if(GetPointsRemaining() >= pointsNeeded) {
			return true;
		}
		return false;
	}
}
