/*
 * Builds the event where a lasting portal opens aboard, reported by one crew member and
 * investigated by another. The portal room is chosen from accessible rooms, favouring small forms,
 * then medium. Each of these is random: the reporter, the investigating subordinate, whether the
 * door was sealed, and whether door-lock power or sentinels are used. The same reporter,
 * subordinate and room feed both the card text and the two crew logs. The power choice also raises
 * the door-lock security factor. TimeToAdd is one hour.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class WH1A : EventCardTemplate
{
    public WH1A()
    {
        TimeToAdd = new System.TimeSpan(0, 1, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // -- body

        PartitionGameModel portalDockingbay = mission.Location.Partitions.Where(p => !p.InAccessible).OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL).ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM).First();

        sb.Append($"I spoke too soon. A portal has opened in {portalDockingbay.FullName} and, unlike the others we've encountered, it looks like it's sticking around. ");

        // Falls back to the author when Random() returns null.
        AlienAgentGameModel portalReporter = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Random() ?? thisEvent.Author;

        // sealedDoor being true means the door was left open: the text and both logs then describe
        // the reporter running out.
        bool sealedDoor = Coin.Toss();
        if (!sealedDoor)
        {
            sb.Append($"{portalReporter.SecondNameAndRank} did the sensible thing and sealed the door. ");
        }
        else
        {
            sb.Append($"{portalReporter.SecondNameAndRank} was spooked and rushed out into the corridor. Hard to blame {portalReporter.HimHerIt()}. ");
        }

        // Range with int arguments excludes the upper bound, so this returns 0 or 1, an even
        // chance.
        bool actionPower = UnityEngine.Random.Range(0, 2) == 0 ? true : false;
        // includeSelf is passed but the author and reporter are then removed, so the subordinate
        // is someone else whenever any other crew member is available.
        AlienAgentGameModel subordinate = thisEvent.Author.GetSubordinates(true).Except(new HashSet<AlienAgentGameModel>() { thisEvent.Author, portalReporter }).ToList().Random()
            ?? mission.Location.CrewAvailable.Where(c => c != thisEvent.Author && c != portalReporter).ToList().Random()
            ?? thisEvent.Author;

        sb.AppendLine($"{subordinate.SecondNameAndRank} is assembling a team to go and take a look. In the meantime {(actionPower ? "I've boosted power to the bulkheads" : "I've deployed a few more sentinels around the ship")}. ");

        if (actionPower)
        {
            //Boost security power factor
            int securityLevel = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS];
            // Requests double the current DOOR_LOCKS level, with 20 and 80 passed alongside. For
            // example, 30 becomes a target of 60.
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, securityLevel * 2, 20, 80);
        }

        //End opening location description
        thisEvent.EventCardText = sb.ToString();

        if (sealedDoor)
        {
            CrewLog cl1 = portalReporter.OpenCrewLog(thisEvent.Date.AddMinutes(2));
            cl1.LoadLogEvent(thisEvent.Date.AddMinutes(20), $"I was the first person to see a fully formed portal. I didn't take time to seal the door - I just ran out and reported it. ");

            CrewLog cl2 = subordinate.OpenCrewLog(thisEvent.Date.AddMinutes(2));
            cl2.LoadLogEvent(thisEvent.Date.AddMinutes(30), $"Heading to the {portalDockingbay.FullName} to investigate the portal. Would have helped if {portalReporter.SecondNameAndRank} had the foresight to seal the door. ");
        }
        else
        {
            CrewLog cl1 = portalReporter.OpenCrewLog(thisEvent.Date.AddMinutes(2));
            cl1.LoadLogEvent(thisEvent.Date.AddMinutes(20), $"Looks like I was the first person to see a fully formed portal. I sealed the door to the {portalDockingbay.FullName}. ");

            CrewLog cl2 = subordinate.OpenCrewLog(thisEvent.Date.AddMinutes(2));
            cl2.LoadLogEvent(thisEvent.Date.AddMinutes(30), $"Heading to the {portalDockingbay.FullName} to investigate the portal. Thankfully, {portalReporter.SecondNameAndRank} had the foresight to seal the door. ");
        }

        return thisEvent;
    }

}
