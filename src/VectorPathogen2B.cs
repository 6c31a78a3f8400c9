/*
 * Builds the follow-up event in which sick, quarantined crew kill the medical team. Three
 * independent coin tosses pick the sentences of the event card text, and the third toss also
 * decides what changes on the ship. The author is left out of the shuffled crew list, and the
 * first remaining member writes a log entry. When the attack branch is taken, four sentinels are
 * placed; otherwise atmosphere power rises by 20. The card text is fixed before the log and ship
 * changes are made, so those changes never alter it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;
using static CrewLog;
using static MissionBuilder;
using static HackableStates;

public class VectorPathogen2B : EventCardTemplate
{
    public VectorPathogen2B()
    {
        // The five-argument TimeSpan constructor takes days, hours, minutes, seconds and
        // milliseconds, so this is 1 day 3 hours, or 27 hours.
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventText = new StringBuilder();



        // Needs one crew member besides the author; the unused quarantineTeam and guardTeam are
        // null when absent. The shuffle makes each role a random pick.
        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        // First throws InvalidOperationException when the author is the only available crew
        // member, so at least one other member is required.
        var medicTeam = crew.First();
        var quarantineTeam = crew.ElementAtOrDefault(1);
        var guardTeam = crew.ElementAtOrDefault(2);


        List<PartitionGameModel> priorRoomsAccessible = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        HashSet<PartitionTypes> priorityTypes = new HashSet<PartitionTypes> { PartitionTypes.MEDICAL_LAB, PartitionTypes.SICK_BAY, PartitionTypes.MORGUE, PartitionTypes.STOREROOM, PartitionTypes.LIVING_QUARTERS, PartitionTypes.DORMITORY };

        var priorityRooms = (from p
                               in priorRoomsAccessible
                             orderby priorityTypes.Contains(p.partitionTemplate.partitionType) descending
                             select p).ToList();



        if (Coin.Toss())
        {
            eventText.AppendLine($"Our quarantined crew members attacked and killed the medical team. ");
        }
        else
        {
            eventText.AppendLine($"Tragically, our sick crew members were not as weak as we'd thought. They turned on the medical team and killed them. ");
        }

        if (Coin.Toss())
        {
            eventText.AppendLine("Fortunately, the quarantine means we have some time before the rest of the crew finds out. ");
        }
        else
        {
            eventText.AppendLine("I've dispatched a security team to the location. It will be hard to keep this quiet from the rest of the crew. ");
        }

        // The result is kept because it picks the third sentence and, further down, which log
        // entry and ship change follow.
        var attacks = Coin.Toss();

        if (attacks)
        {
            eventText.AppendLine($"It's clear that we have a security threat on board. If the rest of the crew fall ill, then we'll have a crisis on our hands. ");
        }
        else
        {
            eventText.AppendLine($"While we can isolate the sick crew, we can ignore the possibility that there's a contagion on board the ship. We must track down the cause. ");
        }
        opsEvent.EventCardText = eventText.ToString();


        if (attacks)
        {
            // The log opens one minute after the event date and its entry is stamped at twelve
            // minutes, so the entry always comes after the card.
            var log = medicTeam.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"Looks like {opsEvent.Author.SecondNameAndRank} isn't taking any chances. Security is preparing a handful of sentinels, just in case. ");
            // Each pass places one sentinel, four in all.
            for (var i = 0; i < 4; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location);
            }
        }
        else
        {
            var log = medicTeam.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"{opsEvent.Author.SecondNameAndRank} has ordered us to figure out exactly what's going on with the life support system. I've diverted power to atmospherics to try and filter out any potential threat. ");
            // Raises atmosphere power by 20, which matches the log's claim of diverted power.
            MissionBuilder.AdjustPower(mission.Location, PowerFactors.ATMOSPHERE, 20);
        }

        return opsEvent;
    }
}
