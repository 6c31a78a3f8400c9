/*
 * Builds the follow-up event card in which the anomaly grows stranger, again branching on whether
 * the location is a freighter. On a freighter, the author's highest-rated subordinate leads a
 * small team into the cargo hold. If anyone outside that group and the author remains aboard, that
 * person sees the ship vanish on navigation and logs it. Elsewhere, the drive test fails, two
 * non-author crew report bizarre happenings, and the first of them writes a log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal1ba : EventCardTemplate
{

    public Portal1ba()
    {
        // Five hours and three minutes.
        this.TimeToAdd = new TimeSpan(0, 5, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        bool isFreighter = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;
        var sb = new StringBuilder();

        if (isFreighter)
        {
            // Cargo holds sort first. If there is none, the first partition in existing order is
            // used.
            var partition = mission.Location.Partitions
                .OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD)
                .FirstOrDefault();

            // The subordinate the author rates highest leads the team. For example, relationship
            // values 2, 5 and 3 select the one with 5.
            var defaultScientist = ec.Author.GetSubordinates().OrderByDescending(s => ec.Author.Relationships[s]).First();
            // Take(3) also accepts fewer favourites, so the team can hold anywhere from none to
            // three members.
            var teamMembers = defaultScientist.GetFavouriteSubordinates().Take(3).ToList();

            sb.Append(string.Format(
                "We detected more signals coming from {0}. {1} took {2} to " +
                "investigate. Just as they entered, they reported feeling " +
                "{3}, but they didn't see anything capable of producing the " +
                "signal we detected. ",
                partition.FullName,
                defaultScientist.SecondNameAndRank,
                StringUtilities.JoinAsString(teamMembers.Select(c => c.SecondNameAndRank), ",", "and", oxfordComma: true),
                new[] { "nauseous", "anxious", "frightened", "euphoric" }.Random()));

            var excludedMembers = new List<AlienAgentGameModel>(teamMembers);
            excludedMembers.Add(defaultScientist);
            excludedMembers.Add(ec.Author);

            // Except removes the team, its leader and the author. When nobody remains, both the
            // navigation-glitch sentence and its log are left out.
            var hallucinator = mission.Location.Crew.Except(excludedMembers).FirstOrDefault();
            if (hallucinator != null)
            {
                sb.AppendLine(string.Format(
                    "Stranger still, {0} noticed a glitch in the navigation. If " +
                    "the system is reporting accurately, the entire ship vanished " +
                    "and reappeared an instant later. ",
                    hallucinator.SecondNameAndRank));

                var log = hallucinator.OpenCrewLog(ec.Date.AddMinutes(1));
                log.LoadLogEvent(ec.Date.AddMinutes(10),
                    string.Format("I must be seeing things, but the navigation system appears " +
                    "to functioning properly. The ship completely vanished and then reappeared an " +
                    "instant later. I must be tired. ",
                        ec.Author.SecondNameAndRank));
            }
        }
        else
        {
            sb.Append(string.Format(
                "We fired up the drive, but it looks like there was still some " +
                "interference. We haven't moved an inch. "));

            var exceptionLines = new[]
            {
                "the walls just disappeared for an instant, as though "  +
                    "everything inside the ship was just floating in space",
                "everything and everyone vanished except the walls"
            };
            var travellerLog = new[] { "smelled a strange odour in the air", "saw a flash of light", "heard an odd clicking sound" };
            // This query is deferred, so Count, First and Last below each run it again over the
            // crew.
            var crew = mission.Location.Crew.Where(c => c != ec.Author).Take(2);
            // The sentence needs two distinct witnesses, so it is written only when two non-author
            // crew members exist.
            if (crew.Count() == 2)
            {
                var who = crew.First().SecondNameAndRank + " says " + exceptionLines.Random();
                var former = crew.Last().SecondNameAndRank + " " + travellerLog.Random();
                sb.AppendLine(string.Format("But some of the crew have reported some bizarre happenings. {0}. {1}. ", who, former));
            }


            // LOGS
            var wh = crew.First();
            // The first non-author crew member writes this log whether or not the witness sentence
            // was added.
            var log = wh.OpenCrewLog(ec.Date.AddMinutes(1));
            log.LoadLogEvent(ec.Date.AddMinutes(10),
                string.Format("Not what we expected. We turned on the engines, didn't move an " +
                "inch, and a few of us started hallucinating that things were disappearing. I " +
                "need to lie down. "));
        }

        ec.EventCardText = sb.ToString();
        return ec;
    }
}
