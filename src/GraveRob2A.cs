/*
 * Closes the graveyard branch with the crew returning with artifacts. Two coin tosses pick the
 * card text, giving four variants, and a third toss picks one of two fixed log lines written by a
 * crew member other than the card author. Neither log line is given any format argument.
 */
using System.Text;
using System.Linq;

public class GraveRob2A : EventCardTemplate
{
	public GraveRob2A () : base()
	{
		// 1 day and 3 hours, using TimeSpan(days, hours, minutes, seconds, milliseconds).
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// First throws when the shuffled list is empty.
		var author = characters.First ();
		// author2 is unused; it is null when fewer than two crew besides the author are available.
		var author2 = characters.ElementAtOrDefault(1);

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("The crew brought some items back with them. "));
		} else {
			eventText.AppendLine (string.Format ("I ordered the crew to return, bringing back anything notable. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("We locked up the artifacts for now. "));
		} else {
			eventText.AppendLine (string.Format ("There's not much we can do here. We'll have to take them back to command to see if they can make sense of what might have happened. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			// The entry is dated twelve minutes after the card, inside a log opened at one minute.
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("I'm glad we're leaving. I'm not even sure why we brought that junk on board. At least they're locked up. "));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("It's hard to believe we're just going to leave. We have no idea what happened. Are all the ships like the one we saw? Surely it's worth investigating. "));
		}

		return baseEvent;
	}
}
