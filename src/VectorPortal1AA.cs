/*
 * Builds the event in which three named crew members and others have vanished. It needs at least
 * five available crew besides the author, since indexes 0 to 4 are read and a shorter list throws.
 * Watcher power rises by 40 and sentinel power falls by 10, then the three missing members are
 * marked dead. A toss chooses which of two log entries the fourth member writes; one of them names
 * a randomly chosen accessible room.
 */
using System.Linq;
using System.Text;
using static AgentGameModel;
using static CrewLog;
using static MissionBuilder;
using static PlacesTemplateManager;
using static HackableStates;

public class VectorPortal1AA : EventCardTemplate
{
    public VectorPortal1AA()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventText = new StringBuilder();

        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        var missingCrewMember1 = crew[0];
        var missingCrewMember2 = crew[1];
        var missingCrewMember3 = crew[2];
        var concernedCrewMember = crew[3];
        var curiousCrewMember = crew[4];

        // The names go into the text before the members are marked dead below.
        eventText.AppendLine($"There's no doubting it. {missingCrewMember1.SecondName}, {missingCrewMember2.SecondName}, {missingCrewMember3.SecondName} " +
            $"and several others have just vanished. I've ordered all crew to gather and not let each other out of sight. " +
            $"I'm boosting the Watchers to see if we can detect any trace of them. ");

        // Both security changes are unconditional. The second log entry speaks of the Watchers
        // drawing power from the sentinels, which these two calls mirror.
        MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.WATCHER_POWER, 40);
        MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.SENTINEL_POWER, -10);

        missingCrewMember1.IsDead = true;
        missingCrewMember2.IsDead = true;
        missingCrewMember3.IsDead = true;

        opsEvent.EventCardText = eventText.ToString();

        // Reading index 1 requires at least two accessible rooms; with fewer,
        // ArgumentOutOfRangeException is thrown.
        var randomPrimaryRoom = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        var locationPartition = randomPrimaryRoom.First();
        var anotherLocationPartition = randomPrimaryRoom[1];


        if (Coin.Toss())
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"The crew are disappearing and no-one knows how. I remember talking to {missingCrewMember2.SecondName} just a few hours ago. " +
                $"{opsEvent.Author.SecondNameAndRank} has ordered us to gather together. Me, {concernedCrewMember.SecondName} and a few others are in {locationPartition.FullName}. ");
        }
        else
        {

            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"Not sure why {opsEvent.Author.SecondNameAndRank} has ordered a boost to the Watchers. The crew has just gone. The Watchers are just going to draw power away from the sentinels. ");
        }

        return opsEvent;
    }
}
