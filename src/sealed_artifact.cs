/*
 * Event card templates for the branch where the artifacts are quarantined. VectorArtifact1A moves
 * the artifacts into preferred rooms and then either secures the doors around up to three of them
 * or raises signal damping. VectorArtifact1AA raises atmosphere power after the shield fails. In
 * VectorArtifact1AB a toss sets SECURITY power up or down by 20. VectorArtifact2A covers the
 * attempt to dump the artifacts, with two tosses for which crew text appears and which power
 * factor drops. Each builds its text in a StringBuilder and picks crew from CrewAvailable without
 * the author.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorArtifact1A : EventCardTemplate
{
    public VectorArtifact1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        StringBuilder st = new StringBuilder();
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.TECH_LAB, PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.WEAPON_LAB };
        // Priority rooms come first because true sorts ahead of false in a descending order. The
        // stable sort keeps the shuffled order within each group. At least two accessible rooms
        // must exist for the indices used below.
        List < PartitionGameModel > preferredPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();
        List<AlienAgentGameModel> deadCrew = mission.Location.Crew.Where(c => c.IsDead).ToList();
        if (deadCrew.Any()) {
            // With three dead crew, this still says "deaths" but names only the first two.
            st.AppendLine(String.Format("The {0} of {1} is a reminder of how dangerous this mission has become. I've given the order to quarantine the artifacts in {2}, {3}, and anywhere else that can be secured. ", deadCrew.Count > 1?"deaths" : "death", deadCrew.Take(2).Select(c => c.SecondName).JoinAsString(",", "and", true, true), preferredPartitions.First().FullName, preferredPartitions[1].FullName));
        } else {
            st.AppendLine(String.Format("While there haven't been any serious tragedies yet, we can't be too complacent. I've given the order to quarantine the artifacts in {0}, {1}, and anywhere else that can be secured. ", preferredPartitions.First().FullName, preferredPartitions[1].FullName));
        }
        e.EventCardText = st.ToString();

        // c1 and c2 are read by position, so at least two available crew other than the author are
        // needed.
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        var c1 = crewOrder.First();
        CrewLog cl1 = c1.OpenCrewLog(e.Date.AddMinutes(1));
        // c1 reports carrying the artifact to the first preferred room, the same room the card
        // text names first.
        cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("{0} ordered me to take one of those things to {1} for quarantining. {2}. ", e.Author.SecondNameAndRank, preferredPartitions.First().FullName, NumericUtilities.Random(new string[] { "Seemed pretty harmless", "Can't explain it, but when I dropped it off, it felt like the room was full of people" })));
        var c2 = crewOrder[1];
        // One toss sets both the wording of c2's log and which security change is made. This keeps
        // the log and the game state in step.
        var toggle = Coin.Toss();
        CrewLog cl2 = c2.OpenCrewLog(e.Date.AddMinutes(1));
        cl2.LoadLogEvent(e.Date.AddMinutes(60), String.Format("{0} wants the things quarantined. We've {1} for good measure. ", e.Author.SecondNameAndRank, toggle?"increased door security":"boosted security's signal detection"));
        if (toggle) {
            // Up to three preferred rooms have their surrounding doors set to
            // SECURED_CLOSED_NONDIRECT. The list order puts priority room types first.
            foreach (var p in preferredPartitions.Take(3)) {
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, p, HackableStates.SECURED_CLOSED_NONDIRECT);
            }
        } else {
            // The other branch applies the same signal-damping change as the study branch, +20 to
            // SIGNAL_DAMP.
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 20);
        }

        return e;
    }

}

public class VectorArtifact1AA : EventCardTemplate {
    public VectorArtifact1AA() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        StringBuilder st = new StringBuilder();
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        // Only one crew member is needed here, since c1 writes the single log and the card text
        // names no one.
        var c1 = crewOrder.First();
        st.AppendLine(String.Format("And so things get even more mysterious. Our quarantining shield doesn't appear to have much of an effect. In fact, it's become hazardous to leave it on. "));
        st.AppendLine(String.Format("It can't be contained, it seems. This leaves us only one option: to destroy it. "));
        CrewLog cl1 = c1.OpenCrewLog(e.Date.AddMinutes(1));
        cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("This is a new one. Our quarantine shield not only failed to contain the artifact, it actually increased radiation levels. We've had to direct some power to life support to try and clean the atmosphere. "));
        // This always adds 20 to ATMOSPHERE power, with no toss. It is the state change that c1's
        // log describes.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);
        e.EventCardText = st.ToString();

        return e;
    }
}
public class VectorArtifact1AB : EventCardTemplate {
    public VectorArtifact1AB() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        StringBuilder st = new StringBuilder();
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        var c1 = crewOrder.First();
        st.AppendLine(String.Format("There is certainly something wrong with these things. The moment the quarantine shield went up, some kind of energy surge brought it back down again. "));
        st.AppendLine(String.Format("We're out of options. We must get them off the ship. "));
        // One toss controls three parts of c1's log and the sign of the power change. A true
        // result gives "agree" and +20, and false gives "disagree" and -20.
        var alt = Coin.Toss();
        CrewLog cl1 = c1.OpenCrewLog(e.Date.AddMinutes(1));
        cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("Can't seem to throw a containment field around the artifacts. I {0} with {1}. {2}. {3}.", alt?"agree":"disagree", e.Author.SecondName, alt?"There's something wrong with these things":"It might not have anything to do with the artifacts", alt?"I'm boosting the security":"It's probably some interference from our signal dampeners. I'll decrease them"));
        // Both branches change the same SECURITY power factor. Only the sign differs.
        if (alt) {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
        } else {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, -20);
        }
        e.EventCardText = st.ToString();

        return e;
    }

}
public class VectorArtifact2A : EventCardTemplate {
    public VectorArtifact2A() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        StringBuilder st = new StringBuilder();
        // c1, c2 and c3 are read by position, so at least three available crew other than the
        // author are needed, even though c2 appears only in the second text branch.
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        var c1 = crewOrder.First();
        var c2 = crewOrder[1];
        var c3 = crewOrder[2];
        st.AppendLine(String.Format("We can't safely destroy it, not after what happened with the shields. We made the call to just dump the things. "));
        // This toss chooses between two versions of how c1 reacted. Only the second version brings
        // in c2.
        if (Coin.Toss()) {
            st.AppendLine(String.Format("It's as though they knew. {0} was the first to be affected. {1} {2}. ", c1.SecondNameAndRank, c1.HeSheIt().StringToTitleCase(), NumericUtilities.Random(new string[] { "just froze", "started panicking", "began hyperventilating", "ran out of the room", "tried to stop us" })));
        } else {
            st.AppendLine(String.Format("There must be something alive in these things. When {0} tried to move them, he collapsed. I ordered {1} to take {2} away for treatment, but {3} refused. ", c1.SecondNameAndRank, c2.SecondNameAndRank, c1.HimHerIt(), c2.HeSheIt()));
        }
        // pwr chooses the surge text, and the same value later chooses the power change. True
        // gives the gravity text and lowers ATMOSPHERE by 20, and false gives the lights text and
        // lowers LIGHTS by 20.
        var pwr = Coin.Toss();
        st.AppendLine(String.Format("And that's not all. Moments later, a power surge disrupted most of our systems, {0}. Once we get everything back on line, we'll try to get a distress call out. ", pwr?"knocking out the artifical gravity":"knocking the lights down"));
        // c3 writes the log no matter which branch ran, and it always names c1 as the one who
        // reacted.
        CrewLog cl1 = c3.OpenCrewLog(e.Date.AddMinutes(1));
        cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("We decided to shoot the artifacts out the airlock, but we didn't get far. {0} seems to have flipped out and no-one else wants to go near those things. {1} can't seem to get anyone to follow the order. ", c1.SecondName, e.Author.SecondNameAndRank));
        if (pwr) {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, -20);
        } else {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.LIGHTS, -20);
        }
        e.EventCardText = st.ToString();

        return e;
    }
}
