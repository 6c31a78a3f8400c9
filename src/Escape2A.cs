/*
 * Builds an event card in which three crew members fail to read the gathered pods and boost power
 * to try again. It changes two location settings and logs the first crew member's account. The
 * crew come from GetKnownOrAnyCrewMembers in list order, so the list needs at least three entries.
 * Both adjustments run on every call, before the text is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Escape2A : EventCardTemplate
{
    public Escape2A()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownOrAnyCrewMembers(eventCard.Author, mission.Location.Crew);
        AlienAgentGameModel firstCrewMember = crewMembers.First();
        AlienAgentGameModel secondCrewMember = crewMembers[1];
        AlienAgentGameModel thirdCrewMember = crewMembers[2];

        eventCardText.AppendLine($"We've gathered up all the pods. Damn things are creeping out the crew. {firstCrewMember.SecondNameAndRank} says there's a faint signal, but can't get a lock on it. Strangely, {secondCrewMember.SecondNameAndRank} still can't get a definite reading on whether they contain a life sign or not. ");
        eventCardText.AppendLine($"I want to see if we can pierce their shells one last time before opening them up. {thirdCrewMember.SecondNameAndRank} has diverted as much power as we can to the sensors.");

        // Passes 20 both to AdjustPower for the SECURITY factor, as an integer rather than the
        // float used in Escape1BB, and to AdjustSecurity for WATCHER_POWER.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 20);
        eventCard.EventCardText = eventCardText.ToString();
 

        CrewLog comms = firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        // The log names the third crew member, who made the power change, and is stamped at twelve
        // minutes.
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Still can't peer into the pods. Something's blocking me. I can't tell if the pod has some kind of security system, or if something's interfering with it. {thirdCrewMember.SecondNameAndRank} is boosting power to signal detection, so let's see if that works. ");

        return eventCard;

    }
}
