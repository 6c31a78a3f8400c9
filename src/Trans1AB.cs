/*
 * Builds the event where the author detains protesting crew, then places two of them as bodies in
 * a room suited to detention. Three different non-author crew members come from one shuffled list.
 * The first writes a log, and the second and third are named in one log variant and passed to
 * PlaceCorpse. When choosing the room, cells, storerooms, living quarters and dormitories come
 * ahead of other accessible rooms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class Trans1AB : EventCardTemplate
{
    public Trans1AB()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        List<AlienAgentGameModel> otherCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel crewMember = otherCrew.First();
        // The indexing needs at least three crew members besides the author. With fewer,
        // otherCrew[1] or otherCrew[2] throws ArgumentOutOfRangeException.
        AlienAgentGameModel crewMember2 = otherCrew[1];
        AlienAgentGameModel crewMember3 = otherCrew[2];

        if (Coin.Toss())
        {
            sb.AppendLine($"I can't have the crew directly questioning me like this. Whatever they might think, we have still have work to do. ");
        }
        else
        {
            sb.AppendLine($"Several crew members have stopped working. I sympathise - it's been days and we still don't know why we're here - but they are still disobeying orders. ");
        }

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {
            PlacesTemplateManager.PartitionTypes.CELL,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            PlacesTemplateManager.PartitionTypes.DORMITORY
        };

        // OrderByDescending on a bool puts true first, and LINQ ordering is stable, so whatever
        // order Shuffle returned is kept within each group. For example, [Lab, Cell, Bridge, Dorm]
        // becomes [Cell, Dorm, Lab, Bridge].
        List<PartitionGameModel> accessiblePartitions = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        thisEvent.EventCardText = sb.ToString();

        if (Coin.Toss())
        {
            CrewLog cl1 = crewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl1.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"I've never seen {thisEvent.Author.SecondNameAndRank} like this. I've been ordered to join a security detail to round up some crew members. All they did was ask questions. ");
        }
        else
        {
            CrewLog cl2 = crewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl2.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"While I'm as confused as anyone else, we still have a job to do. I understand why {thisEvent.Author.SecondNameAndRank} had to detain {crewMember2.SecondName} and {crewMember3.SecondName}. ");
        }

        //Get cell or dorm
        PartitionGameModel locationForCorpses = accessiblePartitions.FirstOrDefault();
        // With no accessible rooms, no bodies are placed and no doors change. The card and the
        // second log variant still describe the detention.
        if (locationForCorpses != null)
        {
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, locationForCorpses, 20);

            MissionBuilder.PlaceCorpse(mission.Location, locationForCorpses, crewMember2, true, false, false);
            MissionBuilder.PlaceCorpse(mission.Location, locationForCorpses, crewMember3, true, false, false);
        }

        return thisEvent;
    }
}
