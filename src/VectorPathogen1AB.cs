/*
 * Builds the card reporting that the sick crew have recovered and feel better than before. Two
 * independent coin-tossed sentences make up the text, and a third toss picks the wording of non1's
 * crew log entry. Only the text and one log are produced; no power, doors or crew state change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1AB : EventCardTemplate
{
    public VectorPathogen1AB() : base()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // Needs one non-author crew member; the unused non2 and non3 are null when absent.
        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        AlienAgentGameModel non1 = candidates.First();
        AlienAgentGameModel non2 = candidates.ElementAtOrDefault(1);
        AlienAgentGameModel non3 = candidates.ElementAtOrDefault(2);
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY };
        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // The two tosses are independent, so there are four possible card texts.
        if (Coin.Toss())
        {
            sb.AppendLine($"Despite several crew taking ill and missing their shifts recently, all are back at their posts. ");
        }
        else
        {
            sb.AppendLine($"Several crew took ill recently, but have now reported feeling fine. I've allowed them to return to their posts. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"Interestingly, the crew are saying they're feeling even better than before. ");
        }
        else
        {
            sb.AppendLine($"The crew look even better than before. You'd never know they were ill. ");
        }

        // The text is fixed before any log branch runs, so the log toss cannot alter what the card
        // says.
        eventCard.EventCardText = sb.ToString();

        // Both branches open non1's log at the same offsets. The toss chooses only the wording,
        // and the second option adds that medical cleared the return to work.
        if (Coin.Toss())
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm feeling fine, even better than I was before. Probably all in my head. ");
        }
        else
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Medical says I'm clear to return to work. I told them I was feeling a lot better, they said it was just in my head. ");
        }

        return eventCard;
    }
}
