/*
 * Builds the event in which the contagion spreads to the whole crew. Three coin tosses choose the
 * card sentences, and the third also decides whether four sentinels are placed. Regardless of the
 * tosses, the doors around up to five accessible rooms are adjusted, with medical, storage and
 * sleeping rooms favoured. No crew member is picked and no log is written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;
using static CrewLog;
using static MissionBuilder;
using static HackableStates;

public class VectorPathogen3 : EventCardTemplate
{
    public VectorPathogen3()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventText = new StringBuilder();

        if (Coin.Toss())
        {
            eventText.AppendLine($"We couldn't contain it: the contagion has spread throughout the crew. ");
        }
        else
        {
            eventText.AppendLine($"Our crew is falling ill by the dozen. ");
        }

        if (Coin.Toss())
        {
            eventText.AppendLine($"Whatever this illness is, it's like nothing we've seen. The infected seem to pass through cycles of weakness and then regeneration. ");
        }
        else
        {
            eventText.AppendLine($"Despite their physical symptoms, the real danger is the crew's violent behaviour. ");
        }

        if (Coin.Toss())
        {
            eventText.AppendLine($"It pains me to say it, but I've had to install sentinels throughout the ship to try and control them. ");

            // Four calls, each placing one sentinel at the mission location.
            for (var i = 0; i < 4; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location);
            }
        }
        else
        {
            eventText.AppendLine($"Our best option at this stage is to try and seal key parts of the ship and isolate the most dangerous crew members. ");
        }

        // Shuffling first keeps the choice random within each group, because orderby is stable.
        // Rooms of a listed type come first in shuffled order, then the rest follow.
        List<PartitionGameModel> priorRoomsAccessible = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        HashSet<PartitionTypes> priorityTypes = new HashSet<PartitionTypes> { PartitionTypes.MEDICAL_LAB, PartitionTypes.SICK_BAY, PartitionTypes.MORGUE, PartitionTypes.STOREROOM, PartitionTypes.LIVING_QUARTERS, PartitionTypes.DORMITORY };

        var priorityRooms = (from p
                               in priorRoomsAccessible
                             orderby priorityTypes.Contains(p.partitionTemplate.partitionType) descending
                             select p).ToList();

        // Take(5) accepts fewer rooms without error. For example, with 8 accessible rooms of which
        // 2 are a SICK_BAY and a DORMITORY, both of those are adjusted, plus 3 of the other 6 at
        // random. With only 3 rooms in total, all 3 are adjusted.
        foreach (var priorityRoom in priorityRooms.Take(5))
        {
            AdjustDoorsAroundPartition(mission.Location, priorityRoom, 20);
        }

        opsEvent.EventCardText = eventText.ToString();

        return opsEvent;
    }
}
