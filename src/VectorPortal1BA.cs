/*
 * Builds the event in which three crew come back dead and aged from the rift. Four non-author crew
 * are needed, since crew[3] throws otherwise. The first three become corpses in one room, chosen
 * with medical, morgue, quarters, dormitory and sick-bay rooms preferred. A toss picks which of
 * two log entries the fourth member writes, and both name the three dead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static AgentGameModel;
using static CrewLog;
using static MissionBuilder;
using static PlacesTemplateManager;
using static HackableStates;

public class VectorPortal1BA : EventCardTemplate
{
    public VectorPortal1BA()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventText = new StringBuilder();

        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        var missingCrewMember1 = crew.First();
        var missingCrewMember2 = crew[1];
        var missingCrewMember3 = crew[2];
        var concernedCrewMember = crew[3];

        List<PartitionGameModel> priorRoomsAccessible = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        HashSet<PartitionTypes> priorityTypes = new HashSet<PartitionTypes> { PartitionTypes.MEDICAL_LAB, PartitionTypes.MORGUE, PartitionTypes.LIVING_QUARTERS, PartitionTypes.DORMITORY, PartitionTypes.SICK_BAY };

        // Shuffle followed by a stable orderby puts listed types first and keeps each group
        // random, so First returns a random listed room when one exists.
        var priorityRooms = (from p
                             in priorRoomsAccessible
                             orderby priorityTypes.Contains(p.partitionTemplate.partitionType) descending
                             select p).ToList();

        // First throws InvalidOperationException if there are no accessible rooms.
        var locationPartition = priorityRooms.First();

        // Corpses are placed before the text is built; the text does not depend on them.
        PlaceCorpse(mission.Location, locationPartition, missingCrewMember1);
        PlaceCorpse(mission.Location, locationPartition, missingCrewMember2);
        PlaceCorpse(mission.Location, locationPartition, missingCrewMember3);

        eventText.AppendLine($"Fools. Despite my order to leave the rift alone, some crew continued passing through it. Only this time, three have turned up dead. ");
        eventText.AppendLine($"The strangest thing: their bodies had aged considerably. Whatever happened in the instant when they stepped in and out of the portal seems to have lasted several decades. ");

        opsEvent.EventCardText = eventText.ToString();


        if (Coin.Toss())
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"You won't believe this. {missingCrewMember1.SecondName}, {missingCrewMember2.SecondName} and {missingCrewMember3.SecondName} just stepped into the rift and emerged, dead. ");
        }
        else
        {

            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"I heard a rumour that {missingCrewMember1.SecondName}, {missingCrewMember2.SecondName} and {missingCrewMember3.SecondName} weren't killed by the rift. They died of old age. ");
            // This runs only in this branch and sets IsDead for the first of the three alone.
            missingCrewMember1.IsDead = true;
        }


        return opsEvent;
    }
}
