/*
 * Builds the card revealing a pathogen in life support as the likely cause of the illnesses. Two
 * tosses pick the text. A third picks non1's log and the response: either lowering atmosphere
 * power by 20, or adjusting by 20 the doors around up to five rooms taken from the front of the
 * priority-sorted accessible rooms.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen2A : EventCardTemplate
{
    public VectorPathogen2A() : base()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        // Only one non-author crew member is strictly required, and First() throws if the list is
        // empty.
        AlienAgentGameModel non1 = candidates.First();
        AlienAgentGameModel non2 = candidates.ElementAtOrDefault(1);
        AlienAgentGameModel non3 = candidates.ElementAtOrDefault(2);
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY };
        // Priority types move to the front while the shuffled order is kept within each group. For
        // example, shuffled [X, SICK_BAY room, Y, MORGUE room] becomes [SICK_BAY room, MORGUE
        // room, X, Y], so priority rooms are sealed before any others.
        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        if (Coin.Toss())
        {
            sb.AppendLine($"The investigation of the life support system has revealed some kind of pathogen. ");
        }
        else
        {
            sb.AppendLine($"Turns out the life support system has taken on some kind of contagion. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"It's likely to have been the cause of the recent illnesses. ");
        }
        else
        {
            sb.AppendLine($"It's likely we picked it up recently, and we assume it's responsible for the crew's mysterious illness. ");
        }

        eventCard.EventCardText = sb.ToString();

        if (Coin.Toss())
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} says we've taken on some kind of contagion. I'm restricting power to life support so I can try and clear the air. ");
            // Power is lowered only in this branch; the other branch changes doors instead, so a
            // single run never does both.
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, increment: -20);
        }
        else
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Great. Looks like we have a mystery invader on board. { eventCard.Author.SecondNameAndRank} wants us to seal off half the ship while we scrub the life support system. ");
            // Take(5) returns fewer items without throwing. A location with three accessible rooms
            // gets three door adjustments, and one with none gets none.
            foreach (PartitionGameModel partition in partitions.Take(5))
            {
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partition, 20);
            }
        }

        return eventCard;
    }


}
