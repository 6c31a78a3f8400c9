/*
 * Builds the event where the author admits to a classified order from Command, then raises the
 * ship's watcher power. Two independent Coin.Toss calls choose the crew-mood sentence and the
 * mission sentence, giving four combinations, and a fixed line follows them.
 */
using System;
using System.Text;
using System.Linq;
using UnityEngine;

public class Trans2A : EventCardTemplate
{
    public Trans2A()
    {
        // Twenty-seven hours: one day plus three.
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"The crew think there's some kind of conspiracy going on. I catch whispers here and there. Something about a secret experiment being conducted. ");
        }
        else
        {
            sb.AppendLine($"The crew are barely working and I've given up trying to placate them. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"The truth is that I received a message recently from Command about our mission. This is highly classified work, but we're the only ship with the capability to do it. ");
        }
        else
        {
            sb.AppendLine($"I've delayed telling them about our mission because it's... controversial. Ordinarily, it wouldn't fall on us, but we have the equipment to carry it out.");
        }

        sb.AppendLine($"And seeing how the crew has reacted so far, I can see why the sent us all the way out here and ordered me to block all outgoing signals. ");

        thisEvent.EventCardText = sb.ToString();

        // This security change runs on every path, whatever the tosses chose. WATCHER_POWER and 40
        // are passed to MissionBuilder.AdjustSecurity as they are.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 40);

        return thisEvent;
    }
}
