/*
 * Generates the signal-contact card. One crew member other than the card's author is drawn to
 * receive the signal, and the card text and that member's log entry come from coin tosses. One log
 * branch also adjusts the location's signal damping by -20.
 */
using System.Linq;

public class GraveRob0 : EventCardTemplate
{
	public GraveRob0()
		: base()
	{
		TimeToAdd = new System.TimeSpan(days: 1, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// Only one crew member besides ev.Author is needed here; with none, First() throws.
		var Others =
			mission.Location.CrewAvailable
			.Where(c => c != ev.Author)
			.Shuffle()
			.ToList();
		AlienAgentGameModel recipient = Others.First();

		if (Coin.Toss())
		{
			// This variant names the same recipient who later writes the log entry.
			txt.AppendLine($"{recipient.SecondNameAndRank} picked up a signal. Could be a distress call, but it's hard to tell. ");
		}
		else
		{
			txt.AppendLine($"Our sensors have locked onto an odd reading. ");
		}

		if (Coin.Toss())
		{
			txt.AppendLine($"There's not much out here, but it won't hurt to investigate. ");
		}
		else
		{
			txt.AppendLine($"There are no ships in the area, so it might be worth taking a closer look. ");
		}
		ev.EventCardText = txt.ToString();

		if (Coin.Toss())
		{
			var cl = recipient.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"We've picked up a strange signal. {ev.Author.SecondNameAndRank} wants us to investigate. ");
		}
		else
		{
			var cl = recipient.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"It would be nice to know why the signal we've found is so distorted. The signal dampeners could be messing with it. I'll take them down a few notches to see if it helps. ");
			// Applied only in this branch, alongside the log text about turning the dampeners
			// down.
			MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, -20);
		}

		return ev;
	}
}
