/*
 * Builds an event card in which a portal opens and stays open in one accessible partition, a
 * witness reacts, and an assistant gathers a team. A coin toss decides whether the witness sealed
 * the door or fled, and that choice sets both the card text and the wording of two crew-log
 * entries. A separate draw decides whether DOOR_LOCKS is raised or extra sentinels are only
 * mentioned. The card text is stored before any crew log is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class WH1B : EventCardTemplate{

	public WH1B(){
		// Days, hours, minutes, seconds, milliseconds: TimeToAdd is one hour.
		TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
	}
	public override EventCard GenerateEvent (Mission mission, EventCard predecessorEvent){
		EventCard newEventCard = new EventCard (mission, this, predecessorEvent);

		var EventCardText = new StringBuilder ();
		// SMALL partitions sort first, then MEDIUM, then the rest, keeping source order within
		// each group. Last() therefore returns the last partition of neither form if one exists,
		// else the last MEDIUM, else the last SMALL, and throws when no partition is accessible.
		var smallestPartition = mission.Location.Partitions.Where (p=>!p.InAccessible).OrderByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM).Last ();
		EventCardText.Append (string.Format ("I spoke too soon. A large portal has opened in {0}. This one is different: it's sticking around. ", smallestPartition.FullName));
		// The witness is another available crew member; with none, the author stands in.
		var witness = mission.Location.CrewAvailable.Where(c=>c != newEventCard.Author).Random() ?? newEventCard.Author;
		// True means the witness fled; the same flag picks the crew-log wording further down.
		var openDoor = Coin.Toss ();
		if (!openDoor) {
			EventCardText.Append (string.Format ("{0} did the sensible thing and sealed the door. ", witness.SecondNameAndRank));
		} else {
			EventCardText.Append (string.Format ("{0} was spooked and rushed out into the corridor. Hard to blame {1}. ", witness.SecondNameAndRank, witness.HimHerIt ()));
		
		}

		// Integer Range excludes its upper bound, so this is 0 or 1 and boostPower is true half
		// the time.
		var boostPower = (UnityEngine.Random.Range (0,2) == 0) ? true : false;
		// Excluding the author and the witness keeps the assistant a third person, which the log
		// texts below rely on; failing a subordinate, any other available crew member, else the
		// author, leads the team.
		var assistant = newEventCard.Author.GetSubordinates(true).Except(new HashSet<AlienAgentGameModel>{newEventCard.Author, witness}).Random()
			?? mission.Location.CrewAvailable.Where(c => c != newEventCard.Author && c != witness).Random()
			?? newEventCard.Author;
	
		EventCardText.AppendLine (string.Format ("{0} is assembling a team to go and take a look. In the meantime {1}. ", assistant.SecondNameAndRank, 
		                                         (boostPower) ? "I've boosted power to the bulkheads" : "I've deployed a few more sentinels around the ship"));

		if (boostPower) {
			// The requested DOOR_LOCKS value is twice the current one, so 30 asks for 60; 20 and
			// 80 are passed as given.
			var oldvalue = mission.Location.SecurityFactors [PlacesTemplateManager.SecurityFactors.DOOR_LOCKS];
			mission.Location.SecurityFactors.AdjustValuesProportionally (PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, oldvalue * 2, 20, 80);
		}

		newEventCard.EventCardText = EventCardText.ToString ();

		// Both logs open at the card's date plus two minutes; the witness entry is stamped at plus
		// 20 and the assistant's at plus 30.
		if (openDoor) {
			var openDoorLog = witness.OpenCrewLog (newEventCard.Date.AddMinutes (2d));
			openDoorLog.LoadLogEvent (newEventCard.Date.AddMinutes (20d),
			                         string.Format ("I was the first person to see a fully formed portal. I didn't take time to seal the door - I just ran out and reported it. ", smallestPartition.FullName));

			var assistantLog = assistant.OpenCrewLog (newEventCard.Date.AddMinutes (2d));
			assistantLog.LoadLogEvent (newEventCard.Date.AddMinutes (30d),
			                         string.Format ("Heading to {0} to investigate the portal. It would have helped if {1} had the foresight to seal the door. ", smallestPartition.FullName,witness.SecondNameAndRank));
		
		} else {
			var openDoorLog = witness.OpenCrewLog (newEventCard.Date.AddMinutes (2d));

			openDoorLog.LoadLogEvent (newEventCard.Date.AddMinutes (20d),
			                         string.Format ("Looks like I was the first person to see a fully formed portal. I sealed the door to {0}. ", smallestPartition.FullName));
			var assistantLog = assistant.OpenCrewLog (newEventCard.Date.AddMinutes (2d));
			assistantLog.LoadLogEvent (newEventCard.Date.AddMinutes (30d),
			                         string.Format ("Heading to the {0} to investigate the portal. Thankfully, {1} had the foresight to seal the door. ", smallestPartition.FullName, witness.SecondNameAndRank));
		
		}
		return newEventCard;

	}
}
