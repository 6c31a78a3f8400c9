/*
 * Three event card templates for the branch where the artifacts are studied. VectorArtifact1B
 * moves the artifacts into preferred rooms, writes two crew logs, and then either places sentinels
 * or raises signal-damping security. VectorArtifact1BA describes one crew member drawn to the
 * artifact, with two logs that refer to each other. VectorArtifact1BB describes a crew member who
 * locked themselves in, changes the doors around that partition, and raises door-lock security.
 * Each card chooses crew from CrewAvailable without the author, and each depends on at least two
 * such crew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorArtifact1B : EventCardTemplate
{
    public VectorArtifact1B()
    {
        // 1 day 3 hours, the same span used by the other artifact cards.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        StringBuilder st = new StringBuilder();
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.TECH_LAB, PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.WEAPON_LAB };
        // OrderByDescending on a bool puts true first, and the sort is stable, so rooms of a
        // priority type come first in their shuffled order. For example, Dormitory, Cargo Hold,
        // Bridge, Tech Lab becomes Cargo Hold, Tech Lab, Dormitory, Bridge. The text reads index 0
        // and 1, so at least two accessible rooms are required.
        List < PartitionGameModel > preferredPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();
        // Reads Crew rather than CrewAvailable, because dead members are the ones wanted here.
        List<AlienAgentGameModel> deadCrew = mission.Location.Crew.Where(c => c.IsDead).ToList();
        if (deadCrew.Any()) {
            // Count chooses "death" or "deaths", but Take(2) names at most two people. With four
            // dead, the text still lists only two names.
            st.AppendLine(String.Format("We can't let the {0} of {1}, no matter how tragic, stop us from trying to figure out what these things are. Destroying them may have even more adverse effects. We've taken the artifact to {2} and {3} so we can study them. ", deadCrew.Count > 1 ? "deaths" : "death", deadCrew.Take(2).Select(c => c.SecondName).JoinAsString(",", "and", true, true), preferredPartitions.First().FullName, preferredPartitions[1].FullName));
        } else {
            st.AppendLine(String.Format("The artifacts are certinaly mysterious, but we need to prepare ourselves. I've given the order for the artifacts to be taken to in {0} and {1} for study. ", preferredPartitions.First().FullName, preferredPartitions[1].FullName));
        }
        e.EventCardText = st.ToString();

        // Built after the card exists because e.Author is needed to leave the author out. c1 and
        // c2 are read by position, so two other available crew are needed.
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        var c1 = crewOrder.First();
        CrewLog cl1 = c1.OpenCrewLog(e.Date.AddMinutes(1));
        cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("{0} ordered me to take one of those things to {1} so we can study it. {2}. ", e.Author.SecondNameAndRank, preferredPartitions.First().FullName, NumericUtilities.Random(new string[] { "Not sure what the big deal is", "Can't explain it, but it when I dropped it off, it felt like it was... hiding something. Very strange." })));
        var c2 = crewOrder[1];
        // The toss is taken before c2's log is written, so the log names the same measure that the
        // branch below applies.
        var toggle = Coin.Toss();
        CrewLog cl2 = c2.OpenCrewLog(e.Date.AddMinutes(1));
        cl2.LoadLogEvent(e.Date.AddMinutes(60), String.Format("{0} wants the things studied. We've {1} for good measure. ", e.Author.SecondNameAndRank, toggle ? "prepared some sentinels" : "boosted security's signal detection"));
        if (toggle) {
            // Take(3) gives up to three rooms. If the mission has only two accessible rooms, only
            // two sentinels are placed.
            foreach (var p in preferredPartitions.Take(3)) {
                MissionBuilder.PlaceSentinel(mission.Location, p, 0, 2);
            }
        } else {
            // The other branch raises SIGNAL_DAMP security by 20 instead of placing sentinels.
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 20);
        }

        return e;
    }

}

public class VectorArtifact1BA : EventCardTemplate {
    public VectorArtifact1BA() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        StringBuilder st = new StringBuilder();
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        var c1 = crewOrder.First();
        var c2 = crewOrder[1];
        // c1 is the affected crew member named in the card text. c2 appears only in the logs.
        st.AppendLine(String.Format("Our research hasn't yielded any information about the artifacts, but we've learned something about {0}, who was assisting the team. {1} seems to be {2} by the artifact. ", c1.SecondNameAndRank, c1.HeSheIt().StringToTitleCase(), NumericUtilities.Random(new string[] { "entranced", "transfixed", "hypnotised", "mesmerised" })));
        st.AppendLine(String.Format("I can't tell if it's a genuine interest, or something else. "));
        e.EventCardText = st.ToString();

        // The two 60-minute entries mirror each other. c2 records checking on c1, and c1 records
        // being checked on by c2.
        CrewLog cl1 = c2.OpenCrewLog(e.Date.AddMinutes(1));
        cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("{0} asked me to check on {1}. Apparently {2} had gone into some kind of state after being around the artifact. Seems fine now, but more irritable than usual. ", e.Author.SecondNameAndRank, c1.SecondNameAndRank, c1.HeSheIt()));

        CrewLog cl2 = c1.OpenCrewLog(e.Date.AddMinutes(1));
        cl2.LoadLogEvent(e.Date.AddMinutes(60), String.Format("{0} asked {1} to check on me. I must be spooking everyone out. But there's something about those artifacts. When {2} joked we should just dump them, I felt furious for a moment, then nothing. ", e.Author.SecondNameAndRank, c2.SecondNameAndRank, c2.HeSheIt()));

        return e;
    }

}

public class VectorArtifact1BB : EventCardTemplate {
    public VectorArtifact1BB() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.TECH_LAB, PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.WEAPON_LAB, PlacesTemplateManager.PartitionTypes.DORMITORY, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS };
        // The affected partition can be a room or a corridor. The doors changed below surround
        // this partition.
        var targetPartition = mission.Location.PartitionsAccessibleRoomsAndCorridors.Random();

        StringBuilder st = new StringBuilder();
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        var c1 = crewOrder.First();
        var c2 = crewOrder[1];
        st.AppendLine(String.Format("Well, we still don't know much about the artifacts, other than they seem to have a strange effect on some crew members. {0}, who was assisting the research team, had some kind of episode. Locked {1} in {2}. Security subdued {3}, but not easily. ", c1.SecondNameAndRank, c1.HimselfHerselfItself(), targetPartition.FullName, c1.HimHerIt()));
        st.AppendLine(String.Format("It must be related to the artifact. We can't have the crew overriding the security and locking themselves in rooms. I've boosted door security just in case. "));
        e.EventCardText = st.ToString();

        // The toss decides who tells the story: the witness c2 or the affected c1. It has no
        // effect on the door or security changes.
        if (Coin.Toss()) {
            CrewLog cl1 = c2.OpenCrewLog(e.Date.AddMinutes(1));
            cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("So {0} decided to lock {1} in {2}. It was easy enough to get into, but {3} ordered us to boost door security anyway. ", c1.SecondName, c1.HimselfHerselfItself(), targetPartition.FullName, e.Author.SecondNameAndRank));
        } else {
            CrewLog cl1 = c1.OpenCrewLog(e.Date.AddMinutes(1));
            cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("I don't know what came over me. I just panicked. I don't remember it, but {0} said I locked myself in {1}. ", c2.SecondNameAndRank, targetPartition.FullName));
        }

        // The doors are set to OPEN first and then to SECURED_CLOSED_NONDIRECT. Swapping the two
        // calls would change which state is applied last.
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, targetPartition, HackableStates.OPEN);
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, targetPartition, HackableStates.SECURED_CLOSED_NONDIRECT);
        // Adds 20 to door-lock security across the whole location, separate from the doors around
        // the target partition.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 20);

        return e;
    }
}
