/*
 * Reports the away team hearing or seeing things on the station. Three coin tosses assemble the
 * card text from paired sentences, and a crew member other than the card author logs one of two
 * first-person lines. The card text and the log are chosen independently, so a log about seeing
 * someone can accompany a card about hearing things.
 */
using System.Text;
using System.Linq;

public class GraveRob1BA : EventCardTemplate
{
	public GraveRob1BA () : base()
	{
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// Takes the first entry of the shuffled list, which excludes baseEvent.Author; an empty
		// list makes First throw.
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("Initial reports from the away team are disturbing. "));
		} else {
			eventText.AppendLine (string.Format ("The away team has reported something odd. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("The location is silent and there's no atmosphere, yet they're certain they're hearing things. "));
		} else {
			eventText.AppendLine (string.Format ("The descriptions are vague, but they seem to be seeing things. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("However, their suit sensors aren't picking up anything out of the ordinary. We'll run a full scan when they get back. "));
		} else {
			eventText.AppendLine (string.Format ("If true, then their suits should have recorded something. If not, then we may be dealing with something even more peculiar. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			// The entry time is twelve minutes past the card date, eleven minutes after the log
			// was opened.
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("I'm part of the away mission. I can't believe I'm saying this, but I just saw someone. The suit glitched out - the station's security system might still be interfering. "));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("I'm hearing things, I know it. But I can't get a recording. What is this place? "));
		}

		return baseEvent;
	}
}
