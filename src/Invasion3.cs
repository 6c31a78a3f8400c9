/*
 * Builds the closing invasion card. Two Coin.Toss picks produce the author's final two-line entry,
 * with no crew logs and no ship changes.
 */
using System;
using System.Text;

using UnityEngine;

public class Invasion3 : EventCardTemplate
{
    public Invasion3()
    {
        // One day and three hours, the same span the other invasion cards use.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        if (Coin.Toss())
            cardBuilder.AppendLine($"This will be my last log entry. The ship is no longer mine. ");
        else
            cardBuilder.AppendLine($"Most of the crew is dead or missing. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"I only hope that anyone still alive can make it to an escape pod. ");
        else
            cardBuilder.AppendLine($"All is lost. ");


        e.EventCardText = cardBuilder.ToString();


        return e;
    }
}
