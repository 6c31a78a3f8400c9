/*
 * Builds the split-up card of the retreat branch. Two tosses write the author's text about routing
 * power to life support. A third toss picks whether agent0 logs the order or agent1 logs
 * disagreement with it. No power or security value is changed; the result is only the card text
 * and one crew log.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion1BA : EventCardTemplate
{

    public Invasion1BA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        var locations = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        // Entries are used in the order returned, without shuffling. The [1] index below needs two
        // or more.
        var knownSubordinates = MissionBuilder.GetKnownSubordinatesOrAny(e.Author, mission.Location.CrewAvailable);

        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];

        if (Coin.Toss())
            cardBuilder.AppendLine($"We were forced to split up. ");
        else
            cardBuilder.AppendLine($"We decided to split up. We're too big a target. ");

        if(Coin.Toss())
            cardBuilder.AppendLine($"But even if we can hold out, we'll start losing power. Life support is a priority right now. ");
        else
            cardBuilder.AppendLine($"We need to prioritise. Our security systems have been ineffective, so I'm routing power to life support. It's the only chance we have. ");
        
        e.EventCardText = cardBuilder.ToString();

        if (Coin.Toss())
        {
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"{e.Author.SecondNameAndRank} wants us to redirect power to life support. ");
        }

        else
        {
            var log1 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            // Both branches open the log one minute after the card date and stamp the entry twelve
            // minutes after it.
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"Why are we redirecting power to life support? {e.Author.SecondNameAndRank} should start bringing more sentinels online. ");
        }




        return e;
    }
}
