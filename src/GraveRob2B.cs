/*
 * Reports the bodies found on the station and the order to gather samples. Three coin tosses
 * choose the opening sentences, eight combinations in all, and a fixed fourth sentence is always
 * appended last. No crew log is written here, only the card text.
 */
using System.Text;
using System.Linq;

public class GraveRob2B : EventCardTemplate
{
	public GraveRob2B () : base()
	{
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// Another available crew member is still required, since First throws on an empty list.
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("The away team delivered some terrible news. "));
		} else {
			eventText.AppendLine (string.Format ("We now have some indication of what happened. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("They discovered bodies. Too many to count. "));
		} else {
			eventText.AppendLine (string.Format ("There were corpses, floating, in various stages of decomposition. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("They were slaughtered, then presumably placed here. That doesn't explain why the rest of the place is untouched. "));
		} else {
			eventText.AppendLine (string.Format ("It doesn't sound like a struggle took place. Perhaps it was a some kind of epidemic ran through the station. "));
		}

		// This line is appended outside any toss, so every variant ends with this order.
		eventText.AppendLine (string.Format ("I ordered the team to take samples, items, or anything else that can help figure out what happened. "));

		baseEvent.EventCardText = eventText.ToString ();

		return baseEvent;
	}
}
