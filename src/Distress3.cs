/*
 * Builds an event card from two independent coin-toss sentences, four possible texts in all, and
 * returns it without adding any comms log. The card is created from the mission, this template and
 * the predecessor card before its text is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Distress3 : EventCardTemplate
{
    public Distress3()
    {
        // 27 hours: 1 day and 3 hours.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();


        // Find someone else who's not the author to verify information
        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();
        AlienAgentGameModel crewMember1 = crewMembers.First();

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"We've lost all contact with the shuttles. ");
        }
        else
        {
            eventCardText.AppendLine($"The shuttles have all returned. ");
        }

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"But there's something on board that wasn't there when we sent them out. ");
        }
        else
        {
            eventCardText.AppendLine($"We've left them in their clamps for now. We don't know what's inside.");
        }


        // The text is assigned once, after both sentences are in the StringBuilder.
        eventCard.EventCardText = eventCardText.ToString();

        return eventCard;

    }
}
