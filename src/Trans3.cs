/*
 * Builds the event where the new captain either tightens signal secrecy or has two vocal crew
 * members detained. The dorm flag is set once and drives both the card wording and the later ship
 * changes. On the detention path, the first two shuffled non-author crew members are placed as
 * bodies in the highest-priority accessible room. The first of them then logs being locked up, and
 * the doors around that room are adjusted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class Trans3 : EventCardTemplate
{
    public Trans3()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"It's been a difficult time for the crew, but I need them all on my side. ");
        }
        else
        {
            sb.AppendLine($"It's been a mysterious few days, but all will be revealed shortly. ");
        }

        // One toss chooses both the wording and whether bodies are placed, so the text always
        // matches the ship changes. Detaining needs two crew members besides the author; with
        // fewer, the dampeners are boosted.
        bool dorm = mission.Location.CrewAvailable.Count(c => c != thisEvent.Author) > 1 && Coin.Toss();
        if (!dorm)
        {
            sb.AppendLine($"The mission is highly confidential. There's no way we can let any information leave the ship. I've boosted signal dampeners. ");

        }
        else
        {
            sb.AppendLine($"A small handful of crew members are being too vocal about their dismay at how I've handled things. I've asked security to detain them. ");
        }

        thisEvent.EventCardText = sb.ToString();

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {
            PlacesTemplateManager.PartitionTypes.CELL,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            PlacesTemplateManager.PartitionTypes.DORMITORY
        };

        List<PartitionGameModel> accessiblePartitions = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // -- others nearby
        List<AlienAgentGameModel> otherCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel victim1 = otherCrew.FirstOrDefault();
        // ElementAtOrDefault returns null past the end of the list. When dorm is true, the count
        // check above means both victims are set.
        AlienAgentGameModel victim2 = otherCrew.ElementAtOrDefault(1);

        // If dorm is true but no room is accessible, the text still reports the detention, but
        // nothing is placed, logged or adjusted.
        if (dorm && accessiblePartitions.Any())
        {
            //Corpses
            MissionBuilder.PlaceCorpse(mission.Location, accessiblePartitions.First(), victim1, false, false, false);
            MissionBuilder.PlaceCorpse(mission.Location, accessiblePartitions.First(), victim2, false, false, false);

            // -- other characters notice
            CrewLog cl1 = victim1.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            // Only victim1 gets a log; victim2 appears in it by name only.
            cl1.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"Me and {victim2.SecondNameAndRank} have apparently been causing too much trouble for this pretender Captain. We've been locked in the {accessiblePartitions.First().FullName}. ");

            //Regulate doors
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, accessiblePartitions.First(), 20);
        }

        return thisEvent;
    }

}
