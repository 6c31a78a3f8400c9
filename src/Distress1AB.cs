/*
 * Builds an event card about a ship whose security system draws heavy power, with an away team
 * sent in carrying hacking gear, then records a crew member's view in their log. Three Coin.Toss()
 * calls each choose one of two card sentences, and a fourth chooses whether the log entry agrees
 * with the author's focus on security or argues for wider preparation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Distress1AB : EventCardTemplate
{
    public Distress1AB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        StringBuilder builder = new StringBuilder();

        // Excluding the author means the log writer is always someone else; with no other
        // available crew, First() throws InvalidOperationException.
        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != card.Author).Shuffle().ToList();
        AlienAgentGameModel explorer = crewList.First();

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("The ship seems lifeless, but there's a lot of power running to the security system. "));
        }
        else
        {
            builder.AppendLine(string.Format("Aside from the overpowered security systems, the ship looks quiet. No signs of damage or conflict. "));
        }

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("We're not detecting any hostiles, but the ship's security system may be interfering with our signals. "));
        }
        else
        {
            builder.AppendLine(string.Format("There are no life signs, but the security system could be trouble. "));
        }

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("I've ordered a team to suit up. We'll need some tech suits for this mission. "));
        }
        else
        {
            builder.AppendLine(string.Format("The away team is prepared. They'll need to take some hacking equipment. "));
        }

        card.EventCardText = builder.ToString();

        if (Coin.Toss())
        {
            // Opening the log at one minute and stamping the entry at twelve minutes places the
            // log after the card; the author's SecondNameAndRank fills the {0} slot in both texts.
            CrewLog explorerLog = explorer.OpenCrewLog(card.Date.AddMinutes(1));
            explorerLog.LoadLogEvent(card.Date.AddMinutes(12), string.Format("{0} thinks the ship's security system could be difficult. The away team will need to take some decrypters. ", card.Author.SecondNameAndRank));
        }
        else
        {
            CrewLog explorerLog = explorer.OpenCrewLog(card.Date.AddMinutes(1));
            explorerLog.LoadLogEvent(card.Date.AddMinutes(12), string.Format("{0} is focused too much on the ship's security system. We don't know what else is in there. We should be prepared for anything. ", card.Author.SecondNameAndRank));
        }

        return card;
    }
}
