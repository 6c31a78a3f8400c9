/*
 * Builds an event card in which the crew question the mission. A coin toss picks between a general
 * remark and a confrontation in a joining room. The confrontation is led by a randomly chosen
 * available crew member other than the author. That same person writes one of two logs, chosen by
 * a second, independent toss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Trans1A : EventCardTemplate
{
    public Trans1A() 
    {
        // One day and three hours.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        var sb = new StringBuilder();

        // Finds the first accessible room or corridor whose form is a joining partition. When none
        // exists, the confrontation text falls back to "the corridors".
        var firstAvailableSignificantRoom = mission.Location
            .PartitionsAccessibleRoomsAndCorridors
            .Where(p => p.partitionForm.IsJoiningPartition)
            .FirstOrDefault();

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PlacesTemplateManager.PartitionTypes.CARGO_HOLD,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            PlacesTemplateManager.PartitionTypes.DORMITORY,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB
        };

        var partitionsOrdered = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        var checkRoom = partitionsOrdered.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // Shuffling makes the spokesperson random. First requires at least one available crew
        // member other than the author.
        var crew = mission.Location.CrewAvailable.Where(c => c != ec.Author).ToList().Shuffle().ToList();
        var firstoff = crew.First();

        if (Coin.Toss())
        {
            sb.AppendLine(string.Format("The crew is starting to ask a lot of questions about our mission - questions I can't " +
            "answer right now. "));
        }
        else
        {
            sb.AppendLine(string.Format("I was confronted by {0} in {1}. {2} can't figure out why we're conducting routine research all the way out " +
            "here. ",
                firstoff.SecondNameAndRank,
                firstAvailableSignificantRoom?.FullName ?? "the corridors",
                StringUtilities.StringToTitleCase(firstoff.HeSheIt())));
        }

        sb.AppendLine(string.Format("I can't blame them. I'm starting to wonder what we're doing out here too. "));
        ec.EventCardText = sb.ToString();

        // This toss is independent of the earlier one, so which log is written does not depend on
        // which narrative line was used.
        if (Coin.Toss())
        {
            var log = firstoff.OpenCrewLog(ec.Date.AddMinutes(1));
            // The log opens one minute after the card date, and its entry is stamped twelve
            // minutes after it.
            log.LoadLogEvent(ec.Date.AddMinutes(12),
                string.Format("It's not that I don't trust {0}. I just don't know what we're " +
                "doing all the way out here. ",
                ec.Author.SecondNameAndRank));
        }
        else
        {
            var log = firstoff.OpenCrewLog(ec.Date.AddMinutes(1));
            log.LoadLogEvent(ec.Date.AddMinutes(12),
                string.Format("Apparently we're waiting for Command to send us a full mission briefing. " +
                    "I hope they do it soon, because we all feel like we're in the dark out here. ",
                ec.Author.SecondNameAndRank));
        }

        return ec;
    }
}
