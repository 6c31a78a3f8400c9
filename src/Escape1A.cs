/*
 * Builds an event card in which two crew members report small drifting ships, then writes a log
 * entry for each of them. Both come from GetKnownSubordinatesOrAny for the author and the location
 * crew. The first entry spots the readings, the second judges the drift, and the same two write
 * the logs. The card text is set before the logs are opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Escape1A : EventCardTemplate
{
    public Escape1A()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew);
        AlienAgentGameModel firstCrewMember = crewMembers.First();

        eventCardText.AppendLine($"We were a few clicks out when {firstCrewMember.FullNameAndRank} picked up some odd readings. Small ships, {firstCrewMember.HeSheIt()} said. Almost entirely powered-down. ");

        // Indexing [1] throws ArgumentOutOfRangeException when the list holds fewer than two crew
        // members.
        AlienAgentGameModel secondCrewMember = crewMembers[1];
        // StringToTitleCase is applied to the pronoun only where it opens a sentence.
        eventCardText.AppendLine($"{secondCrewMember.SecondNameAndRank} noted they were drifting aimlessly. Perhaps dangerously so. {StringUtilities.StringToTitleCase(secondCrewMember.HeSheIt())} suggested we should move in quickly, but cautiously. They don't seem to pose a threat, but we can't be sure. ");

        eventCard.EventCardText = eventCardText.ToString();


        CrewLog comms = firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(10), $"Picked up something {NumericUtilities.Random(new[] { "weird", "unusual", "creepy" })} on the sensors. Probably just a bunch of {NumericUtilities.Random(new[] { "drifters", "pods" })}. We're heading in for a closer look. ");

        // This entry is stamped at twelve minutes, after the first crew member's at ten. That
        // matches its text saying the first one found the readings first.
        CrewLog comms2 = secondCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent2 = comms2.LoadLogEvent(eventCard.Date.AddMinutes(12), $"So {firstCrewMember.SecondName} beat me to it on the sensors. {StringUtilities.StringToTitleCase(firstCrewMember.HeSheIt())} found some escape pods. At least that's what it looks like, but they aren't transmitting. Worse, they were drifting all over the place - likely to collide. I suggested to {eventCard.Author.SecondNameAndRank} that we move in quickly. ");

        return eventCard;

    }
}
