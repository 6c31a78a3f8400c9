/*
 * Besides its card text, this template changes mission state. The second coin toss both picks the
 * sentence and applies a matching adjustment of 40 to the location, either to the RESERVE power
 * factor or to the WATCHER_POWER security factor. Only one of the two adjustments is made per
 * card. The crew log line is chosen by a separate toss and does not depend on which adjustment
 * ran.
 */
using System.Text;
using System.Linq;

public class Harness1A : EventCardTemplate
{
	public Harness1A () : base()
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
			eventText.AppendLine (string.Format ("When connected to a power source, the artifacts emit a signal. "));
		} else {
			eventText.AppendLine (string.Format ("There's a theory that the artifacts are a type of beacon. If that's true, we should be able to detect some kind of signal. "));
		}

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("If we can boost our reserve power, we may be able to energise the artifacts directly. "));
			// The adjustment runs as soon as this branch is taken, before the card text is
			// assigned.
			MissionBuilder.AdjustPower (mission.Location, PlacesTemplateManager.PowerFactors.RESERVE, 40);
		} else {
			eventText.AppendLine (string.Format ("By boosting our internal signal detectors, we may be able to intercept it. "));
			MissionBuilder.AdjustSecurity (mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 40);
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("If the statues emit signals, then who or what is listening? "));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("Statues, millions of years old, broadcasting signals. What could go wrong? At least we can dampen the signals so they can't penetrate the hull. "));
		}

		return baseEvent;
	}
}
