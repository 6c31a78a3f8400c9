/*
 * Generates the card in which growth is stabilised and the subjects are to be destroyed. Like the
 * death card, it shuffles the non-author crew, places the second member's corpse in an accessible
 * room favouring cells, labs, the morgue and the sick bay, and gives the first member a log entry.
 * Coin tosses choose the two card sentences and the log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

public class Diseased2A : EventCardTemplate
{
    public Diseased2A()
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
        // Indexing 1 throws ArgumentOutOfRangeException unless at least two crew members besides
        // the author are available. The first entry is the log writer, and the second gets the
        // corpse placed below.
        var dead = crew[1];

        HashSet<PartitionTypes> priorityTypes = new HashSet<PartitionTypes>()
        {
            PartitionTypes.CELL, PartitionTypes.WEAPON_LAB, PartitionTypes.MEDICAL_LAB, PartitionTypes.TECH_LAB, PartitionTypes.MORGUE, PartitionTypes.SICK_BAY
        };

        // For example, shuffled [other, CELL, other] sorts to [CELL, other, other], so the corpse
        // lands in the CELL. Among several priority rooms, the shuffle decides.
        var ps = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();
        MissionBuilder.PlaceCorpse(mission.Location, ps.First(), dead, true, false, false);

        if (Coin.Toss())
        {
            sub.AppendLine($"We've stabilised the growth process. ");
        }
        else
        {
            sub.AppendLine($"It took us a few days, but it looks like we've weeded out the non-viable organisms. ");
        }

        if (Coin.Toss())
        {
            sub.AppendLine($"Of course, this now means we are able to produce very strong, very fast biological organisms. Our research is complete, so we'll need to destroy the subjects. ");
        }
        else
        {
            sub.AppendLine($"We don't have the facilities to contain the subjects indefinitely. Even if we did, I'm not sure the crew would be comfortable knowing there, so we'll need to destroy the organisms. ");
        }

        ec.EventCardText = sub.ToString();
        // add a crewlog     

        if (Coin.Toss())
        {
            // Both branches open the log one minute after the card's date and stamp the entry at
            // twelve minutes.
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"I can't believe we're just going to destroy them. ");
        }
        else
        {
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"We've finished the experiements. Time to send the results back to Command and get rid of those things. ");
        }



        return ec;

    }
}
