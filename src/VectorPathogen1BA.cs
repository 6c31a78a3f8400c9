/*
 * Builds the card in which the quarantined crew are cleared and seem well but are said to behave
 * erratically. Two independent tosses pick the opening and medical sentences, a fixed sentence
 * follows, and a third toss picks the wording of non1's log. In both branches non1 is then marked
 * dead, so this card always sets IsDead on one non-author crew member, however the text reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1BA : EventCardTemplate
{
    public VectorPathogen1BA() : base()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // non1 differs from the author by reference. At least one such crew member must exist, or
        // First() throws.
        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        AlienAgentGameModel non1 = candidates.First();
        AlienAgentGameModel non2 = candidates.ElementAtOrDefault(1);
        AlienAgentGameModel non3 = candidates.ElementAtOrDefault(2);
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY };
        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        if (Coin.Toss())
        {
            sb.AppendLine($"The isolated crew members are apparently feeling fine. Better than fine, in fact. ");
        }
        else
        {
            sb.AppendLine($"The quarantined crew have been cleared to return to their posts. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"The medical team haven't seen such a sudden turn around. ");
        }
        else
        {
            sb.AppendLine($"The medical team also says couldn't detect any kind of contagious pathogens. ");
        }

        // This sentence is appended on every run, after the two tossed sentences.
        sb.AppendLine($"But while they seem physically fine, some of the other crew members have said they're behaving irratically. We'll keep on eye them. ");

        eventCard.EventCardText = sb.ToString();

        // The toss changes only the log wording, never the outcome, because both branches end by
        // setting IsDead on non1.
        if (Coin.Toss())
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm feeling fine, even better than I was before. Probably all in my head. ");
            // IsDead is set only after OpenCrewLog and LoadLogEvent have been called on non1.
            non1.IsDead = true;
        }
        else
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Medical says I'm clear to return to work. I told them I was feeling a lot better, they said it was just in my head. ");
            non1.IsDead = true;
        }

        return eventCard;
    }

}
