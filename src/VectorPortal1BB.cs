/*
 * Generates a portal event card in which three crew, picked at random from everyone except the
 * card's author, are placed as corpses in one room, and a fourth records their deaths in a crew
 * log. The card text is set first. A coin toss then chooses which of two log entries is written.
 * The template's TimeToAdd is one day and three hours.
 */
#pragma warning disable 649
#pragma warning disable 169
#pragma warning disable 108
#pragma warning disable 114
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.Data;
using System.Linq;

public class VectorPortal1BB : EventCardTemplate
{
	public VectorPortal1BB ()
	{
		// TimeSpan(1, 3, 0, 0) is one day and three hours.
		this.TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}
	
	public override EventCard	GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard	ec = new EventCard(mission, this, predecessorEvent);
		StringBuilder 	builder = new StringBuilder();

		// Needs at least four crew besides the author, since indices 0 to 3 are read below; with
		// fewer, those lookups throw.
		List<AlienAgentGameModel> targetCrew = mission.Location.CrewAvailable.Where(c => c != ec.Author).ToList().Shuffle().ToList();
		AlienAgentGameModel killedFirst = targetCrew.First();
		AlienAgentGameModel killedSecond = targetCrew[1];
		AlienAgentGameModel killedThird = targetCrew[2];
		AlienAgentGameModel foundBody = targetCrew[3];
		var preferredLocations = new HashSet<PlacesTemplateManager.PartitionTypes>{
			PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
			PlacesTemplateManager.PartitionTypes.MORGUE, 
			PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
			PlacesTemplateManager.PartitionTypes.DORMITORY, 
			PlacesTemplateManager.PartitionTypes.SICK_BAY
		};
		// The shuffle runs before the stable descending sort, so rooms in the preferred set come
		// first but keep a random order within each group; First() throws if there are no
		// accessible rooms.
		var locations = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().ToList()
			.OrderByDescending(p => preferredLocations.Contains(p.partitionTemplate.partitionType)).ToList();
		PartitionGameModel whereLocation = locations.First();

		// All three corpses are placed in the same chosen room.
		MissionBuilder.PlaceCorpse(mission.Location, whereLocation, killedFirst, true, false, false);
		MissionBuilder.PlaceCorpse(mission.Location, whereLocation, killedSecond, true, false, false);
		MissionBuilder.PlaceCorpse(mission.Location, whereLocation, killedThird, true, false, false);

		builder.AppendLine($"Several crew disobeyed my order to leave the rift alone. Their bodies are now floating outside the ship. Instead of popping up somewhere else inside, it seems the rift - whatever it is - miscalculated. ");

		ec.EventCardText = builder.ToString();

		if(Coin.Toss())
		{
			// The log opens one minute after the card and the entry is dated twelve minutes after
			// it; the two branches differ only in wording.
			CrewLog	log = foundBody.OpenCrewLog(ec.Date.AddMinutes(1));
			log.LoadLogEvent(ec.Date.AddMinutes(12), $"We're all a bit distressed. {killedFirst.SecondName}, {killedSecond.SecondName} and {killedThird.SecondName} just stepped into the rift and reappared outside. ");
		}
		else
		{
			CrewLog	log = foundBody.OpenCrewLog(ec.Date.AddMinutes(1));
			log.LoadLogEvent(ec.Date.AddMinutes(12), $"{killedFirst.SecondName}, {killedSecond.SecondName} and {killedThird.SecondName} decided to have one last bit of fun with the rift. Fools. They ended up outside the ship, dead. ");
		}

		return ec;		
	}
}
