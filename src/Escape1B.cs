/*
 * Builds an event card in which two crew members report small powered ships moving toward the
 * author's ship, and logs one entry from the first of them. Both crew members come from
 * GetKnownSubordinatesOrAny in list order. The second appears only in the card text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



public class Escape1B : EventCardTemplate
{
    public Escape1B()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew);
        AlienAgentGameModel firstCrewMember = crewMembers.First();

        eventCardText.AppendLine($"{firstCrewMember.FullNameAndRank} alerted me to some unusual readings. {StringUtilities.StringToTitleCase(firstCrewMember.HeSheIt())} said they looked like ships, but too small to be out on their own. ");

        // Indexing [1] requires at least two returned crew members, or ArgumentOutOfRangeException
        // is thrown.
        AlienAgentGameModel secondCrewMember = crewMembers[1];
        eventCardText.AppendLine($"{secondCrewMember.SecondNameAndRank} traced their paths. Seems as though they're powered, but not broadcasting. They're moving erratically toward us, but they don't seem threatening. {StringUtilities.StringToTitleCase(secondCrewMember.HeSheIt())} suggested we track them and raise shields just in case. ");

        eventCard.EventCardText = eventCardText.ToString();

        CrewLog comms = firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        // The word array passed to NumericUtilities.Random holds a single entry. The entry is
        // stamped ten minutes after the card date, with the log opened at one minute.
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(10), $"Picked up some kind of {NumericUtilities.Random(new[] { "threat" })} on the sensors. We're too far away to see what they are, but they're far too small to be out here without a mothership. Oddly, they seem to moving toward us. {eventCard.Author.SecondNameAndRank} ordered us to raise the shields. ");



        return eventCard;

    }
}
