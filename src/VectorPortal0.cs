/*
 * Builds the event in which navigation will not lock a waypoint after the order to leave the
 * sector. The author is left out of a shuffled crew list; the first member is named in the card
 * text, and the second may write a log. One toss chooses who logs. Either the first member logs
 * with no change to the ship, or the second logs, and that member's own toss raises or lowers
 * signal dampening by 30 to match the log's wording.
 */
using System.Linq;
using System.Text;
using static AgentGameModel;
using static CrewLog;
using static MissionBuilder;
using static PlacesTemplateManager;
using static HackableStates;

public class VectorPortal0 : EventCardTemplate
{
    public VectorPortal0()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventText = new StringBuilder();

        // At least two crew besides the author are needed; the unused workingCrewMember is null
        // without a third.
        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        var curiousCrewMember = crew.First();
        var concernedCrewMember = crew[1];
        var workingCrewMember = crew.ElementAtOrDefault(2);

        eventText.AppendLine($"I've given the order to leave the sector, but the ship's navigation system isn't responding as it should. " +
            $"{curiousCrewMember.SecondNameAndRank} says {curiousCrewMember.HeSheIt()} can't lock in a waypoint. It may take some time before we get going. ");

        opsEvent.EventCardText = eventText.ToString();

        // This branch only writes a log; no security or power value changes.
        if (Coin.Toss())
        {
            var log = curiousCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"We're all keen to get going, but I can't plot a course. The system won't let me. Something's interfering with it. ");
        }
        else
        {
            // One result drives both the log sentence and the sign of the adjustment below, so the
            // log always describes what was done.
            var defensive = Coin.Toss();

            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"Nothing is going right. {curiousCrewMember.SecondNameAndRank} says {curiousCrewMember.HeSheIt()} can't even plot a course. Something about interference. " +
                $"{(defensive ? "I'll boost the signal dampeners" : "I'll lower the signal dampeners just in case it's our internal systems")}. ");

            if (defensive)
            {
                // The value is +30 when defensive and -30 otherwise, the same size either way.
                MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.SIGNAL_DAMP, 30);
            }
            else
            {
                MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.SIGNAL_DAMP, -30);
            }
        }



        return opsEvent;
    }
}
