/*
 * Builds the sentinel card of the contain branch. Shuffled lists supply random accessible rooms
 * and crew, the text comes from two Coin.Toss picks, and a final toss chooses the outcome. One
 * outcome logs agent0's entry and places sentinels in the first three shuffled rooms. The other
 * logs agent1's doubts and raises SECURITY power by 20 instead.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion1AA : EventCardTemplate
{

    public Invasion1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        // The list is shuffled once, so the rooms named in the log are the same rooms passed to
        // PlaceSentinel. The first branch indexes three rooms and the second two, with no length
        // check.
        var locations = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        // Materialised as a List, so a crew of none makes First throw and a crew of one makes [1]
        // throw.
        var knownSubordinates = MissionBuilder.GetKnownOrAnyCrewMembers(e.Author, mission.Location.CrewAvailable).Shuffle().ToList();

        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];

        if (Coin.Toss())
            cardBuilder.AppendLine($"We need to get our defenses online. ");
        else
            cardBuilder.AppendLine($"We don't have enough firepower on our own. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"{agent0.SecondNameAndRank} and {agent1.SecondNameAndRank} are preparing sentinels in key locations. ");
        else
            cardBuilder.AppendLine($"I've ordered the crew to set up sentinels throughout the ship. ");

        e.EventCardText = cardBuilder.ToString();

        if (Coin.Toss())
        {
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"{e.Author.SecondNameAndRank} wants to get more sentinels online. We're to put them in {locations[0].FullName}, {locations[1].FullName} and {locations[2].FullName}. Hopefully we can get there in time. ");
            
            MissionBuilder.PlaceSentinel(mission.Location, locations[0]);
            MissionBuilder.PlaceSentinel(mission.Location, locations[1]);
            MissionBuilder.PlaceSentinel(mission.Location, locations[2]);
        }

        else
        {
            var log1 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"More sentinels? Even if could easily get to {locations[0].FullName} and {locations[1].FullName}, I doubt we'd have the power to run them. I'll need to boost power to the security network first. ");

            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
        }




        return e;
    }
}
