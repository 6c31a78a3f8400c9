/*
 * Builds a mission event card whose story and side effects depend on whether the mission location
 * is a freighter. On a freighter, the author's first subordinate reports a signal from the cargo
 * bays and the watcher-power security factor is raised by 20. Elsewhere, a research or engineering
 * crew member prepares the new engines, and the signal-damping factor is adjusted by its gap to
 * 10. In both cases one of the chosen crew members writes a matching crew log, and the assembled
 * narrative becomes the card's text.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal1b : EventCardTemplate
{

    public Portal1b()
    {
        // TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so this is one
        // day and three hours.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        // Evaluated once and used by both the narrative branch and the log branch below.
        bool isFreighter = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;
        var sb = new StringBuilder();

        AlienAgentGameModel crewMemberWhoDetects;
        AlienAgentGameModel crewMemberWhoInvestigates;

        if (isFreighter)
        {
            // Requires the author to have at least one subordinate, because First throws on an
            // empty sequence.
            crewMemberWhoDetects = ec.Author.GetSubordinates().First();
            // Takes the first crew member who is neither the author nor the detector.
            crewMemberWhoInvestigates =
                mission.Location.Crew
                    .Where(c => c != ec.Author && c != crewMemberWhoDetects)
                    .First();
            sb.Append(string.Format(
                    "So far, {0} isn't throwing us any surprises. But there's something going " +
                    "on in the ship. {1} reported that security systems detected an outgoing " +
                    "signal from one of the cargo bays. ",
                    mission.Location.sector.Name,
                    crewMemberWhoDetects.SecondNameAndRank));

            sb.Append(
                "I've increased the internal security levels to see if we can get a lock on it. ");

            mission.Location.SecurityFactors
                .AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 20);
        }
        else
        {
            // Sorting on a bool puts true first, and LINQ ordering is stable, so research or
            // engineering crew lead in their original order. Branch names are lowercased first, so
            // a branch named "Chief Engineer" matches "engineer".
            var crew = mission.Location.Crew.OrderByDescending(c => c.Branch.name.ToLower().Contains("research") || c.Branch.name.ToLower().Contains("engineer"));
            crewMemberWhoDetects = crew.First();
            crewMemberWhoInvestigates =
                mission.Location.Crew
                .Where(c => c != ec.Author && c != crewMemberWhoDetects)
                    .First();

            sb.Append(string.Format(
                "So far, {0} seems quiet enough. {1} is keen to fire up our " +
                "new engine technology. If all goes to plan, we'll be " +
                "out the other side in a few hours. {2} is concerned " +
                "that the ship's internal signal dampening could throw off " +
                "navigation, so I've ordered it to be reduced. ",
                    mission.Location.sector.Name,
                    crewMemberWhoDetects.SecondNameAndRank,
                    StringUtilities.StringToTitleCase(crewMemberWhoDetects.HeSheIt())));

            var signalDampLevel = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP];
            // The amount passed is the gap from the current level to 10. For example, a level of
            // 35 gives -25 and a level of 4 gives 6.
            var difference = 10 - signalDampLevel;
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, difference);
        }

        if (isFreighter)
        {
            // The log opens one minute after the card date and its entry is stamped ten minutes
            // after it. On a freighter the detector writes it; elsewhere the investigator does.
            var log = crewMemberWhoDetects.OpenCrewLog(ec.Date.AddMinutes(1));
            log.LoadLogEvent(ec.Date.AddMinutes(10),
               string.Format("Detected something in the cargo bays. {0}. " +
                   "{1} ordered us to boost internal security to " +
                   "try and locate it. ",
                       new[] { "Some kind of pulse", "An energy pulse", "Looks like a signal" }.Random(),
                       ec.Author.SecondNameAndRank));
        }
        else
        {
            var log = crewMemberWhoInvestigates.OpenCrewLog(ec.Date.AddMinutes(1));
            log.LoadLogEvent(ec.Date.AddMinutes(10),
                string.Format("Everyone's keen to test the engines, but I warned " +
                    "{0} that our signal dampeners could interfere. " +
                  "We'll need to reduce their strength. ",
                    ec.Author.SecondNameAndRank));
        }

        ec.EventCardText = sb.ToString();
        return ec;
    }
}
