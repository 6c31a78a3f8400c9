/*
 * Builds the doors card of the retreat path. Two tosses pick the author's text. The DOOR_LOCKS
 * security factor is then raised by 30 regardless of which text was chosen. No log is written.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion2B : EventCardTemplate
{
    public Invasion2B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();
        
        var locations = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        var knownSubordinates = MissionBuilder.GetKnownSubordinatesOrAny(e.Author, mission.Location.CrewAvailable);

        // Two crew entries are taken even though none is named later, so the card needs at least
        // two available members to be built.
        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];

        if (Coin.Toss())
            cardBuilder.AppendLine($"They're tearing the ship apart. Soon they'll get to us. ");
        else
            cardBuilder.AppendLine($"It won't be long until they get to us. We're running out of options. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"I'll try to buy some time by boosting power to the doors. ");
        else
            cardBuilder.AppendLine($"If the doors can hold out a little longer, we might stand a chance. ");
        
        e.EventCardText = cardBuilder.ToString();

        // Both second-line choices speak of helping the doors hold, and this single adjustment
        // backs either one.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 30);

        return e;
    }
}
