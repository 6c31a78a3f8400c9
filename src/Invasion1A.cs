/*
 * Builds the "contain them" invasion card. Two Coin.Toss choices write the author's text, which
 * names the first known subordinate. A third toss writes one crew log: either a supportive entry
 * from that first subordinate or a dissenting one from the second. Only the text and the log are
 * added; ship state is left as it was.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion1A : EventCardTemplate
{

    public Invasion1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();
        
        // The list is used in the order it is returned, not shuffled, so the card text and agent0
        // name the same first entry. The [1] index below needs at least two entries.
        var knownSubordinates = MissionBuilder.GetKnownSubordinatesOrAny(e.Author, mission.Location.CrewAvailable);

        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];
        
        if (Coin.Toss())
            cardBuilder.AppendLine($"{knownSubordinates.First().SecondNameAndRank} suggested we try and contain them. ");
        else
            cardBuilder.AppendLine($"I ordered {knownSubordinates.First().SecondNameAndRank} to round up a few fire teams to try and contain them. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"This seems like the best strategy for now. ");
        else
            cardBuilder.AppendLine($"I'm not sure it's possible, but we'll be sitting ducks if we retreat. ");


        e.EventCardText = cardBuilder.ToString();

        if (Coin.Toss())
        {
            // The log opens one minute after the card date and its entry is stamped twelve minutes
            // after it, so both fall after the event.
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"{e.Author.SecondNameAndRank} wants us to take the fight to them. Better than sitting around waiting to die. ");
        }

        else
        {
            var log1 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"This is madness. We should retreat, regroup and coordinate a proper strategy. ");
        }




        return e;
    }
}
