/*
 * Opens an alternative branch in which the signal leads to an abandoned station rather than a
 * debris field. Three coin tosses pick the card's sentences, for eight possible texts. A fourth
 * toss chooses which of two lines a crew member other than the card author writes in their log.
 */
using System.Text;
using System.Linq;

public class GraveRob1B : EventCardTemplate
{
	public GraveRob1B () : base()
	{
		// Unlike the other templates in these files, TimeToAdd here is 2 days and 3 hours.
		TimeToAdd = new System.TimeSpan (2, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// First throws when the filtered crew list is empty, so another crew member must be
		// available.
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("We pinpointed the source to a long abandoned starbase. "));
		} else {
			eventText.AppendLine (string.Format ("The signal led us to a lifeless mining colony. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("We don't know who built it, or when. "));
		} else {
			eventText.AppendLine (string.Format ("This is a well-travelled sector. It's remarkable that we're the first to discover it. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("It appears to be structurally solid. I'll send an away team to explore it. "));
		} else {
			eventText.AppendLine (string.Format ("There's no atmosphere inside, so it's unsurprising that we haven't detected any lifeforms. It appears safe enough for an away team to investigate. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			// The log opens at the card date plus one minute and takes an entry at plus twelve
			// minutes.
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("Why is it such a mystery? It's been here for years, maybe centuries. It's probably just a malfunctioning comm system. "));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("If this has been here for years, why have we just discovered it now? "));
		}

		return baseEvent;
	}
}
