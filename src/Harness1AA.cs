/*
 * Follows the first experiments on the statues. Two coin tosses choose the card's sentences,
 * giving four combinations, and a third picks one of two fixed log lines written by a crew member
 * other than the card author. Unlike Harness1A, no power or security values are changed here.
 */
using System.Text;
using System.Linq;

public class Harness1AA : EventCardTemplate
{
	public Harness1AA () : base()
	{
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// At least one other available crew member is required; First throws otherwise.
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("So far, we've not had any success with the statues. I'm relieved, in a way. "));
		} else {
			eventText.AppendLine (string.Format ("As expected, we detected a faint signal from the statues. It won't leave the ship, so we should be safe. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("But the research team seems to be spooked by something. Might be time for a rotation. "));
		} else {
			eventText.AppendLine (string.Format ("But we'll need to complete all our tests. Hopefully we'll have something we can send back to Command. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			// The entry is stamped twelve minutes after the card date, in a log opened at one
			// minute.
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("I can't put my finger on it. It's like the shadows are getting darker. "));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("The first round of experiments are over, but I can't shake the feeling that someone's watching us. Not the statues, something else. Something far away. "));
		}

		return baseEvent;
	}
}
