/*
 * Describes the station as pristine and the away team as uneasy. Three coin tosses choose the card
 * sentences. Then one area name is drawn, and a coin toss chooses which log line uses it. The log
 * is written by a crew member other than the card author.
 */
using System.Text;
using System.Linq;

public class GraveRob1BB : EventCardTemplate
{
	public GraveRob1BB () : base()
	{
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// Throws through First if no other crew member is available.
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("The away team haven't reported anything unusual so far. "));
		} else {
			eventText.AppendLine (string.Format ("The location appears to be completely untouched. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("Whoever lived here left the place in a pristine condition. "));
		} else {
			eventText.AppendLine (string.Format ("Either they spent years cleaning the place before abandoning it, or there's some kind of caretaker. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("Despite that, the team seem eager to leave. "));
		} else {
			eventText.AppendLine (string.Format ("The team are sounding tired, almost sad. I'll pull them out shortly. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		// The area is drawn once, before the branch, so whichever log line is chosen receives the
		// same value from the four names.
		var area = NumericUtilities.Random (new string[] {"morgue", "dining hall", "living quarters", "warehouse" });

		if (Coin.Toss ()) {		
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			// The log is opened at plus one minute, and the entry is stamped at plus twelve
			// minutes from the card date.
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("We're heading down to the {0}, then we're out of here. There's something sinister about this place. ", area));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("Our last stop is the {0}. Maybe it'll shed some light on what happened. ", area));
		}

		return baseEvent;
	}
}
