/*
 * Builds the first artifact event card. GenerateEvent writes the card text, picks three crew other
 * than the author, and gives two of them crew logs about the third. On a coin toss it places that
 * third member's corpse in a random room and adds a death entry to the first log. The illness
 * wording changes if any partition's name begins with a medical word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorArtifact0 : EventCardTemplate {

    public VectorArtifact0() {
        // Constructor arguments are days, hours, minutes, seconds and milliseconds, so this is 1
        // day 3 hours, or 27 hours.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard e = new EventCard(mission, this, predecessorEvent);
        StringBuilder st = new StringBuilder();
        st.AppendLine(String.Format("We've taken on some mysterious guests: a bunch of strange artifacts. "));
        HashSet<string> medRooms = new HashSet<string>() {"medical","med","sick","hospital"};
        // Only the lower-cased first word of each template name is checked. "Medical Bay" gives
        // "medical" and matches, but "Crew Medical" gives "crew" and does not. One match in any
        // partition selects the treatment wording.
        bool isInMedicalRoom = mission.Location.Partitions.Where(p => medRooms.Contains(p.templateName.ToLower().Split(' ').First())).Any();
        st.AppendLine(String.Format("The crew is having varied reactions. Some want them jettisoned, others want to take them home. Worryingly, a few of the crew have taken ill and {0}. ", isInMedicalRoom ? "are receiving treatment for anxiety" : "retired to their quarters"));
        // The author is left out, and c1 to c3 are read by position, so at least three other
        // available crew are needed. With fewer, First or the list indexer throws.
        List<AlienAgentGameModel> crewOrder = mission.Location.CrewAvailable.Where(c => c != e.Author).Shuffle().ToList();
        var c1 = crewOrder.First();
        var c2 = crewOrder[1];
        var c3 = crewOrder[2];
        // c1 and c3 write logs that disagree about c2. Each log opens one minute after the card
        // date, and the entries land at 12 and 14 minutes.
        CrewLog cl1 = c1.OpenCrewLog(e.Date.AddMinutes(1));
        cl1.LoadLogEvent(e.Date.AddMinutes(12), String.Format("Not sure why we're keeping these artifacts around. {0} had some kind of panic attack when {1} saw them. ", c2.SecondName, c2.HeSheIt()));
        CrewLog cl2 = c3.OpenCrewLog(e.Date.AddMinutes(1));
        cl2.LoadLogEvent(e.Date.AddMinutes(14), String.Format("Not sure why everyone's so concerned about {0}. {1} has always been jumpy. These artifacts are a great find. ", c2.SecondName, c2.HeSheIt().StringToTitleCase()));

        // The target room is picked before the toss, even when no corpse is placed.
        var targetPartition = mission.Location.PartitionsAccessibleRoomsOnly.Random();
        if (Coin.Toss()) {
            MissionBuilder.PlaceCorpse(mission.Location, targetPartition, c2, true, false, false);
            // This toss only chooses which of the two death entries goes into c1's log at 60
            // minutes.
            if (Coin.Toss()) {
                cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("Tragedy. {0} was found dead in {1}. There were no signs of injury, but {2} face suggests {3} saw something frightening. ", c2.SecondName, targetPartition.FullName, c2.HisHerIts(), c2.HeSheIt()));
            } else {
                cl1.LoadLogEvent(e.Date.AddMinutes(60), String.Format("I knew there was something wrong. {0} was found dead in {1}. Looks like {2} {3} had been {4} by something. Some said {5} did it to {6}. ", c2.SecondName, targetPartition.FullName, c2.HisHerIts(), NumericUtilities.Random(new string[] { "eyes", "face", "neck" }), NumericUtilities.Random(new string[] { "clawed", "scratched", "shredded" }), c2.HeSheIt(), c2.HimselfHerselfItself()));
            }
        }

        // Only the StringBuilder text goes on the card. The logs and the corpse live in the
        // mission state.
        e.EventCardText = st.ToString();
        return e;
    }

}
