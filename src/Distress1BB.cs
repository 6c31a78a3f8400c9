/*
 * Builds an event card about a badly damaged ship from three coin-toss sentences and adds one
 * comms log entry from a crew member who is not the author. The card is created from the mission,
 * this template and the predecessor card. It gets its text before the log is written. A fourth
 * toss decides which of two messages that crew member logs, and only the first of the two names
 * the author.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


public class Distress1BB : EventCardTemplate
{
    public Distress1BB()
    {
        // 27 hours in all: 1 day plus 3 hours, with the smaller units left at zero.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();


        // Find someone else who's not the author to verify information
        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();
        // The filtered list is empty when the author is the only crew available, and First then
        // throws InvalidOperationException.
        AlienAgentGameModel crewMember1 = crewMembers.First();

        // Each toss is independent of the others, giving 8 possible texts from the three pairs of
        // sentences.
        if (Coin.Toss())
        {
            eventCardText.AppendLine($"The ship is in a critical state. ");
        }
        else
        {
            eventCardText.AppendLine($"That ship has taken a beating. Structural integrity is low. ");
        }

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"It looks like it could fall apart any moment. ");
        }
        else
        {
            eventCardText.AppendLine($"We're getting strange readings from it, too. ");
        }

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"I've ordered a security team to suit up. But they'll have to be careful not to damage the ship. ");
        }
        else
        {
            eventCardText.AppendLine($"The assault team is prepared. They'll need to take some light weapons to avoid doing any further structural damage. ");
        }

        eventCard.EventCardText = eventCardText.ToString();

        // Add Comms Logs
        if (Coin.Toss())
        {
            // Log opened at one minute past the card date, entry stamped at twelve; the second
            // branch uses the same timing.
            CrewLog comms = crewMember1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants an assault team to investigate. We should suit them up with some defensive gear. Any wrong move and the ship would explode. ");
        }
        else
        {
            CrewLog comms = crewMember1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(12), $"The assault team is ready. It's a good chance to try out our new defensive fields. We can even throw them onto hostiles to slow them down. And at least they won't damage that ship any further. ");
        }


        return eventCard;

    }
}
