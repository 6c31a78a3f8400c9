/*
 * Continues the graveyard story aboard a derelict ship. Two coin-tossed sentences form the card
 * text, and a crew member other than the card author logs a line that names a ship area. There are
 * four possible card texts, and each log branch draws its own area from the same four names.
 */
using System.Text;
using System.Linq;

public class GraveRob1AA : EventCardTemplate
{
	public GraveRob1AA () : base()
	{
		// TimeToAdd is 1 day and 3 hours.
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// At least one available crew member besides the card author is needed, or First throws.
		var author = characters.First ();
		// author2 is never used here, and is null unless at least two crew
		// besides the author are available.
		var author2 = characters.ElementAtOrDefault(1);

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("The team has been away for a few hours. ", author.SecondNameAndRank));
		} else {
			eventText.AppendLine (string.Format ("The exploration team has just arrived on the ghost ship. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("The result, to put it bluntly, is carnage. "));
		} else {
			eventText.AppendLine (string.Format ("Some kind of brutal fight must have taken place, according to the initial reports. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			// The area name fills {0} in the log sentence and is drawn by NumericUtilities.Random
			// from bridge, archives, vault and cargo hold.
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("This is my first log from on board the ghost ship. I've never seen such a thing. It was some kind of massacre. Once we get into the {0}, we're out of here. ", NumericUtilities.Random (new string[] {"bridge", "archives", "vault", "cargo hold" })));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("I don't like this at all. It's not the carnage, but the fact that the entire place is falling apart, except for the {0}. ", NumericUtilities.Random (new string[] {"bridge", "archives", "vault", "cargo hold" })));
		}

		return baseEvent;
	}
}
