/*
 * Builds one event card from three coin-toss sentences and attaches one comms log entry from a
 * crew member other than the author. GenerateEvent creates the card from the mission, this
 * template and the predecessor card. It then picks that crew member, builds and sets the text, and
 * tosses a fourth time to choose the log message. The log goes through the crew member's
 * OpenCrewLog and LoadLogEvent calls, not onto the card itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Distress1BA : EventCardTemplate
{
    public Distress1BA()
    {
        // TimeToAdd is 27 hours: the arguments read as 1 day and 3 hours, then zero minutes,
        // seconds and milliseconds.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();


        // Find someone else who's not the author to verify information
        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();
        // First throws InvalidOperationException if no available crew member other than the author
        // remains after the filter.
        AlienAgentGameModel crewMember1 = crewMembers.First();

        // The three tosses are independent, so the card text takes one of 2 x 2 x 2 = 8
        // combinations.
        if (Coin.Toss())
        {
            eventCardText.AppendLine($"Something is on the ship. ");
        }
        else
        {
            eventCardText.AppendLine($"There's some external damage and we're picking up some odd signals. ");
        }

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"There are signs of life, but they don't match anything in our database. ");
        }
        else
        {
            eventCardText.AppendLine($"There are strange energy pulses and unusual biological readings. ");
        }

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"I've ordered a security team to suit up. We have to assume there are hostiles on board. ");
        }
        else
        {
            eventCardText.AppendLine($"The assault team is prepared. They'll need to take some heavy weapons. ");
        }

        eventCard.EventCardText = eventCardText.ToString();

        // Add Comms Logs
        if (Coin.Toss())
        {
            // Both branches open the log one minute after the card date and stamp the entry at
            // twelve minutes; only the message differs.
            CrewLog comms = crewMember1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants a fully equipped assualt team to investigate the ship. But they'll need to be careful. The ship's hull probably won't cope with too many stray bullets. ");
        }
        else
        {
            CrewLog comms = crewMember1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants an assault team? What about cloaks and tech suits? A squad of ghosts and hackers could be just as useful, and they're less likely to damage the ship. ");
        }

      
        return eventCard;

    }
}
