/*
 * Closes the portal arc: the author orders the ship out of the sector and crew relationships are
 * worsened. A randomly chosen subordinate is quoted on the card and given a log entry whose stance
 * on leaving is decided by a coin toss.
 */
using System;
using System.Text;

public class Portal2a : EventCardTemplate 
{
    public Portal2a() :
        base()
    {
		TimeToAdd = new TimeSpan(0, 12, 0, 0, 0);
    }

	public override EventCard GenerateEvent ( Mission mission, EventCard predecessorEvent)
	{
		EventCard event_card = new EventCard(mission, this, predecessorEvent);

		System.Text.StringBuilder text = new System.Text.StringBuilder();
		text.AppendLine("Things aren't right here. I believe the crew's reports, though I can't explain them. Those energy pulses are now certainly connected and they're getting stronger as we continue through the sector. ");
		// Applies a -1 adjustment to the relationships of the location's crew, whichever text is
		// chosen.
		mission.Location.Crew.AdjustAllRelationships(-1);

		// The same subordinate quoted in the card writes the log entry below.
		AlienAgentGameModel scientist = NumericUtilities.Random(event_card.Author.GetSubordinates());
		text.AppendLine(string.Format("Worse still, the crew is getting edgy. Some are noticing strange {0}, like nothing you'd expect on the ship. {1} summed it up when {2} said the ship felt like it had holes in it. ",
			NumericUtilities.Random( new string[]{"sounds","smells" } ),
			scientist.SecondNameAndRank, scientist.HeSheIt() ));
		text.AppendLine("If we keep going, we risk losing an engine, or even a crew member. I've given the order to leave this sector immediately. ");

		event_card.EventCardText = text.ToString();

		string scientists_text = Coin.Toss() ? "Some are suggesting we should stay, but most are happy to leave. The ship feels like it's going to turn inside out. " : 
			"Most want to leave, but I think we should stay. There's a lot we could learn. ";

		// The log opens one minute after the card's date, with its entry at ten minutes.
		CrewLog scientists_log = scientist.OpenCrewLog(event_card.Date.AddMinutes(1));
		scientists_log.LoadLogEvent(event_card.Date.AddMinutes(10), scientists_text );

		return event_card;
	}
}
