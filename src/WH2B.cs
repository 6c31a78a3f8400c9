/*
 * Builds a card, with TimeToAdd of one hour twenty minutes, in which two crew members other than
 * the author are killed by something from the portal, and both are marked dead. A further crew
 * member, or the author if none is available, records the rumour in a crew log opened two minutes
 * after the card.
 */
using System;
using System.Linq;
using System.Text;

public class WH2B : EventCardTemplate{

	public WH2B(){
		TimeToAdd = new TimeSpan(0, 1, 20, 0, 0);
	}
	public override EventCard GenerateEvent (Mission mission, EventCard predecessorEvent){
		EventCard newEventCard = new EventCard (mission, this, predecessorEvent);
		
		var EventCardText = new StringBuilder ();

		// ToList fixes the shuffled order, so each First() and Last() below sees the same pair.
		// With one candidate, both are that person; with none, First() throws.
		var witnesses = mission.Location.CrewAvailable.Where (c => c != newEventCard.Author).Shuffle ().ToList ().Take (2);
		EventCardText.Append (string.Format ("{0} and {1} were monitoring the portal when something first came through. Neither of them survived. We discovered {2}'s body sometime later, while {3} is missing. We believe {4} was taken through the portal. ", witnesses.First ().SecondNameAndRank, witnesses.Last ().SecondNameAndRank, witnesses.First ().SecondNameAndRank, witnesses.Last ().SecondNameAndRank, witnesses.Last ().HeSheIt()));
		witnesses.First ().IsDead = true;
		witnesses.Last ().IsDead = true;
		EventCardText.AppendLine ("We've no idea what just happened, except that our internal security systems have detected another lifeform on board the ship. ");

		newEventCard.EventCardText = EventCardText.ToString ();

		var assistant = mission.Location.CrewAvailable.Where(c=>c != newEventCard.Author).Random () ?? newEventCard.Author;
		
		var crewlogitem = assistant.OpenCrewLog(newEventCard.Date.AddMinutes(2d));
		crewlogitem.LoadLogEvent(newEventCard.Date.AddMinutes(20d), 
		                         string.Format("There's a rumour going around that {0} and {1} were attacked by something that came through the portal. ", witnesses.First().SecondNameAndRank, witnesses.Last().SecondNameAndRank));
		return newEventCard;
		
	}
}
