/*
 * Produces the opening card of a ship-graveyard sequence: a new EventCard tied to the predecessor,
 * three narrative sentences each chosen by a Coin.Toss, and one crew log entry written by a crew
 * member other than the card's author. Three tosses give eight possible card texts, and a fourth
 * toss picks the log line.
 */
using System.Text;
using System.Linq;

public class GraveRob1A : EventCardTemplate
{
	public GraveRob1A () : base()
	{
		// TimeSpan(1, 3, 0, 0, 0) is 1 day and 3 hours, in the order days, hours, minutes,
		// seconds, milliseconds.
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		// First throws InvalidOperationException when no crew member besides the card's author is
		// available.
		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("We've arrived at a ship graveyard. ", author.SecondNameAndRank));
		} else {
			eventText.AppendLine (string.Format ("We followed the signal to what looks like a vast debris field. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("I can only assume a large battle took place here. "));
		} else {
			eventText.AppendLine (string.Format ("Some kind of catastrophic event must have occurred. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("The place appears completely dead. There's a single ship - the source of the signal - that looks mostly in tact. "));
		} else {
			eventText.AppendLine (string.Format ("Once we pinpoint the source of the signal, we'll send a team to investigate it. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			// The log opens one minute after the card date, and the entry is stamped at twelve
			// minutes, after that opening.
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("This place is a mystery. It's not on any file. There could be anything on those ghost ships. "));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("{0} wants to investigate one of the hulks. I guess it's the only way to find out what happened. ", baseEvent.Author.SecondNameAndRank));
		}

		return baseEvent;
	}
}
