/*
 * Builds the artifact lifeform card. toss1 and toss2 choose the author's lines and are kept for
 * later use. toss1 decides which set of crew logs is written and toss2 whether the bridge doors
 * are changed. Four random crew members other than the author fill the roles: under toss1, agent0
 * and agent1 argue and agent2 reports, and otherwise agent1 locks himself in a room and is killed.
 * One corpse is placed in either case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

public class VectorArtifact3 : EventCardTemplate
{

    public VectorArtifact3()
    {
        // Three hours, shorter than the one day and three hours of the invasion cards.
        TimeToAdd = new TimeSpan(0, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var e = new EventCard(mission, this, predecessorEvent);
        var cardBuilder = new StringBuilder();

        cardBuilder.AppendLine($"There's no denying it anymore. The sensors have picked up some kind of lifeform, but the signal is inconsistent. One moment it's there, the next it's gone. ");
        // Kept so that the divided-crew text (true) goes with the argument logs below and the
        // spooked text (false) goes with the lockout logs.
        var toss1 = Coin.Toss();
        if(!toss1)
            cardBuilder.AppendLine($"The crew is spooked. Some have locked themselves in a room, others seem to be talking gibberish. ");
        else
            cardBuilder.AppendLine($"The crew is divided. Some seem entranced by the artifacts, others are fearful. Yet their extreme states seem to switch in an instant. It's not like anything I've seen. ");
        // Kept so that the lockdown sentence and the bridge door changes at the end come from the
        // same toss.
        var toss2 = Coin.Toss();
        if(toss2)
            cardBuilder.AppendLine($"I've locked down the bridge until we get a better idea what we're up against. ");
        else
            cardBuilder.AppendLine($"I've sent out several distress calls now, hopefully help is on the way. ");

        e.EventCardText = cardBuilder.ToString();

        // Excludes the author and shuffles; [3] needs at least four other crew members, or the
        // card throws.
        var crew = mission.Location.CrewAvailable
          .Where( c => c != e.Author )
              .Shuffle()
              .ToList();

        AlienAgentGameModel agent0 = crew.First();
        AlienAgentGameModel agent1 = crew[1];
        AlienAgentGameModel agent2 = crew[2];
        AlienAgentGameModel agent3 = crew[3];
        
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


        // A random room or corridor, used only in log text; PlaceCorpse below is called without
        // it.
        var room = NumericUtilities.Random(mission.Location.PartitionsAccessibleRoomsAndCorridors);

        if (toss1)
        {       
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            // Logs open one minute after the card date, but entries are stamped 45 to 70 minutes
            // later, so agent1's 45-minute entry comes before agent0's 60-minute one.
            log1.LoadLogEvent(e.Date.AddMinutes(60d), $"These things are driving me nuts. {agent1.SecondName} suggested we coordinate to gather them up and blow them out an airlock and I almost murdered {agent1.HimHerIt()}. A few minutes later I asked someone else the same thing. ");
            var log2 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            log2.LoadLogEvent(e.Date.AddMinutes(45d), $"Something's wrong with {agent0.SecondName}. One moment we're on the same side, the next we're arguing. ");
            // This nested toss chooses between two agent2 entries. One is logged at 45 minutes,
            // before any fight. The other is logged at 70 minutes and reports agent0 dead in the
            // chosen room and agent1 critical.
            if (Coin.Toss())
            {
                var log3 = agent2.OpenCrewLog(e.Date.AddMinutes(1d));
                log3.LoadLogEvent(e.Date.AddMinutes(45d), $"Fascinating watching {agent0.SecondName} and {agent1.SecondName} argue about the artifacts, but this is probably going to get ugly. I've asked {agent3.SecondNameAndRank} to round up a security team. ");
            }
            else
            {
                var log3 = agent2.OpenCrewLog(e.Date.AddMinutes(1d));
                log3.LoadLogEvent(e.Date.AddMinutes(70d), $"Unbelievable. {agent0.SecondName} and {agent1.SecondName} were arguing about the artifacts. It was the strangest argument too, like they just changed their mind every minute. It got heated and I asked {agent3.SecondNameAndRank} to get security, but they were too late. They went at each other like animals. {agent0.SecondName} died right there in {room.FullName}, {agent1.SecondName} is in a critical condition. ");
            }
        }

        else
        {
           
            // One toss is shared by both logs, so agent0 and agent1 cite the same reason: true
            // gives the lifeform and false gives the crew going mad.
            var toss2c = Coin.Toss();
            var log1 = agent0.OpenCrewLog(e.Date.AddMinutes(1d));
            log1.LoadLogEvent(e.Date.AddMinutes(60d), $"Not sure what's wrong with {agent1.SecondName}. He's talking about locking {agent1.HimselfHerselfItself()} in a room. Said something about {(toss2c ? "a lifeform on board the ship" : "the crew starting to go mad" )}. I've no idea what {agent1.HeSheIt()}'s talking about. ");
            var log2 = agent1.OpenCrewLog(e.Date.AddMinutes(1d));
            log2.LoadLogEvent(e.Date.AddMinutes(60d), $"{agent0.SecondName} thinks I'm mad. But the ship isn't safe and I'm not staying out in the open while {(toss2c ? "there's some lifeform lurking on the ship" : "the crew goes mad")}. ");
            var log3 = agent2.OpenCrewLog(e.Date.AddMinutes(1d));
            // The latest entry, at 70 minutes, reports the death that the corpse placement below
            // records.
            log3.LoadLogEvent(e.Date.AddMinutes(70d), $"{agent1.SecondName} locked {agent1.HimselfHerselfItself()} in {room.FullName}. I called a security team, they opened the door, and {agent1.HeSheIt()} just ran at them. {agent3.SecondNameAndRank} killed {agent1.HimHerIt()}.");
        }

        // agent0 is left dead after the argument, which one log foretells and the other reports;
        // agent1 is left dead after the lockout.
        MissionBuilder.PlaceCorpse(mission.Location, toss1 ? agent0 : agent1);

        if (toss2)
        {
            // The first partition whose template type is BRIDGE. FirstOrDefault yields null when
            // the ship has none, and the door changes are then skipped.
            var bridgePartition = mission.Location.Partitions.Where(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.BRIDGE).FirstOrDefault();
            if (bridgePartition != null)
            {
                // The CLOSED state is set first, then the int overload is called with 20. Both
                // calls act on the doors around the bridge.
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, bridgePartition, HackableStates.CLOSED);
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, bridgePartition, 20);
            }
        }


        return e;
    }
}
