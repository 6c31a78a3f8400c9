/*
 * Builds the losing-ground card of the contain path. Two tosses pick the text. Then, whatever the
 * text says, PlaceSentinel is called three times and the SENTINEL_POWER security factor is raised
 * by 20. No crew log is written.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion2A : EventCardTemplate
{

    public Invasion2A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();
        
        var locations = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        var knownSubordinates = MissionBuilder.GetKnownOrAnyCrewMembers(e.Author, mission.Location.CrewAvailable).Shuffle().ToList();

        // Both agents are fetched even though neither appears in the text or a log, so a crew of
        // fewer than two makes this card throw.
        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];

        if (Coin.Toss())
            cardBuilder.AppendLine($"They're all over the place. We're losing ground. ");
        else
            cardBuilder.AppendLine($"They're everywhere. We're outgunned and we've got nowhere to hide. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"Only thing left is to try and get as many sentinels online as possible. ");
        else
            cardBuilder.AppendLine($"If we can boost the sentinels, we might stand a chance. ");
        
        e.EventCardText = cardBuilder.ToString();

        for (int i = 0; i < 3; ++i)
        {
            // This is the overload without a room argument, so where the sentinel goes is decided
            // inside MissionBuilder.
            MissionBuilder.PlaceSentinel(mission.Location);
        }

        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, 20);

        return e;
    }
}
