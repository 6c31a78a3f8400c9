/*
 * Builds the event in which a harmless-looking spatial rift moves crew between points on the ship.
 * After the card text and the sentinel or power change, two positions in a shuffled room list
 * supply the rift's entry and exit. A toss picks the log. One entry tells of the second crew
 * member's trip between the two rooms. The other tells of the first member's plan to go through,
 * after which that member is marked dead.
 */
using System.Linq;
using System.Text;
using static AgentGameModel;
using static CrewLog;
using static MissionBuilder;
using static PlacesTemplateManager;
using static HackableStates;

public class VectorPortal1B : EventCardTemplate
{
    public VectorPortal1B()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var opsEvent = new EventCard(mission, this, predecessorEvent);

        // At least two crew besides the author are needed; the unused workingCrewMember is null
        // without a third.
        var crew = mission.Location.CrewAvailable.Where(c => c != opsEvent.Author).Shuffle().ToList();
        var concernedCrewMember = crew.First();
        var curiousCrewMember = crew[1];
        var workingCrewMember = crew.ElementAtOrDefault(2);

        StringBuilder eventText = new StringBuilder();

        // When true, five sentinels are placed and the text speaks of sentinels. When false,
        // security power gets +30 and the text speaks of raised power.
        var sentinels = Coin.Toss();

        eventText.AppendLine($"I'm finding it hard to believe, but the ship has become home to some kind of spatial rift. It's seemingly harmless. Some of the crew have walked through it, only to come out at another point on the ship. ");
        eventText.AppendLine($"It is of course a threat and the crew have been ordered to stay away from it until we can study it. ");
        eventText.AppendLine($"{(sentinels ? "It may be localised to the ship, but I can't be sure. We'll put some more sentinels in for good measure" : "It seems to be draining the ship's power, so I've increased life support just in case")}. ");

        if (sentinels)
        {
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


        // Reading index 1 requires at least two accessible rooms; with fewer,
        // ArgumentOutOfRangeException is thrown.
        var randomPrimaryRoom = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        var locationPartition = randomPrimaryRoom.First();
        var anotherLocationPartition = randomPrimaryRoom[1];


        if (Coin.Toss())
        {
            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            // The first room is where the rift opened and the second is where the traveller came
            // out.
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"{curiousCrewMember.SecondName} says {curiousCrewMember.HeSheIt()} walked through the rift. " +
                $"It opened in {locationPartition.FullName} and zapped {curiousCrewMember.HimHerIt()} to {anotherLocationPartition.FullName}. ");
        }
        else
        {

            var log = concernedCrewMember.OpenCrewLog(opsEvent.Date.AddMinutes(1));
            log.LoadLogEvent(opsEvent.Date.AddMinutes(12), $"The rift just opened in {locationPartition.FullName}. {opsEvent.Author.SecondNameAndRank} ordered us to leave it alone, but I might sneak through. ");

            // The member is marked dead after the log entry is loaded, so the entry is still
            // written under this member's name.
            concernedCrewMember.IsDead = true;
        }


        return opsEvent;
    }
}
