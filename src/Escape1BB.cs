/*
 * Builds an event card in which the crew decide to catch tumbling escape pods with a tractor beam
 * instead of shields. It logs the beam operator's plan and then changes the location's security
 * power. The first crew member comes from GetKnownSubordinatesOrAny. The second is picked by
 * NumericUtilities.Random from the same list minus the author and the first. The power change
 * comes last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



public class Escape1BB : EventCardTemplate
{
    public Escape1BB()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewMembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew);
        AlienAgentGameModel firstCrewMember = crewMembers.First();

        // Filtering out both the author and the first crew member keeps the two named crew members
        // distinct from each other and from the narrator.
        AlienAgentGameModel secondCrewMember = NumericUtilities.Random(crewMembers.Where(c => c != eventCard.Author && c != firstCrewMember));
        eventCardText.AppendLine($"Escape pods. Damn things are flying all over the place. {firstCrewMember.SecondNameAndRank} scanned for weapons and they're unarmed. But that doesn't mean they won't fly into us. ");
        eventCardText.AppendLine($"{firstCrewMember.SecondName} suggested raising the shields, but we don't want to destroy them. {secondCrewMember.SecondNameAndRank} thinks {secondCrewMember.HeSheIt()} can adjust the tractor beam to lock onto the pods. It's worth a try. ");

        eventCard.EventCardText = eventCardText.ToString();


        // Only the second crew member, who proposes the beam change, writes a log, stamped at ten
        // minutes.
        CrewLog comms = secondCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
        SituationLog logEvent = comms.LoadLogEvent(eventCard.Date.AddMinutes(10), $"{eventCard.Author.SecondNameAndRank} thinks the shields will just destroy the pods on impact. If I divert power away from the security systems, I should be able to focus the beam to try and 'catch' them. ");

        // The float overload of AdjustPower is a multiplier: 0.5 about halves the security share,
        // matching the log about diverting power away from security.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 0.5f);


        return eventCard;

    }
}
