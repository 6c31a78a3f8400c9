/*
 * Builds the event card in which a crew member vanishes: that person is marked dead, the author
 * gives an account, and someone who knew the victim writes a log. On a freighter, the victim is
 * drawn at random from the team the author's highest-rated subordinate takes into the cargo hold.
 * Elsewhere, a research or engineering crew member vanishes during the drive test, a second crew
 * member reports it, and sentinel power is raised. After either branch, a random crew member
 * linked to the victim, other than the author, writes a log whose tone follows their relationship
 * value.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal1bb : EventCardTemplate
{

    public Portal1bb()
    {
        // Five hours and eight minutes.
        this.TimeToAdd = new TimeSpan(0, 5, 8, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        bool isFreighter = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;
        var sb = new StringBuilder();

        AlienAgentGameModel victim;

        if (isFreighter)
        {
            var partition = mission.Location.Partitions
                .OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD)
                .FirstOrDefault();

            var defaultScientist = ec.Author.GetSubordinates().OrderByDescending(s => ec.Author.Relationships[s]).First();
            var teamMembers = defaultScientist.GetFavouriteSubordinates().Take(3).ToList();

            // The victim is one of the team members, at most three, chosen just above.
            victim = teamMembers.Random();
            victim.IsDead = true;
            sb.Append(string.Format(
                "We detected more signals coming from {0}. {1} took {2} to " +
                "investigate. Nothing was found, but it appears as though {3} " +
                "has disappeared. It's possible {4} is injured, or perhaps {5} fled. " +
                "There's no way {6} could have left the ship, I'm certain we'll find {7}.",
                partition.FullName,
                defaultScientist.SecondNameAndRank,
                StringUtilities.JoinAsString(teamMembers.Select(c => c.SecondNameAndRank), ",", "and", oxfordComma: true),
                victim.SecondNameAndRank,
                victim.HeSheIt(),
                victim.HeSheIt(),
                victim.HeSheIt(),
                victim.HimHerIt()));
        }
        else
        {
            sb.Append(string.Format(
                "We fired up the drive and all appeared normal. Then came the report " +
                "that someone had disappeared. "));

            // Ranks non-author research or engineering crew first, then other non-author crew,
            // with the author last. For example, an author in research, a security member S and an
            // engineer E order as E, S, author, so E vanishes and S reports it.
            var stationEngineer = mission.Location.Crew
                .OrderByDescending(c => c != ec.Author && (c.Branch.name.ToLower().Contains("research") || c.Branch.name.ToLower().Contains("engineer")))
                .ThenByDescending(c => c != ec.Author)
                .Take(2)
                .ToList();

            var victimCandidate = stationEngineer.First();
            // If the list holds a single entry, First and Last are the same person, so the
            // reporter is the victim.
            var whoReported = stationEngineer.Last();
            victimCandidate.IsDead = true;
            victim = victimCandidate;
            sb.AppendLine(string.Format("{0} says {1} was looking right at {2} when {3} {4}. And then {5} was simple gone. ",
                whoReported.SecondNameAndRank,
                whoReported.HeSheIt(),
                victimCandidate.SecondNameAndRank,
                whoReported.HeSheIt(),
                new[] { "felt a slight breeze", "smelled a strange odour", "heard an usual clicking sound" }.Random(),
                victimCandidate.SecondNameAndRank));

            sb.AppendLine("Whatever's going on, it seems connected to the drive. I've ordered it be disabled " +
                "and I've boosted the ship's signal detection, just to be sure. ");

            var signalDampLevel = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP];
            // The amount scales with the current signal damping; a damping level of 10 passes 40.
            mission.Location.SecurityFactors
                .AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, signalDampLevel * 4, 10, 80);
        }

        ec.EventCardText = sb.ToString();

        string relationshipText;
        // Picks a random entry from the victim's relationships, skipping the author. The as cast
        // yields null for a key that is not an AlienAgentGameModel, and then no log is written.
        var searcher =
            victim
                .Relationships
                .Where(kvp => kvp.Key != ec.Author)
                .Random().Key as AlienAgentGameModel;

        if (searcher != null)
        {
            // Reads the searcher's rating of the victim. A value of 4 gives the grieving line, 3
            // the mixed one, and 2 or less the cold one.
            if (searcher.Relationships[victim] > 3) relationshipText = "I just can't believe " + victim.HeSheIt() + "'s gone. ";
            else if (searcher.Relationships[victim] > 2) relationshipText = "I got along ok with " + victim.HimHerIt()+ ", but the thought that " 
                    + victim.HeSheIt() + " could just disappear like that is frightening. ";
            else relationshipText = "I can't say I'll miss " + victim.HimHerIt() + ", but we obviously need to find " 
                    + victim.HimHerIt() + " and figure out what happened. ";

            var log = searcher.OpenCrewLog(ec.Date.AddMinutes(1));
            // This entry is stamped thirty minutes after the card date.
            log.LoadLogEvent(ec.Date.AddMinutes(30),
                string.Format("Still no sign of {0}. {1}.",
                victim.SecondNameAndRank,
                relationshipText));
        }

        return ec;
    }
}
