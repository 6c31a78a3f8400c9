/*
 * Builds the event in which the crew try to cut the portal's link by boosting signal dampening.
 * One non-author crew member is picked, named in the card text and made the author of a log entry.
 * Security power and signal dampening each rise by 20 whatever the outcome. A toss then only
 * chooses whether the log reports the plan or its failure.
 */
using System.Linq;
using System.Text;
using static AgentGameModel;
using static CrewLog;
using static MissionBuilder;
using static PlacesTemplateManager;
using static HackableStates;

public class VectorPortal2A : EventCardTemplate
{
    public VectorPortal2A()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventText = new StringBuilder();

        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        // First throws when no other crew is available, so one member besides the author is
        // required.
        var concernedCrewMember = crew.First();

        eventText.AppendLine($"We have to get rid of that portal or whatever it is. {concernedCrewMember.SecondNameAndRank} thinks it's being projected from outside the ship. " +
            $"If we boost the signal dampening, we might be able to sever the link. ");

        // Both changes are made before the toss and apart from it, so either log entry follows the
        // same ship state.
        MissionBuilder.AdjustPower(mission.Location, PowerFactors.SECURITY, 20);
        MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.SIGNAL_DAMP, 20);

        opsEvent.EventCardText = eventText.ToString();


        if (Coin.Toss())
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"{opsEvent.Author.SecondNameAndRank} took my advice on the portal. Looks like there's another origin point, but it isn't on the ship. If I power up the signal dampening, then we could cut the cord. ");
        }
        else
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"I could have sworn that would work. I tried using the signal dampener to break the connection between this side of the portal and wherever it originated from. No luck. ");
        }

        return opsEvent;
    }
}
