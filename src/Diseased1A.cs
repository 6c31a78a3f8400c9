/*
 * Generates the research card about growing the subjects from their earliest stages. Two coin
 * tosses choose the card's two sentences. A third toss picks whether a random non-author crew
 * member doubts the growing or welcomes it, in a log opened one minute after the card's date.
 */
using System;
using System.Linq;
using System.Text;

public class Diseased1A : EventCardTemplate
{
    public Diseased1A()
    {
        // One day and three hours, the same spacing as the opening research card.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        StringBuilder sub = new StringBuilder();
        if (Coin.Toss())
        {
            sub.AppendLine($"We won't be working on mature subjects. Instead, we're going to grow them. ");
        }
        else
        {
            sub.AppendLine($"The experiments will start at the earliest stages. ");
        }

        if (Coin.Toss())
        {
            sub.AppendLine($"The entities will grow in their vat, and we can monitor their progress. ");
        }
        else
        {
            sub.AppendLine($"The organisms will develop at an highly accelerated rate, so it won't take long before we start seeing results. ");
        }



        ec.EventCardText = sub.ToString();
        // add a crewlog

        var crew = mission.Location.CrewAvailable.Where(c => c != ec.Author).Shuffle().ToList();
        // The crew list holds every available member except the author, in random order. At least
        // one such member must exist, or First throws.
        var crewMember = crew.First();

        // The branches differ only in the entry text. Both open the log at one minute and write
        // the entry at twelve minutes.
        if (Coin.Toss())
        {
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"I'm not sure why we need to grow the organisms. The accelerant just creates too much variation. ");
        }
        else
        {
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"I'm glad we're starting from an organic soup. It's easier to monitor and track results. ");
        }

        return ec;

    }
}
