/*
 * Generates the card in which an escaped organism kills a crew member. Two entries of the shuffled
 * non-author crew are used: the first writes the log and the second dies. The victim's corpse is
 * placed in an accessible room, preferring cells, labs, the morgue and the sick bay. The card text
 * names the victim, and the log names either the victim or that room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

public class Diseased1AA : EventCardTemplate
{
    public Diseased1AA()
    {
        // Five days and three hours.
        this.TimeToAdd = new TimeSpan(5, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        StringBuilder sub = new StringBuilder();


        var crew = mission.Location.CrewAvailable.Where(c => c != ec.Author).Shuffle().ToList();
        var crewMember = crew.First();
        // Index 1 needs at least two non-author crew members, otherwise it throws
        // ArgumentOutOfRangeException. The logger and the victim are different entries of the
        // list.
        var dead = crew[1];

        HashSet<PartitionTypes> priorityTypes = new HashSet<PartitionTypes>()
        {
            PartitionTypes.CELL, PartitionTypes.WEAPON_LAB, PartitionTypes.MEDICAL_LAB, PartitionTypes.TECH_LAB, PartitionTypes.MORGUE, PartitionTypes.SICK_BAY
        };

        // Shuffling first and then stable-sorting on a bool puts priority rooms ahead of the rest
        // while keeping their random order. For example, shuffled [MORGUE, other, CELL] becomes
        // [MORGUE, CELL, other], and the corpse goes to MORGUE.
        var ps = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();
        MissionBuilder.PlaceCorpse(mission.Location, ps.First(), dead, true, false, false);

        if (Coin.Toss())
        {
            sub.AppendLine($"We lost a crew member today. ");
        }
        else
        {
            sub.AppendLine($"Sadly, one of the crew died today. ");
        }

        if (Coin.Toss())
        {
            sub.AppendLine($"The organisms grow so quickly into fully formed beings that we didn't have time to figure out how to contain them. {dead.SecondNameAndRank} was in the wrong place at the wrong time. ");
        }
        else
        {
            sub.AppendLine($"There's a lot of variation in the organisms. One of the stronger organisms could not be contained and went straight for {dead.SecondNameAndRank}. ");
        }


        ec.EventCardText = sub.ToString();
        // add a crewlog      

        if (Coin.Toss())
        {
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"One of the experiments broke free. It tracked {dead.SecondName} and killed {dead.HimHerIt()}.  ");
        }
        else
        {
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            // ps.First() is the partition the corpse was placed in, so this entry names the room
            // where the body lies.
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"Some of those things are fast. Strong, too. One of them got out and tore someone apart in {ps.First()}. ");
        }


        return ec;

    }
}
