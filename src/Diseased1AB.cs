/*
 * Generates the card reporting variation among the grown organisms and the stronger ones attacking
 * the weaker. Before writing any text, it places the corpse of the second entry of the shuffled
 * non-author crew in an accessible room, preferring cells, labs, the morgue and the sick bay. The
 * first entry then logs either fascination or unease. Three coin tosses choose both card sentences
 * and the log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

public class Diseased1AB : EventCardTemplate
{
    public Diseased1AB()
    {
        // One day and three hours.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        StringBuilder sub = new StringBuilder();

        var crew = mission.Location.CrewAvailable.Where(c => c != ec.Author).Shuffle().ToList();
        var crewMember = crew.First();
        // Needs at least two crew members besides the author. With only one, indexing 1 throws
        // ArgumentOutOfRangeException before any text is built.
        var dead = crew[1];

        HashSet<PartitionTypes> priorityTypes = new HashSet<PartitionTypes>()
        {
            PartitionTypes.CELL, PartitionTypes.WEAPON_LAB, PartitionTypes.MEDICAL_LAB, PartitionTypes.TECH_LAB, PartitionTypes.MORGUE, PartitionTypes.SICK_BAY
        };

        // The descending sort on a bool moves rooms of the listed types to the front. Because the
        // ordering is stable, the earlier shuffle still decides which of them comes first. If no
        // such room exists, any accessible room may be picked.
        var ps = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();
        MissionBuilder.PlaceCorpse(mission.Location, ps.First(), dead, true, false, false);

        if (Coin.Toss())
        {
            sub.AppendLine($"There's a lot of diversity among the organisms. ");
        }
        else
        {
            sub.AppendLine($"The growth accelerant we're using seems to have the unintended consequence of creating a lot of variation. ");
        }

        if (Coin.Toss())
        {
            sub.AppendLine($"Interestingly, when placed together, the stronger the organisms seem to work together and attack the weaker ones. ");
        }
        else
        {
            sub.AppendLine($"One of the technicians reported that some organisms are more aggressive than others. It's not unusual for the weaker ones to be attacked and killed. ");
        }

        ec.EventCardText = sub.ToString();
        // add a crewlog     

        if (Coin.Toss())
        {
            // The entry is stamped at twelve minutes, after the log opened at one minute past the
            // card's date.
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"Amazing. When we put the organisms together, they zero in on the weaker ones and attack them. ");
        }
        else
        {
            CrewLog crewLog = crewMember.OpenCrewLog(ec.Date.AddMinutes(1));
            crewLog.LoadLogEvent(ec.Date.AddMinutes(12), $"I don't like this. The stronger organisms are getting harder to contain. I've seen what they do to the weaker ones. If they break free, they could turn on us. ");
        }


        return ec;
    }
}
