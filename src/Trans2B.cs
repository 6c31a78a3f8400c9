/*
 * Builds the takeover event, in which the current author is replaced and a different crew member
 * becomes the card's author. If an accessible detention-type room exists, the old author is placed
 * there as a body; otherwise they are flagged dead. Their name is captured before Author is
 * reassigned, so the text can still refer to them. The new author writes the card, and another
 * crew member may log the change. Doors around the chosen room are adjusted last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class Trans2B : EventCardTemplate
{
    public Trans2B()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {
            PlacesTemplateManager.PartitionTypes.CELL,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            PlacesTemplateManager.PartitionTypes.DORMITORY
        };

        // Uses the same priority ordering as the detention cards: cell, storeroom, living quarters
        // and dormitory rooms come first, and Shuffle's order is kept within each group.
        List<PartitionGameModel> accessiblePartitions = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // -- body

        if (accessiblePartitions.Any())
        {
            MissionBuilder.PlaceCorpse(mission.Location, accessiblePartitions.First(), thisEvent.Author, false, false, false);
        }
        else
        {
            thisEvent.Author.IsDead = true;
        }
        // This is read before the reassignment below. Afterwards thisEvent.Author is the
        // successor, so every use of deadGuyName refers to the replaced author.
        string deadGuyName = thisEvent.Author.FullNameAndRank;

        // First throws if GetKnownSubordinatesOrAny returns nothing, so at least one crew member
        // must be available.
        AlienAgentGameModel newInCharge = MissionBuilder.GetKnownSubordinatesOrAny(thisEvent.Author, mission.Location.CrewAvailable).First();
        thisEvent.Author = newInCharge;

        sb.AppendLine(MissionBuilder.GetOpeningLine(thisEvent.Author, mission.Location));
        if (Coin.Toss())
        {
            sb.AppendLine($"On the order of central command, I've taken over this ship. {deadGuyName} has been detained. ");

        }
        else
        {
            sb.AppendLine($"{deadGuyName} and most of the crew were unaware of our true mission. Unfortunately, {deadGuyName} wanted to impede our efforts. ");
        }

        thisEvent.EventCardText = sb.ToString();

        // -- other characters notice
        List<AlienAgentGameModel> otherCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel otherCrewMember = otherCrew.First();

        if (Coin.Toss())
        {
            CrewLog cl1 = otherCrewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl1.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"Unbelievable. {deadGuyName} has been detained somewhere and {thisEvent.Author.SecondNameAndRank} is in charge. {StringUtilities.StringToTitleCase(thisEvent.Author.HeSheIt())} says it's by the order of Central Command. ");
        }
        else if (accessiblePartitions.Any())
        {
            CrewLog cl2 = otherCrewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl2.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"Unbelievable. {deadGuyName} has been detained in {accessiblePartitions.First().FullName} and {thisEvent.Author.SecondNameAndRank} has taken over. ");
        }

        //Regulate doors
        if (accessiblePartitions.Any())
        {
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, accessiblePartitions.First(), 40);
        }

        return thisEvent;
    }
}
