/*
 * Builds the card in which sick crew are quarantined. The text names two rooms, one crew member's
 * log either backs or mocks the quarantine, and the doors around both rooms are adjusted by 20.
 * Rooms come from the location's accessible rooms, with cargo holds, storerooms, living quarters,
 * dormitories and weapon labs sorted ahead of every other type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1AA : EventCardTemplate
{
    public VectorPathogen1AA() : base()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        AlienAgentGameModel non1 = candidates.First();
        // ElementAtOrDefault yields null instead of throwing when fewer than two or three
        // candidates exist. non1 alone requires at least one candidate.
        AlienAgentGameModel non2 = candidates.ElementAtOrDefault(1);
        AlienAgentGameModel non3 = candidates.ElementAtOrDefault(2);
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> { PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY, PlacesTemplateManager.PartitionTypes.WEAPON_LAB };

        // OrderByDescending on the bool puts priority rooms first, and because it is a stable sort
        // it keeps the shuffled order within each group. For example, shuffled [X, DORMITORY room,
        // STOREROOM room] becomes [DORMITORY room, STOREROOM room, X].
        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();
        
        if (Coin.Toss())
        {
            sb.AppendLine($"We might have a contagion on board. Several crew members have missed their shifts. ");
        }
        else
        {
            sb.AppendLine($"Seems like several crew members have missed their shifts. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"Fortunately, it's nothing serious. The crew seem weak, but they're on the mend. ");
        }
        else
        {
            sb.AppendLine($"It might be serious. If it is contagious and airborne, then it's probably got something to the strange readings in the atmospherics. ");
        }

        // Indexing [1] needs at least two accessible rooms, or it throws
        // ArgumentOutOfRangeException. The same two rooms are reused for the door changes below.
        sb.AppendLine($"Whatever the cause, I've quarantined the crew in {partitions.First().FullName} and {partitions[1].FullName} for the time being. ");

        eventCard.EventCardText = sb.ToString();

        if (Coin.Toss())
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"More crew have fallen ill. Something about a contagion. {partitions.First().FullName} has been turned into a quarantine zone. ");
        }
        else
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Ridiculous. Everyone's feeling fine. No need to lock people up in {partitions.First().FullName}. ");
        }

        // Both quarantine rooms get their doors adjusted whichever log branch ran, so the log
        // wording never changes game state.
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partitions.First(), 20);
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partitions[1], 20);

        return eventCard;
    }


}
