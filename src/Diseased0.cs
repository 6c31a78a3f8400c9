/*
 * Builds the opening card of the genetic-research chain. Two independent coin tosses each pick one
 * of two sentences, so the card text has four possible forms. A third toss picks which of two
 * entries a randomly chosen crew member, never the card's author, writes in their crew log.
 */
using System;
using System.Linq;
using System.Text;

public class Diseased0 : EventCardTemplate
{
    public Diseased0()
    {
        // One day and three hours.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        StringBuilder sub = new StringBuilder();
        if (Coin.Toss())
        {
            sub.AppendLine($"I've informed the crew about the research. We'll be performing highly classified genetic experiments. ");
        }
        else
        {
            sub.AppendLine($"The crew has been informed that they'll be conducting some revolutionary genetic research. ");
        }

        if (Coin.Toss())
        {
            sub.AppendLine($"It's controversial, and possibly dangerous work, which is why we're in the middle of nowhere. ");
        }
        else
        {
            sub.AppendLine($"The crew are still wary, which is why we'll need to take all the necessary precautions. ");
        }



        // The text is set before the log is written. Each AppendLine adds a newline, so the card
        // text ends with one.
        ec.EventCardText = sub.ToString();
        // add a crewlog

        var crew = mission.Location.CrewAvailable.Where(c => c != ec.Author).Shuffle().ToList();
        // Shuffle followed by First picks a random non-author crew member. First throws
        // InvalidOperationException if the author is the only available crew member.
        var crewMember = crew.First();

        if (Coin.Toss())
        {
            // The log opens one minute after the card's date and its entry is stamped twelve
            // minutes after it, so the entry always falls after the log is opened.
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"{ec.Author.SecondNameAndRank} says we're doing some kind of genetic research. To do what? ");
        }
        else
        {
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"The crew is speculating on what the research is all about. Everyone has a conspiracy theory. ");
        }

        return ec;

    }
}
