/*
 * Produces a text-only event where the author reveals tapping the crew's communications and
 * finding direct messages from Command. One Coin.Toss picks the opening sentence, and the two
 * lines after it are fixed.
 */
using System;
using System.Text;
using System.Linq;
using UnityEngine;

public class Trans1BA : EventCardTemplate
{
    public Trans1BA()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"I confronted some of the crew today. They refused to concede anything was wrong. ");
        }
        else
        {
            sb.AppendLine($"I requested to meet some of the crew, but only a few turned up. Something is clearly wrong. ");
        }

        sb.AppendLine($"What they didn't know is that I've been tapping their internal communications. It seems as though they've been receiving messages from Command directly. ");
        sb.AppendLine($"I've boosted the ship's signal dampening until I can figure out what's going on. ");

        // Only the card text is set. No crew log, security factor or door is touched in this
        // method.
        thisEvent.EventCardText = sb.ToString();

        return thisEvent;
    }
}
