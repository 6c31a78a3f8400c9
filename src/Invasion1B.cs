/*
 * Builds the retreat invasion card, following the same pattern as the contain card. Two tosses
 * write the author's text naming the first known subordinate. A third toss chooses whether that
 * subordinate logs support for regrouping or the second subordinate logs an objection. The card
 * adds text and one crew log, and changes no ship state.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion1B : EventCardTemplate
{
    public Invasion1B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        // Not shuffled, so the text and agent0 name the same first entry. At least two entries are
        // required by the [1] index.
        var knownSubordinates = MissionBuilder.GetKnownSubordinatesOrAny(e.Author, mission.Location.CrewAvailable);

        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];


        if (Coin.Toss())
            cardBuilder.AppendLine($"{knownSubordinates.First().SecondNameAndRank} suggested we retreat. ");
        else
            cardBuilder.AppendLine($"I ordered {knownSubordinates.First().SecondNameAndRank} to coordinate with the crew and retreat to a safe position. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"This seems like the best strategy for now. ");
        else
            cardBuilder.AppendLine($"I'm not sure it's possible, but I can't allow us to get separated. ");


        e.EventCardText = cardBuilder.ToString();

        if (Coin.Toss())
        {
            // The log opens one minute after the card date and its entry is stamped at twelve
            // minutes.
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"{e.Author.SecondNameAndRank} ordered us to regroup. It's better than the alternative. If we split up, they'll just pick us off. ");
        }

        else
        {
            var log1 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"Looks as though {e.Author.SecondNameAndRank} wants us to just wait until they come for us. Crazy. ");
        }




        return e;
    }
}
