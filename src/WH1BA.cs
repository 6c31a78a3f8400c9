/*
 * Builds a follow-up card for a large, stable portal, with TimeToAdd set to one hour. A coin toss
 * picks what the witness tried: a barrier that made the portal reappear elsewhere, or a drone that
 * sent data before being destroyed. The same result picks the matching entry in the witness's crew
 * log, which names the card's author.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class WH1BA : EventCardTemplate{

	public WH1BA(){
		TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
	}
	public override EventCard GenerateEvent (Mission mission, EventCard predecessorEvent){
		EventCard newEventCard = new EventCard (mission, this, predecessorEvent);

		var EventCardText = new StringBuilder ();
		// Same ordering as in WH1B: Last() yields a partition of neither SMALL nor MEDIUM form
		// when one exists, and throws if none is accessible.
		var smallestPartition = mission.Location.Partitions.Where (p=>!p.InAccessible).OrderByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM).Last ();
		// Only the first placeholder varies, among three openings; the one-element arrays offer a
		// single phrase each.
		EventCardText.Append (string.Format ("The portal is enormous. {0} suggest it is stable and isn't causing any {1}. Security {2}, but nothing like what we detected earlier. ", new string[]{"Initial investigations", "Preliminary analysis", "Early reports"}.Random (),  new string[]{"hull damage"}.Random (), new string[]{"is reporting the odd signal"}.Random ()));


		EventCardText.AppendLine (string.Format ("While the portal is clearly a potential threat, we need to know more about it. ", smallestPartition.FullName));
		// With no other available crew member, the author becomes the witness.
		var witness = mission.Location.CrewAvailable.Where(c=>c != newEventCard.Author).Random() ?? newEventCard.Author;
		var throwBarrier = Coin.Toss ();
		if (throwBarrier) {
			// HeSheIt is title-cased because it starts a sentence both times.
			EventCardText.AppendLine (string.Format ("{0} suggested throwing a barrier around it. {1} says it'll allow us to study it, and should stop anything going in or out. {2} assumed incorrectly. The moment the barrier went up, the portal closed and reopened somewhere else. ", witness.SecondNameAndRank, witness.HeSheIt().StringToTitleCase(), witness.HeSheIt().StringToTitleCase()));

	
		} else {
			EventCardText.AppendLine (string.Format ("{0} sent a small drone inside. It disappeared from our sensors, but it was still sending data to us. A few moments later, it was destroyed. ", witness.SecondNameAndRank));
		}

		EventCardText.AppendLine (string.Format ("From the little information we received, it seems clear that the is a wormhole leading somewhere very distant. ", smallestPartition.FullName));


		newEventCard.EventCardText = EventCardText.ToString ();

		// The log opens three minutes after the card, before the branch, and both entries are
		// stamped at twenty minutes.
		var logEntry = witness.OpenCrewLog (newEventCard.Date.AddMinutes (3d));
		if (throwBarrier) {
			logEntry.LoadLogEvent (newEventCard.Date.AddMinutes (20d),
			                       string.Format ("{0} was looking for answers. I suggested throwing a barrier around the portal, which should have kept it steady. But the portal just reappeared next to it. ", newEventCard.Author.SecondNameAndRank));
		} else {
			logEntry.LoadLogEvent (newEventCard.Date.AddMinutes (20d),
			                       string.Format ("{0} was looking for answers. I suggested sending through a probe. It must have popped up on the other side of the galaxy. Whatever happened, it didn't last long. ", newEventCard.Author.SecondNameAndRank));
		}

		return newEventCard;

	}
}
