/*
 * Builds an event card with one fixed sentence and logs two crew members' nerves before the pods
 * are opened. The text is set first. The crew come from GetKnownSubordinatesOrAny, passed through
 * Shuffle, and the first two entries write the logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Escape3 : EventCardTemplate
{
    public Escape3()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        eventCardText.AppendLine($"We've done all we can to prepare. These damn things are a mystery. There's no way they're staying on the ship once we get at whatever's inside. ");
        eventCard.EventCardText = eventCardText.ToString();

        // ToList turns the shuffled sequence into a list that can be indexed; fewer than two
        // entries make [1] throw ArgumentOutOfRangeException.
        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew).Shuffle().ToList();
        AlienAgentGameModel firstCrewMember = crewMembers.First();
        AlienAgentGameModel secondCrewMember = crewMembers[1];

        CrewLog comms = firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(10), $"It's the day of reckoning. {eventCard.Author.SecondNameAndRank} says we're going to open up the pods. ");

        CrewLog comms2 = secondCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        // Both entries share the ten-minute stamp; this one names the first crew member as well as
        // the author.
        SituationLog logEvent2 = comms2.LoadLogEvent(eventCard.Date.AddMinutes(10), $"Everyone's nervous. {firstCrewMember.SecondName} says {eventCard.Author.SecondNameAndRank} is going to pop the lid on them. I don't care what's inside them anymore - I just want them gone. ");

        return eventCard;

    }
}
