/*
 * Produces a text-only event where the crew turns hostile and the author orders security to track
 * them. One Coin.Toss picks the opening, and the closing line is fixed.
 */
using System;
using System.Text;
using UnityEngine;

public class Trans1BB : EventCardTemplate
{
    public Trans1BB()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"Something is clearly up with the crew. If they turn up to their post, they ignore orders. Won't even look at me. ");
        }
        else
        {
            sb.AppendLine($"The crew have become hostile toward me, though I can't understand why. Regardless, I won't have orders being disobeyed. ");
        }

        sb.AppendLine($"I've ordered a security detail to track some of the crew. I've also boosted security around the bridge and laboratories. ");

        // No security factor or door is changed here; the card carries only text.
        thisEvent.EventCardText = sb.ToString();

        return thisEvent;
    }
}
