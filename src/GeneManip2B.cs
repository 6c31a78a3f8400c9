/*
 * Generates the contamination card. It uses the shared crew draw and priority-room corpse
 * placement, coin-tossed card text that may name the first drawn crew member, and a coin-tossed
 * log entry for that member, and ends with a power adjustment on the location.
 */
using System.Collections.Generic;
using System.Linq;

public class GeneManip2B : EventCardTemplate
{
	public GeneManip2B()
		: base()
	{
		TimeToAdd = new System.TimeSpan(days: 1, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// At least two crew besides ev.Author must be available for First() and Others[1] to
		// succeed.
		var Others =
			mission.Location.CrewAvailable
			.Where(c => c != ev.Author)
			.Shuffle()
			.ToList();
		AlienAgentGameModel author = Others.First();
		AlienAgentGameModel victim = Others[1];

		var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
		{
			PlacesTemplateManager.PartitionTypes.CELL,
			PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
			PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
			PlacesTemplateManager.PartitionTypes.TECH_LAB,
			PlacesTemplateManager.PartitionTypes.MORGUE,
			PlacesTemplateManager.PartitionTypes.SICK_BAY
		};
		// A shuffled room of a listed type wins; only if none exists does a non-priority room get
		// the corpse.
		var cands = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
			.ToList()
			.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
			.ToList();

		MissionBuilder.PlaceCorpse(mission.Location, cands.First(), victim);

		if (Coin.Toss())
		{
			// The first text variant names author, the same crew member who writes the log entry
			// below.
			txt.AppendLine($"{author.SecondNameAndRank} reported that some of the subjects appear to have some kind of pathogen. ");
		}
		else
		{
			txt.AppendLine($"The life support system has picked up some kind of contaminant on board. Its source appears to be the subjects. ");
		}

		if (Coin.Toss())
		{
			txt.AppendLine($"Crew members that have worked with the subjects appear fine. In fact, they're barely away from their posts. ");
		}
		else
		{
			txt.AppendLine($"If true, we can't have the other crew members in contact with the subjects. They may even be contaminated. ");
		}

		ev.EventCardText = txt.ToString();

		if (Coin.Toss())
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"You know what I think? One of those sleepers had some kind of virus, which reacted with the injections. ");
		}
		else
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"{ev.Author.SecondNameAndRank} ordered us to divert power to life support. We need to scrub the atmosphere, just in case. ");
		}

		// Runs after either log branch, so ATMOSPHERE power is adjusted by 20 on every card of
		// this type, not only when the log mentions diverting power.
		MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);

		return ev;
	}
}
