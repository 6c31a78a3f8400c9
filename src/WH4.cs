/*
 * Builds the ship's closing card and moves the location into its final state. Each crew member
 * gets a crew log if lacking one, and a corpse placement is attempted for them. Then ten
 * sentinels, five spawners and five generated enemies of the FinalEnemyTemplate are added, and two
 * randomly chosen power factors are adjusted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


public class WH4 : EventCardTemplate{

	public WH4(){
		TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
	}
	public override EventCard GenerateEvent (Mission mission, EventCard predecessorEvent){
		EventCard newEventCard = new EventCard (mission, this, predecessorEvent);

		var EventCardText = new StringBuilder ();
		var smallestPartition = mission.Location.Partitions.Where (p=>!p.InAccessible).OrderByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM).ToList ();
		EventCardText.Append (string.Format ("This is the final log entry of The {0}. The crew is either dead or missing. Some managed to get into escape pods, but it seems they weren't safe from the portals - some of the pods just crumpled and vanished. Perhaps some will survive. ", mission.Location.Name.StringToTitleCase ()));
		EventCardText.AppendLine (string.Format ("I've put out a distress signal to anyone in range, ordering them to stay away. This is {0} signing off. ", newEventCard.Author.FullNameAndRank));

		newEventCard.EventCardText = EventCardText.ToString ();

		// Candidates are artifacts that carry neither a crew log nor a corpse, are not doors and
		// have no hackable states, in shuffled order so each Dequeue takes a random one.
		var corpsesPlaceholders = new Queue<ArtifactGameModel> (mission.Location.ArtifactPositions.Values.Where (a => a.HasComponentProperty(typeof(CrewLogProperty))==false && a.HasComponentProperty(typeof(CorpseProperty))==false && a.Profile!= ArtifactTemplateManager.FurnitureProfiles.DOOR && !a.GetHackableStates().Any()).Shuffle().ToList());
		foreach (var crew in mission.Location.Crew) {
			var cor = true;
			
			if (crew.CrewLog == null) {
				crew.OpenCrewLog (newEventCard.Date.AddMinutes (2d));	

				
			}
			// A failed placement is only logged; the loop goes on with the next crew member.
			if (!MissionBuilder.PlaceCorpse (mission.Location, crew, cor)) {
				Debug.Log ("Failed to place a corpse");
			}
			//we use the placeholders for the 'back burner' crew members who are put in the game model directly
			if (cor == false && corpsesPlaceholders.Any()) {
				if (crew.CrewLog == null) {
					crew.OpenCrewLog (newEventCard.Date.AddMinutes (2d));	
					
				}
				crew.CrewLog.AttachToArtifact (corpsesPlaceholders.Dequeue());
			}
		}


		for (int i = 0; i < 10; i++) {
			MissionBuilder.PlaceSentinel (mission.Location);
		}
		// The same template feeds every spawner and generated enemy added below.
		var spawnerTemplate = EntityManager.GetSingleEntityOfType<DomainGameEntity> ().GetGameModel<DomainGameModel> ().FinalEnemyTemplate;

		for (int i = 0; i < 5; i++) {
			MissionBuilder.AddSpawner (mission.Location, spawnerTemplate);
		}
		for (int i = 0; i < 5; i++) {
			MissionBuilder.AddGeneratedEnemy (spawnerTemplate, mission.Location);
		}
		// The keys are distinct and shuffled, so two different factors are adjusted, one by 20 and
		// one by -10; fewer than two keys makes powerfactors[1] throw.
		var powerfactors = mission.Location.PowerFactors.Keys.Shuffle ().ToList ();
		MissionBuilder.AdjustPower (mission.Location, powerfactors.First(), 20);
		MissionBuilder.AdjustPower (mission.Location, powerfactors[1], -10);
					
		return newEventCard;
	}





}
