/*
 * Opens the artifact-research sequence. Three coin tosses build the card's three sentences about
 * Command's totem research, and a crew member other than the card author writes one of two log
 * lines. The second log line names baseEvent.Author through SecondNameAndRank, so the card author
 * appears in another character's log.
 */
using System.Text;
using System.Linq;

public class Harness0 : EventCardTemplate
{
	public Harness0 () : base()
	{
		// 1 day and 3 hours.
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		// First throws if the filtered, shuffled crew list is empty.
		var author = characters.First ();

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("Command has been researching some old artifacts. ", author.SecondNameAndRank));
		} else {
			eventText.AppendLine (string.Format ("Our work goes back millions of years. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("Archaeologists first discovered the totems a century ago, but Command has taken the research even further. "));
		} else {
			eventText.AppendLine (string.Format ("Not much was known about the totems, until now. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("These artifacts could point to a new source of power. "));
		} else {
			eventText.AppendLine (string.Format ("It's up to us to run through the final phase of experiments to try and discover their secrets. "));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			// The log is opened one minute after the card date, and the entry is dated twelve
			// minutes after it.
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("We're investigating statues? I thought this was some kind of military project. "));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("I don't know what {0} has planned, but there's something not quite right about those things. ", baseEvent.Author.SecondNameAndRank));
		}

		return baseEvent;
	}
}
