/*
 * Builds the opening invasion event card: it creates an EventCard linked to the mission and its
 * predecessor, picks one of two sentences twice with Coin.Toss, and stores the two-line text. It
 * changes no crew log or ship state.
 */
using System;
using System.Text;

using UnityEngine;

public class Invasion0 : EventCardTemplate
{
    public Invasion0()
    {
        // One day and three hours, using the five-argument TimeSpan order of days, hours, minutes,
        // seconds and milliseconds.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        if (Coin.Toss())
            cardBuilder.AppendLine($"The ship is under attack. We're being invaded. ");
        else
            cardBuilder.AppendLine($"They're roaming through the ship. This is an outright invasion. ");

        if (Coin.Toss())
            cardBuilder.AppendLine($"We could try and contain them before they take control, or retreat and regroup. ");
        else
            cardBuilder.AppendLine($"We need to act fast. ");


        e.EventCardText = cardBuilder.ToString();


        return e;
    }
}
