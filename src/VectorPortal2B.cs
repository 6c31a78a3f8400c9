/*
 * Generates a portal event card that names a random crew member, other than the author, as the one
 * who sees the threat. A coin toss then picks the response. One branch raises security power and
 * sentinel power by 20 each and places five sentinels. The other branch raises door locks by 20.
 * In both, the chosen crew member gets a log entry describing the author's order.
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

public class VectorPortal2B : EventCardTemplate
{
	public VectorPortal2B ()
	{
		this.TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}
	
	public override EventCard	GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard	ec = new EventCard(mission, this, predecessorEvent);
		StringBuilder 	builder = new StringBuilder();

		// Needs at least one crew member besides the author, or First() throws.
		List<AlienAgentGameModel> targetCrew = mission.Location.CrewAvailable.Where(c => c != ec.Author).ToList().Shuffle().ToList();
		AlienAgentGameModel authority = targetCrew.First();
		builder.AppendLine($"That portal is clearly a threat to the ship and crew. {authority.SecondNameAndRank} thinks it's being projected from outside the ship. That means something could come through. ");

		ec.EventCardText = builder.ToString();

		if(Coin.Toss())
		{
			CrewLog	log = authority.OpenCrewLog(ec.Date.AddMinutes(1));
			log.LoadLogEvent(ec.Date.AddMinutes(12), $"{ec.Author.SecondNameAndRank} took my advice on the portal. If the portal is being projected from another point, then something could come through it. {ec.Author.SecondNameAndRank} has ordered us to place more sentinels around the ship. ");

			MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
			MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, 20);
			// Five sentinels are placed with arguments 0, 2 and true, the same call VectorPortal3
			// makes.
			for(int i = 0; i < 5; i++)
				MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
		}
		else
		{
			CrewLog	log = authority.OpenCrewLog(ec.Date.AddMinutes(1));
			log.LoadLogEvent(ec.Date.AddMinutes(12), $"{ec.Author.SecondNameAndRank} ordered us to boost the bulkheads. If something does come through the portals, then we may be able to contain it. ");

			MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 20);
		}
		return ec;		
	}
}
