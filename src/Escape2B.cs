/*
 * Builds an event card in which the pods refuse to power down, logs the first crew member's
 * reaction, and places sentinels at the location. The crew member comes from
 * GetKnownSubordinatesOrAny. The log takes a species name from
 * MissionBuilder.GetRandomSpeciesName. Sentinel placement runs last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



public class Escape2B : EventCardTemplate
{
    public Escape2B()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew);
        AlienAgentGameModel firstCrewMember = crewMembers.First();

        AlienAgentGameModel secondCrewMember = NumericUtilities.Random(crewMembers.Where(c => c != eventCard.Author && c != firstCrewMember));
        eventCardText.AppendLine($"Incredible. The pods just won't power down. {firstCrewMember.SecondNameAndRank} says it feels like {firstCrewMember.HeSheIt()} is wrangling an animal. ");
        eventCardText.AppendLine($"There's no way we're going to pop them open without some active sentinels around the place. ");

        eventCard.EventCardText = eventCardText.ToString();


        CrewLog comms = firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        // Stamped at ten minutes after the card date, in a log opened at one minute.
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(10), $"These things are vibrating around like a bunch of {MissionBuilder.GetRandomSpeciesName()} jumping beans. Feeling more comfortable with all these sentinels popping up. ");

        // PlaceSentinel is called six times, with identical arguments each time.
        for (int i = 0; i < 6; i++)
        {
            MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
        }

        return eventCard;

    }
}
