/*
 * Ends the station story as the ship leaves, producing card text only. Two tosses each choose one
 * of two sentences. A third toss either adds a closing personal note or adds nothing, so the text
 * has two or three lines across eight variants.
 */
using System.Text;
using System.Linq;

public class GraveRob3 : EventCardTemplate
{
	public GraveRob3 () : base()
	{
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("We're glad to finally leave this place. "));
		} else {
			eventText.AppendLine (string.Format ("The crew was getting restless the longer we stayed, so it's a relief to get moving again. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("We've secured anything of interest. I'd like to investigate them personally, but it's best that we get them back to Command untouched. "));
		} else {
			eventText.AppendLine (string.Format ("I'm not sure how to explain any of this to Command. "));
		}

		// There is no else branch: on a false toss the card ends after the second sentence.
		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("On a personal note, I've not been able to sleep since the away team came back. I'm looking forward to some time off. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		return baseEvent;
	}
}
