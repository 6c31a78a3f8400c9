/*
 * Builds an event card in which three crew members scan, trace and haul in drifting pods with a
 * reconfigured tractor beam. It logs two of their accounts and adjusts the location's security.
 * All three come from GetKnownOrAnyCrewMembers in list order. The security change runs last, on
 * every call, after the text and logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



public class Escape1AB : EventCardTemplate
{
    public Escape1AB()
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
        // Needs at least three entries; [2] throws ArgumentOutOfRangeException on a shorter list.
        AlienAgentGameModel thirdCrewMember = crewMembers[2];

        eventCardText.AppendLine($"Looks like drifters. Not uncommon around here. Strangely, scans by {firstCrewMember.SecondNameAndRank} didn't show any wreckage, nor could {secondCrewMember.SecondName} find out where they came from. ");
        eventCardText.AppendLine($"We'd ordinarily send a shuttle out, but {thirdCrewMember.SecondNameAndRank} suggested {thirdCrewMember.HeSheIt()} reconfigure our tractor beam to lock onto them. It didn't take long to bring them in, and it was far safer than a shuttle. ");

        eventCard.EventCardText = eventCardText.ToString();


        CrewLog comms = firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(12), "This is eerie. We've encountered pods before, but the wreckage is never far away. No debris, no ship, just the pods. ");

        // The first and third crew members write logs; the second, who traced the pods, writes
        // none. Both entries share the twelve-minute stamp.
        CrewLog comms2 = thirdCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent2 = comms2.LoadLogEvent(eventCard.Date.AddMinutes(12), "Finally had a chance to try out those changes to the tractor beam. It's usually only used for docking at port, but boosting the power to the ship's signal detection system can help focus the beam wherever we want. ");

        // Passes 30 for the SIGNAL_DAMP factor; it is the only call in this card that targets the
        // location's security.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 30);

        return eventCard;

    }
}
