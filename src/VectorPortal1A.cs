/*
 * Builds the event in which crew are reported missing and cannot be located by the ship. The first
 * shuffled non-author crew member reports this and later writes a log. One toss picks both the
 * remedy named in the text and the one applied: five sentinels, or security power raised by 30. A
 * second, independent toss picks which of two log entries is written.
 */
using System.Linq;
using System.Text;
using static AgentGameModel;
using static CrewLog;
using static MissionBuilder;
using static PlacesTemplateManager;
using static HackableStates;

public class VectorPortal1A : EventCardTemplate
{
    public VectorPortal1A()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        // First throws when no crew besides the author is available, so one other member is
        // required.
        var concernedCrewMember = crew.First();
        var curiousCrewMember = crew.ElementAtOrDefault(1);
        var workingCrewMember = crew.ElementAtOrDefault(2);

        StringBuilder eventText = new StringBuilder();

        var sentinels = Coin.Toss();

        eventText.AppendLine($"{concernedCrewMember.SecondNameAndRank} reported some crew are missing. " +
            $"They can't be located by the ship and no-one can find them. Needless to say, this is impossible. " +
            $"{(sentinels ? "We'll increase the number of sentinels just in case" : "It must be an issue with our internal systems. I've directed more power to security. ")} ");

        if (sentinels)
        {
            // Five passes, one sentinel each.
            for (var i = 0; i < 5; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location);
            }
        }
        else
        {
            MissionBuilder.AdjustPower(mission.Location, PowerFactors.SECURITY, 30);
        }


        opsEvent.EventCardText = eventText.ToString();

     
        if (Coin.Toss())
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"I overheard {opsEvent.Author.SecondNameAndRank} say that some crew have gone missing. Wonder if the escape pods are still there? ");
        }
        else
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            // Reuses the earlier sentinels result, so the log names the same order that was
            // applied above.
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"{opsEvent.Author.SecondNameAndRank} has ordered us to {(sentinels ? "place some more sentinels on the ship" : "power up the security systems")}. Wonder what's going on? ");
        }


        return opsEvent;
    }
}
