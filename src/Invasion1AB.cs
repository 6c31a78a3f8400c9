/*
 * Builds the comms-failure card, whose text blames the signal dampeners. One toss then picks
 * whether agent0 logs agreement with the author or agent1 logs an objection. Both branches lower
 * the SIGNAL_DAMP security factor by 40. So only the log text and its writer depend on that toss,
 * not the ship state.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion1AB : EventCardTemplate
{

    public Invasion1AB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();
        
        var locations = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        // Shuffled, so the agreeing and objecting voices are random crew members. At least two are
        // needed for the [1] index.
        var knownSubordinates = MissionBuilder.GetKnownOrAnyCrewMembers(e.Author, mission.Location.CrewAvailable).Shuffle().ToList();

        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];

        if (Coin.Toss())
            cardBuilder.AppendLine($"Damn communications are down. ");
        else
            cardBuilder.AppendLine($"We're struggling to coordinate. Comms are down again. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"Our signal dampeners might be malfunctioning. ");
        else
            cardBuilder.AppendLine($"Might be due to interference from our signal dampeners. ");


        e.EventCardText = cardBuilder.ToString();

        if (Coin.Toss())
        {
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            // HeSheIt is passed through StringToTitleCase because the pronoun opens a sentence.
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"There's too much static in the comms. {e.Author.SecondNameAndRank} thinks it might be the signal dampeners. {StringUtilities.StringToTitleCase(e.Author.HeSheIt())} wants to lower their power. ");
            
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, -40);
        }

        else
        {
            var log1 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"I don't know about this. Just because the comms are dropping out, doesn't mean we should be tampering with the signal dampeners. ");

            // This is the same adjustment as in the other branch: the objection is recorded, but
            // the dampeners are still lowered by 40.
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, -40);
        }



        return e;
    }
}
