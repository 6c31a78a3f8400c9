/*
 * Builds the event in which the vanished crew reappear dead beside a portal. A room is chosen with
 * cargo, storage, quarters, dormitory and weapon-lab rooms preferred. Its doors are closed and
 * then adjusted with 20, and corpses of the first three shuffled non-author crew are placed there.
 * A toss picks which of two log entries the fourth member writes. At least five crew besides the
 * author and one accessible room are needed, since crew[4] and First throw otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static AgentGameModel;
using static CrewLog;
using static MissionBuilder;
using static PlacesTemplateManager;
using static HackableStates;

public class VectorPortal1AB : EventCardTemplate
{
    public VectorPortal1AB()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventText = new StringBuilder();

        // Shuffling before the stable orderby keeps the pick random within each group.
        List<PartitionGameModel> priorRoomsAccessible = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        HashSet<PartitionTypes> priorityTypes = new HashSet<PartitionTypes> { PartitionTypes.CARGO_HOLD, PartitionTypes.STOREROOM, PartitionTypes.LIVING_QUARTERS, PartitionTypes.DORMITORY, PartitionTypes.WEAPON_LAB };

        var priorityRooms = (from p
                             in priorRoomsAccessible
                             orderby priorityTypes.Contains(p.partitionTemplate.partitionType) descending
                             select p).ToList();

        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        // Picks a random room of a listed type when one exists, otherwise a random room. For
        // example, shuffled rooms of types [other, STOREROOM, DORMITORY] are ordered to
        // [STOREROOM, DORMITORY, other], and the STOREROOM room is chosen.
        var locationPartition = priorityRooms.First();
        var missingCrewMember1 = crew.First();
        var missingCrewMember2 = crew[1];
        var missingCrewMember3 = crew[2];
        var concernedCrewMember = crew[3];
        var curiousCrewMember = crew[4];

        eventText.AppendLine($"There's been a disturbing turn of events. {missingCrewMember1.SecondName}, {missingCrewMember2.SecondName}, {missingCrewMember3.SecondName} " +
            $"and several others who vanished recently have all appeared in the {locationPartition.FullName}. They didn't appear intact, however. Their bodies had been warped and twisted apart. ");
        eventText.AppendLine($"But at least we've solved a piece of the puzzle: a portal appeared alongside the crew. " +
            $"It looks stable and, if it weren't for the carnage, I'd say it was harmless. Nonetheless, we've sealed the room. ");


        // The doors are first set to CLOSED and then adjusted with 20; both calls target the doors
        // around the same room.
        AdjustDoorsAroundPartition(mission.Location, locationPartition, HackableStates.CLOSED);
        AdjustDoorsAroundPartition(mission.Location, locationPartition, 20);

        // One corpse is placed per missing member, all in the chosen room; their IsDead flag is
        // not touched here.
        PlaceCorpse(mission.Location, locationPartition, missingCrewMember1);
        PlaceCorpse(mission.Location, locationPartition, missingCrewMember2);
        PlaceCorpse(mission.Location, locationPartition, missingCrewMember3);

        opsEvent.EventCardText = eventText.ToString();

        if (Coin.Toss())
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            // Both entries are stamped twelve minutes after the card date, in a log opened at one
            // minute.
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"{locationPartition.FullName} has been locked down. Apparently someone was injured. Wonder if it has anything to do with the missing crew? ");
        }
        else
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"{opsEvent.Author.SecondNameAndRank} asked me to keep it quiet, but I know what happened to the crew. They were... mangled. Something to do with an energy field. ");
        }


        return opsEvent;
    }
}
