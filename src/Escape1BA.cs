/*
 * Builds an event card in which the crew decide to retrieve threatening escape pods with an armed
 * shuttle, and logs the two subordinates who go along. GetKnownSubordinatesOrAny is called twice.
 * The first call gives the two crew members who voice suspicion and propose the shuttle. The
 * second call gets those two as an extra list and supplies the shuttle's companions. The second
 * crew member leads in the text, while only the two companions write logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



public class Escape1BA : EventCardTemplate
{
    public Escape1BA()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew);
        AlienAgentGameModel firstCrewMember = crewMembers.First();

        eventCardText.AppendLine($"Escape pods. It's hard to tell if they were coming for us, but it wouldn't be unusual for them to lock onto a nearby ship. ");
        eventCardText.AppendLine($"But the crew is uneasy. The pods have power and life support, but they aren't broadcasting a signal. {firstCrewMember.SecondNameAndRank} thinks they look threatening, and I happen to agree. Something is controlling them. ");

        // Indexing [1] throws ArgumentOutOfRangeException unless the first lookup returned two or
        // more crew members.
        AlienAgentGameModel secondCrewMember = crewMembers[1];
        eventCardText.AppendLine($"We've got no choice. We have to open them up. The question is how to safely get a hold of them. {secondCrewMember.SecondNameAndRank} suggests sending an armed shuttle. It's an aggressive posture, but until we can get a reading on whatever's inside, we'll have to take that chance. ");

        // The same two-entry requirement applies to this list, through subordinates[1] below.
        List<AlienAgentGameModel> subordinates = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew, new List<AlienAgentGameModel>() { firstCrewMember, secondCrewMember });
        AlienAgentGameModel firstSubordinate = subordinates.First();
        AlienAgentGameModel secondSubordinate = subordinates[1];

        // The shuttle line names the second crew member with rank and the companions by second
        // name only.
        eventCardText.AppendLine($"{secondCrewMember.SecondNameAndRank} took {firstSubordinate.SecondName} and {secondSubordinate.SecondName}. They moved out to intercept and shepherd them back. ");

        eventCard.EventCardText = eventCardText.ToString();


        CrewLog comms = firstSubordinate.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(10), $"Heading out with {secondCrewMember.SecondNameAndRank} and {secondSubordinate.SecondName}. I've retrieved pods before, but there's something about these things. The way they move... it's not natural. ");

        CrewLog comms2 = secondSubordinate.OpenCrewLog(eventCard.Date.AddMinutes(1));
        // Both logs share the ten-minute stamp; this one refers back to the first companion by
        // name and uses HimHerIt for the pronoun.
        SituationLog logEvent2 = comms2.LoadLogEvent(eventCard.Date.AddMinutes(10), $"Joining {secondCrewMember.SecondNameAndRank} and {firstSubordinate.SecondName} to scoop up the pods. {firstSubordinate.SecondName} looks jumpy. I'll keep {firstSubordinate.HimHerIt()} away from the fire controls. ");


        return eventCard;

    }
}
