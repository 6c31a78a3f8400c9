/*
 * Builds an event card reporting how an away team reached a ship's bridge, pulled its log and got
 * out. Three Coin.Toss() calls each choose one of two sentences, giving eight possible texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Distress2A : EventCardTemplate
{
    public Distress2A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        StringBuilder builder = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != card.Author).Shuffle().ToList();
        AlienAgentGameModel explorer = crewList.First();

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("The mission was a partial success. "));
        }
        else
        {
            builder.AppendLine(string.Format("This was a tight infiltration mission. Get in, get the logs, get out again. "));
        }

        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("They located the bridge and found the ship's log. "));
        }
        else
        {
            builder.AppendLine(string.Format("They found the bridge computer and pulled the ship's log. "));
        }

        // The last toss picks the exit route, either a nearby escape hatch or a return to the
        // engine room, and both routes end with a shuttle pickup.
        if (Coin.Toss())
        {
            builder.AppendLine(string.Format("Fortunately, they discovered a nearby escape hatch. We sent some shuttles to retrive them. "));
        }
        else
        {
            builder.AppendLine(string.Format("Unfortunately, they had to return to the engine room for evacuation. But our shuttles were waiting for them. "));
        }

        // Each sentence ends with a space and AppendLine adds a line break, so the card text has
        // three lines.
        card.EventCardText = builder.ToString();
        return card;
    }
}
