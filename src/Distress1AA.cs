/*
 * Builds an event card describing arrival at a silent ship and an away team being kitted with
 * sensors, then adds a log entry from a crew member other than the author. Three Coin.Toss() calls
 * each choose one of two card sentences; a fourth decides whether the log entry backs the author,
 * named through SecondNameAndRank, or argues for heavy weapons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Distress1AA : EventCardTemplate
{
    public Distress1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        StringBuilder builder = new StringBuilder();

        // The explorer is the first non-author crew member after Shuffle(); an empty result makes
        // First() throw InvalidOperationException.
        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != card.Author).Shuffle().ToList();
        AlienAgentGameModel explorer = crewList.First();

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("The ship was dead quiet. "));
        }
        else
        {
            builder.AppendLine(string.Format("We've reached the ship. No external signs of damage. "));
        }

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("Either our scans aren't penetrating the hull, or the ship is empty. "));
        }
        else
        {
            builder.AppendLine(string.Format("We can't detect any signs of life. No movement, no energy readings. "));
        }

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("I've ordered a team to suit up. We'll be virtually blind here, so they'll need to pack some sensors. "));
        }
        else
        {
            builder.AppendLine(string.Format("The away team is prepared. They'll need to take some heavy sensor equipment. "));
        }

        card.EventCardText = builder.ToString();

        if (Coin.Toss())
        {
            // Both branches open the log one minute past the card's date and stamp the entry at
            // twelve minutes; only the quoted text differs.
            CrewLog explorerLog = explorer.OpenCrewLog(card.Date.AddMinutes(1));
            explorerLog.LoadLogEvent(card.Date.AddMinutes(12), string.Format("{0} doesn't want the away team to go in blind. We'll prep some sensor suits. ", card.Author.SecondNameAndRank));
        }
        else
        {
            CrewLog explorerLog = explorer.OpenCrewLog(card.Date.AddMinutes(1));
            explorerLog.LoadLogEvent(card.Date.AddMinutes(12), string.Format("Not sure I agree with {0}. We should probably take some heavy weapons, just in case. ", card.Author.SecondNameAndRank));
        }

        return card;
    }
}
