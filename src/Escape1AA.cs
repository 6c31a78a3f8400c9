/*
 * Builds an event card in which the author directs four crew members to deal with drifting escape
 * pods, then logs the views of two of them. Two crew members come from GetKnownOrAnyCrewMembers. A
 * second call, GetKnownSubordinatesOrAny, receives those two as an extra list and supplies the two
 * subordinates who fly the shuttle. The text is assembled across both lookups and set on the card,
 * and the two log entries follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



public class Escape1AA : EventCardTemplate
{
    public Escape1AA()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownOrAnyCrewMembers(eventCard.Author, mission.Location.Crew);
        AlienAgentGameModel firstCrewMember = crewMembers.First();
        // The list must hold at least two entries; [1] throws ArgumentOutOfRangeException
        // otherwise.
        AlienAgentGameModel secondCrewMember = crewMembers[1];

        List<AlienAgentGameModel> subordinates = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew, new List<AlienAgentGameModel>() { firstCrewMember, secondCrewMember });
        AlienAgentGameModel firstSubordinate = subordinates.First();

        eventCardText.AppendLine($"Escape pods, dozens of them. All silently drifting. I asked {firstCrewMember.SecondNameAndRank} to scan for wreckage, but there was none. {secondCrewMember.SecondNameAndRank} tried to plot a course to their origin, but the trajectories were too irregular. ");
        eventCardText.AppendLine($"{firstSubordinate.SecondNameAndRank} suggested sending a shuttle to retrieve them. It'll take a while to bring them in, but without a tractor beam, it was our only option. ");

        // Read after the first shuttle line is appended; it too needs a second entry in the
        // subordinate list.
        AlienAgentGameModel secondSubordinate = subordinates[1];
        eventCardText.AppendLine($"{StringUtilities.StringToTitleCase(firstSubordinate.HeSheIt())} took {secondSubordinate.SecondNameAndRank} and quickly moved out to intercept. ");
        eventCard.EventCardText = eventCardText.ToString();

        CrewLog comms = secondCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} had me trying to retrace the pods' course. All possible vectors seemed to lead nowhere. It's as though they're being piloted, but that doesn't make sense. ");

        CrewLog comms2 = secondSubordinate.OpenCrewLog(eventCard.Date.AddMinutes(1));
        // Stamped at thirteen minutes, one after the other entry at twelve, so the two logs keep a
        // fixed order by time. The opening phrase is one of four handed to
        // NumericUtilities.Random.
        SituationLog logEvent2 = comms2.LoadLogEvent(eventCard.Date.AddMinutes(13), $"{NumericUtilities.Random(new[] { "Just great", "Well, this is fantastic", "Here we go again", "It's always me" })}. {eventCard.Author.SecondNameAndRank} has sent me and {secondCrewMember.SecondName} to go and bring the drifters back. Let's hope they're as silent as they seem. ");


        return eventCard;

    }
}
