/*
 * Builds the sealed-in card of the retreat branch, which proposes cutting life support power while
 * the crew wears environment suits. Two tosses form the author's text. A third decides whether
 * agent0 logs agreement or agent1 logs that the suits will not last. Only text and one crew log
 * are produced; no power value is adjusted here.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;

public class Invasion1BB : EventCardTemplate
{

    public Invasion1BB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        var locations = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        // Unshuffled, so agent0 and agent1 are the first two entries in the order returned. Fewer
        // than two makes [1] fail.
        var knownSubordinates = MissionBuilder.GetKnownSubordinatesOrAny(e.Author, mission.Location.CrewAvailable);

        AlienAgentGameModel agent0 = knownSubordinates.First();
        AlienAgentGameModel agent1 = knownSubordinates[1];

        if (Coin.Toss())
            cardBuilder.AppendLine($"The crew is surprisingly organised. ");
        else
            cardBuilder.AppendLine($"We've sealed ourselves in and the doors seem to be holding. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"If we can get our environment suits to all the crew, we might be able to lower the life support system and weaken them, if not suffocate them entirely. ");
        else
            cardBuilder.AppendLine($"Before we can take the fight to them, we can try and weaken them by routing power away from the life support system. ");
        
        e.EventCardText = cardBuilder.ToString();

        if (Coin.Toss())
        {
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"{e.Author.SecondNameAndRank} wants us to rout power away from life support. Maybe it will weaken them enough so we stand a chance. ");
        }

        else
        {
            // The entry is stamped twelve minutes after the card date, inside a log opened one
            // minute after it.
            var log1 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(12d), $"If we rout power away from life support, we'll just make ourselves vulnerable. Our environment suits won't last forever. ");
        }



        return e;
    }
}
