/*
 * Builds the card in which crew fall ill and the author orders them quarantined in one room,
 * chosen with medical, storage and living rooms first. non1's log either objects to or approves
 * the order. That same toss decides the game change: objecting lowers atmosphere power by 20,
 * while approving adjusts the doors around the quarantine room by 20. Exactly one of the two state
 * changes happens on each run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1B : EventCardTemplate
{
    public VectorPathogen1B() : base()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // The author is excluded by reference, so non1, who quotes the author in the log, is never
        // the author. At least one other crew member must exist, or First() throws.
        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        AlienAgentGameModel non1 = candidates.First();
        AlienAgentGameModel non2 = candidates.ElementAtOrDefault(1);
        AlienAgentGameModel non3 = candidates.ElementAtOrDefault(2);
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY };

        // Priority rooms come first, and the shuffled order is kept within each group. This set
        // omits cargo holds and weapon labs. First() below throws if there is no accessible room.
        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        if (Coin.Toss())
        {
            sb.AppendLine($"Several crew have taken ill. This is highly unusual. ");
        }
        else
        {
            sb.AppendLine($"Some crew members missed their shifts. Reports vary, but it doesn't seem like a coincidence. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"It's possibly related to the odd readings in the life support system. ");
        }
        else
        {
            sb.AppendLine($"We can't jump to any conclusions, but whatever's causing the anomalous atmospheric readings may be responsible. ");
        }

        // The room named here is the same partitions.First() used in the log and for the door
        // change, so the text and the state refer to one room.
        sb.AppendLine($"I've ordered the crew to be taken to {partitions.First().FullName} and quarantined. We'll need to investigate. ");


        eventCard.EventCardText = sb.ToString();

        if (Coin.Toss())
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants us to lock the sick in {partitions.First().FullName}. Doesn't seem right. ");
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, increment: -20);
        }
        else
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} made the right choice in sealing the sick crew members in {partitions.First().FullName}. ");
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partitions.First(), 20);
        }

        return eventCard;
    }

}
