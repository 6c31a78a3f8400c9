/*
 * Builds the alternative follow-up card in which the portal is unstable, damaging the ship, and
 * must be removed. A witness other than the author, if one is available, tries either a shrinking
 * barrier or a charge at the portal's centre, chosen by a coin toss. Both attempts fail in the
 * text, and the same toss chooses the witness's crew-log entry, opened three minutes after the
 * card and stamped at twenty.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class WH1BB : EventCardTemplate{

	public WH1BB(){
		TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
	}
	public override EventCard GenerateEvent (Mission mission, EventCard predecessorEvent){
		EventCard newEventCard = new EventCard (mission, this, predecessorEvent);

		var EventCardText = new StringBuilder ();
		// Picks as in WH1B; Last() throws if every partition is InAccessible.
		var smallestPartition = mission.Location.Partitions.Where (p=>!p.InAccessible).OrderByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM).Last ();
		// Only the opening phrase varies, among three choices.
		EventCardText.Append (string.Format ("The portal is enormous. {0} suggest the portal is highly unstable and is starting to cause {1}. Security {2}. ", new string[]{"Initial investigations", "Preliminary analysis", "Early reports"}.Random (),  new string[]{"structural damage"}.Random (), new string[]{"is reporting heavy signal activity"}.Random ()));
		EventCardText.AppendLine (string.Format ("The portal is clearly a threat. Ideally, we'd want to know more about it, but we need to get it off the ship now. ", smallestPartition.FullName));
	
		var witness = mission.Location.CrewAvailable.Where(c=>c != newEventCard.Author).Random() ?? newEventCard.Author;
		// True selects the barrier attempt and false the charge, in both the card text and the
		// log.
		var throwBarrier = Coin.Toss ();
		if (throwBarrier) {
			// The pronoun fills three slots: title-cased where it starts a sentence, lower case in
			// the middle.
			EventCardText.AppendLine (string.Format ("{0} suggested throwing a barrier around the portal. {1} says {2} can then reduce the field which will close the portal. {3} assumed incorrectly. The moment the barrier went up, the portal closed and reopened somewhere else. ", witness.SecondNameAndRank, witness.HeSheIt().StringToTitleCase(), witness.HeSheIt(), witness.HeSheIt().StringToTitleCase()));


		} else {
			EventCardText.AppendLine (string.Format ("{0} set a small, but energetic charge at the centre of the portal. Before discharging, the explosive quickly recalibrate itself to counter the portal's particular energy signature. But it didn't get a chance - it disappeared into the portal and vanished from our sensors. ", witness.SecondNameAndRank));

		} 

		EventCardText.AppendLine (string.Format ("Even though the portal still stands, we now know we're dealing with some kind of wormhole. ", smallestPartition.FullName));


		newEventCard.EventCardText = EventCardText.ToString ();

		var logEntry = witness.OpenCrewLog (newEventCard.Date.AddMinutes (3d));
		if (throwBarrier) {
			// The author object is formatted directly here, so its own string conversion supplies
			// the name; the title-cased pronoun starts the next sentence.
			logEntry.LoadLogEvent (newEventCard.Date.AddMinutes (20d),
			                       string.Format ("{0} wasn't looking for answers. {1} was looking to destroy it. I suggested throwing a barrier around it, and then gradually reducing its size until it vanished. All it did was reappear next to it. ", newEventCard.Author, newEventCard.Author.HeSheIt().StringToTitleCase()));
		} else {
			logEntry.LoadLogEvent (newEventCard.Date.AddMinutes (20d),
			                       string.Format ("{0} wasn't looking for answers. {1} was looking to destroy it. I hung a small charge over the centre of the portal. It was supposed to counter the portal's energy signature, but it was swallowed up to quickly. ", newEventCard.Author, newEventCard.Author.HeSheIt().StringToTitleCase()));
		}

		return newEventCard;

	}
}
