/*
 * Builds the card in which the sick crew worsen. Two tosses pick descriptive sentences. A third,
 * kept in violent, picks both the closing sentence and the consequence: when true, non1 logs an
 * attack and four sentinels are placed at the location; when false, non1 logs conflicting reports
 * and nothing else changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1BB : EventCardTemplate
{
    public VectorPathogen1BB() : base()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        // At least one crew member besides the author is needed, or First() throws. non2 and non3
        // are null when there is no such member.
        AlienAgentGameModel non1 = candidates.First();
        AlienAgentGameModel non2 = candidates.ElementAtOrDefault(1);
        AlienAgentGameModel non3 = candidates.ElementAtOrDefault(2);
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY };
        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        if (Coin.Toss())
        {
            sb.AppendLine($"The ill crew members are deteriorating. ");
        }
        else
        {
            sb.AppendLine($"The condition of our ill crew members has worsened. They can barely move. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"The medical team are doing all they can, but they need proper medical attention. ");
        }
        else
        {
            sb.AppendLine($"The medical team are running out of ideas. ");
        }

        // The result is stored rather than tossed inline, because the closing sentence and the
        // later log-and-sentinel branch must match.
        bool violent = Coin.Toss();
        if (violent)
        {
            sb.AppendLine($"Worryingly, the medical team reported that one of the crew struck out, injuring an assistant. ");
        }
        else
        {
            sb.AppendLine($"One thing we know is that they are likely to be contagious so we must keep them isolated. ");
        }

        eventCard.EventCardText = sb.ToString();

        if (violent)
        {
            // This is the only path in the card that changes the location.
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"The crew isn't just sick. I heard they attacked one of the medical team. ");
            // The loop runs with count 0 through 3, making four identical PlaceSentinel calls, so
            // four sentinels are requested.
            for (int count = 0; count < 4; count++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }

        }
        else
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm hearing conflicting stories about the sick crew members. One moment they're deteriorating, the next they're regenerating. Like they're changing or something. ");
        }

        return eventCard;
    }

}
