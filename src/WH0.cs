/*
 * Builds a short event in which the crew grows nervous. Every available crew member's
 * relationships drop by one, and another crew member, picked by Random(), logs a talk with the
 * acquaintance they rate highest. TimeToAdd is three hours.
 */
using System;
using System.Text;
using System.Linq;
using UnityEngine;

public class WH0 : EventCardTemplate
{
    public WH0()
    {
        TimeToAdd = new System.TimeSpan(0, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // -- headline
        sb.AppendLine($"We've seen nothing for the past few hours, but the crew is getting nervous. There doesn't seem to be anything we can do except pull into a friendly port as soon as possible. ");
        //Negative relationship boost
        mission.Location.CrewAvailable.AdjustAllRelationships(-1);

        thisEvent.EventCardText = sb.ToString();

        //Another crew member logs a talk with someone they know
        AlienAgentGameModel otherCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Random();
        // The log is skipped when no other crew member was picked. It is also skipped when that
        // member has no relationship other than the one with the author.
        if (otherCrew != null)
        {
            // The highest relationship value wins. For example, values {A: 2, B: 5, author: 9}
            // pick B, because the author is filtered out first.
            AgentGameModel npcKnown = otherCrew.Relationships.Where(kvp => kvp.Key != thisEvent.Author).OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).FirstOrDefault();
            if (npcKnown != null)
            {
                CrewLog cl1 = otherCrew.OpenCrewLog(thisEvent.Date.AddMinutes(3));

                // One toss feeds both conditional fragments, so the stated distance and the
                // outlook always agree.
                bool npcFarOut = Coin.Toss();

                cl1.LoadLogEvent(thisEvent.Date.AddMinutes(10), $"I was just talking to {npcKnown.FirstName} on the way to {mission.Location.Partitions.Where(p=>!p.InAccessible).Random().FullName}. {StringUtilities.StringToTitleCase(npcKnown.HeSheIt())} says we're {(npcFarOut ? "far" : "not far")} from a safe port. {(npcFarOut ? "We'll struggle to make it, even if we have a clear run" : "We might make it if there are no more incidents")}.");
            }
        }

        return thisEvent;
    }

}
