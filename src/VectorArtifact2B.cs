/*
 * Builds the card where the artifacts are dumped. Four random crew members other than the author
 * fill the text, and one toss picks how the first of them reacts. Two others are then killed in a
 * random room or corridor, and their corpses are placed there. Five sentinels are added. The
 * deaths and sentinels happen whatever the toss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

public class VectorArtifact2B : EventCardTemplate
{
    public VectorArtifact2B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        // The author is excluded, so the card never names its writer among the affected crew. The
        // shuffle makes each pick random, and indexing [3] needs at least four other crew members.
        var crew = mission.Location.CrewAvailable
        .Where( c => c != e.Author )
            .Shuffle()
            .ToList();



        AlienAgentGameModel agent0 = crew.First();
        AlienAgentGameModel agent1 = crew[1];
        AlienAgentGameModel agent2 = crew[2];
        AlienAgentGameModel agent3 = crew[3];
        cardBuilder.AppendLine($"We couldn't take the risk. The crew was becoming more agitated the longer these things stay aboard. We needed to dump them. ");
        // The reaction phrase comes from NumericUtilities.Random over five alternatives. agent1 is
        // named only in the other branch.
        if (Coin.Toss())
            cardBuilder.AppendLine($"It's as though they knew. {agent0.SecondNameAndRank} was the first to be affected. {StringUtilities.StringToTitleCase(agent0.HeSheIt())} {NumericUtilities.Random("just froze", "started panicking", "began hyperventilating", "ran out of the room", "tried to stop us")}. ");
        else
            cardBuilder.AppendLine($"There must be something alive in these things. When {agent0.SecondNameAndRank} tried to move them, he collapsed. I ordered {agent1.SecondNameAndRank} to take {agent0.HimHerIt()} away for treatment, but {agent1.HimHerIt()} refused. ");

        var roomTemplates = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
          PlacesTemplateManager.PartitionTypes.CARGO_HOLD,
          PlacesTemplateManager.PartitionTypes.STOREROOM,
          PlacesTemplateManager.PartitionTypes.TECH_LAB,
          PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
          PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
          PlacesTemplateManager.PartitionTypes.DORMITORY,
           PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS
      };

        // Rooms and corridors both qualify, unlike the rooms-only lists the invasion cards use, so
        // the fight can be set in a corridor.
        var room = NumericUtilities.Random(mission.Location.PartitionsAccessibleRoomsAndCorridors);

        cardBuilder.AppendLine($"But that's not the worst of it. {agent2.SecondNameAndRank} and {agent3.SecondNameAndRank} turned on each other. What started as an argument eventually led to them tearing each other apart. Both died in {room.FullName} before security could get there. ");
        // Both corpses go into the same partition the text names, so the account matches the map.
        MissionBuilder.PlaceCorpse(mission.Location, room, agent2);
        MissionBuilder.PlaceCorpse(mission.Location, room, agent3);
        cardBuilder.AppendLine($"There's no way the crew can find out about this. I've ordered the security team to keep quiet. They're already concerned about the sentinels popping up all over the ship. ");

        for (int i = 0; i < 5; ++i)
        {
            MissionBuilder.PlaceSentinel(mission.Location);
        }


        e.EventCardText = cardBuilder.ToString();


        return e;
    }
}
