/*
 * Builds an event card in which a crew member other than the author reports a distress call, then
 * writes that member's reaction into their crew log. Two Coin.Toss() calls pick the card's two
 * sentences and a third picks the log line, so one explorer can produce eight combinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Distress1A : EventCardTemplate
{
    public Distress1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        StringBuilder builder = new StringBuilder();

        // The author is filtered out so the explorer is never the card's narrator; if no other
        // crew is available, First() throws InvalidOperationException.
        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != card.Author).Shuffle().ToList();
        AlienAgentGameModel explorer = crewList.First();

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("{0} picked up a distress call. ", explorer.SecondNameAndRank));
        }
        else
        {
            builder.AppendLine(string.Format("All seemed quiet until {0} picked up a strange signal in the sector. ", explorer.SecondNameAndRank));
        }
        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("We decoded the message, but it was a standard emergency broadcast. "));
        }
        else
        {
            builder.AppendLine(string.Format("The message was heavily corrupted. We boosted our signals, but still couldn't piece it together. "));
        }

        card.EventCardText = builder.ToString();

        if (Coin.Toss())
        {
            // The log opens one minute after the card's date and the entry is stamped at twelve
            // minutes, so both come after the card in time.
            CrewLog explorerLog = explorer.OpenCrewLog(card.Date.AddMinutes(1));
            explorerLog.LoadLogEvent(card.Date.AddMinutes(12), string.Format("We've no choice but to investigate the distress call. Let's hope it's a quiet one this time. "));
        }
        else
        {
            CrewLog explorerLog = explorer.OpenCrewLog(card.Date.AddMinutes(1));
            explorerLog.LoadLogEvent(card.Date.AddMinutes(12), string.Format("I hope we're better prepared for this than the last time. We lost the whole squad last time because they didn't take the right gear. "));
        }

        return card;
    }
}
