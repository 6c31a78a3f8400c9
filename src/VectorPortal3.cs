/*
 * Generates a portal event card whose text gets one of two endings by coin toss: five sentinels
 * are placed, or door locks are raised by 20. Unlike the other portal cards, it picks no crew and
 * writes no crew log.
 */
#pragma warning disable 649
#pragma warning disable 169
#pragma warning disable 108
#pragma warning disable 114
using UnityEngine;
using System;
using System.Text;
using System.Linq;

public class VectorPortal3 : EventCardTemplate
{
	public VectorPortal3 ()
	{
		this.TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}
	
	public override EventCard	GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard	ec = new EventCard(mission, this, predecessorEvent);
		StringBuilder 	builder = new StringBuilder();
		builder.AppendLine($"What I feared is now a reality: the portal originates from somewhere else. Perhaps a distant place, or maybe another realm entirely. ");

		if(Coin.Toss())
		{
			builder.AppendLine($"There are now several lifeforms on the ship. We're bringing more sentinels online. ");
			for(int i = 0; i < 5; i++)
				MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
		}
		else
		{
			builder.AppendLine($"Just moments ago, a lifeform was detected. Now, several crew are missing. Our best hope is to lock down the bulkheads and try and slow them down. ");
			MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 20);
		}

		// The text is assigned only after both lines are appended, so the card holds the opening
		// and the chosen ending.
		ec.EventCardText = builder.ToString();
		return ec;		
	}
}
