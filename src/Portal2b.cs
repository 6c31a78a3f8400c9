/*
 * Builds the event card in which a crew member walks through a split in the ship and is marked
 * dead. The location type chooses both the room and the victim. On a freighter the cargo hold is
 * favoured; elsewhere a tech lab, then a weapon lab, and non-author research or engineering crew
 * are favoured as the victim. A location-specific containment line follows the shared narrative,
 * and the first available non-author crew member, if any, logs what they witnessed.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal2b : EventCardTemplate
{

    public Portal2b()
    {
        // Five hours and four minutes.
        this.TimeToAdd = new TimeSpan(0, 5, 4, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        bool isFreighter = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;
        var sb = new StringBuilder();

        PartitionGameModel partition;
        AlienAgentGameModel crewVictim;
        if (isFreighter)
        {
            partition = mission.Location.Partitions
                .OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD)
                .FirstOrDefault();

            crewVictim = mission.Location.Crew.Where(c => c != ec.Author).First();
        }
        else
        {

            // Chained descending bool keys put tech labs first and weapon labs second, then all
            // other partitions in their existing order.
            partition = mission.Location.Partitions
                .OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.TECH_LAB)
                .ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.WEAPON_LAB)
                .FirstOrDefault();

            // Non-author research or engineering crew rank first, then other non-author crew, then
            // the author.
            crewVictim = mission.Location.Crew
                .OrderByDescending(c => c != ec.Author && (c.Branch.name.ToLower().Contains("research") || c.Branch.name.ToLower().Contains("engineer")))
                .ThenByDescending(c => c != ec.Author).First();
        }


        sb.Append(string.Format(
            "The mystery deepens. {0} was in {1} where {2} says {3} " +
                "saw a kind of split in the ship. As impossible as it sounds, " +
                "the ship's security detected nothing, nor was there any hull " +
                "breach recorded. ",
                    crewVictim.SecondNameAndRank,
                    partition.FullName,
                    crewVictim.HeSheIt(),
                    crewVictim.HeSheIt()
            ));
        sb.AppendLine(string.Format("{0} was instructed to leave immediately, but either {1} " +
            "didn't hear, or ignored the order because {2} entered and never came back. ",
            StringUtilities.StringToTitleCase(crewVictim.HeSheIt()),
            crewVictim.HeSheIt(),
            crewVictim.HeSheIt()));
        // This is set after the narrative is built. The witness below is then taken from
        // CrewAvailable with the author excluded.
        crewVictim.IsDead = true;

        if (isFreighter)
        {
            sb.AppendLine(string.Format("Whatever's going on, it appears related to something in " +
                "our cargo hold. We've sealed all storage areas. "));
        }
        else
        {
            sb.AppendLine(string.Format("Whatever's going on, it appears related to our new engine " +
                "technology. The engines are now off limits. "));
        }

        ec.EventCardText = sb.ToString();

        // CREW LOG
        var loggist = mission.Location.CrewAvailable.Where(c => c != ec.Author).FirstOrDefault();
        // If no available crew member other than the author exists, the card carries no crew log.
        if (loggist != null)
        {
            var log = loggist.OpenCrewLog(ec.Date.AddMinutes(1));
            // The log entry is stamped five minutes after the card date.
            log.LoadLogEvent(ec.Date.AddMinutes(5),
                string.Format(
                "I was standing in {0} with {1} when {2} slipped through what I can only describe as a " +
                    "hole in the ship. I reported it to {3} and I've been ordered to report to medical. " +
                    "At least it wasn't the brig. ",
                partition.FullName,
                crewVictim.SecondNameAndRank,
                crewVictim.HeSheIt(),
                ec.Author.SecondNameAndRank));
        }

        return ec;
    }
}
