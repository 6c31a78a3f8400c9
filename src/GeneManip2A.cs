/*
 * Generates the card where the research ends and the subjects are to be destroyed. It follows the
 * same draw, corpse placement, coin-tossed text and log steps as the other GeneManip cards, and
 * differs mainly in its longer TimeToAdd.
 */
using System.Collections.Generic;
using System.Linq;

public class GeneManip2A : EventCardTemplate
{
	public GeneManip2A()
		: base()
	{
		// 5 days 3 hours, 123 hours in total, against 27 hours on every other card in these files.
		TimeToAdd = new System.TimeSpan(days: 5, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// Excludes the card's author, then shuffles; index 0 writes the log and index 1 is killed,
		// so two eligible crew are needed or the indexing throws.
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
		// The ToList before ordering fixes one shuffled order, which the stable sort then keeps
		// within the priority and non-priority groups.
		var cands = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
			.ToList()
			.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
			.ToList();

		MissionBuilder.PlaceCorpse(mission.Location, cands.First(), victim);

		if (Coin.Toss())
		{
			txt.AppendLine($"We've stabilised the growth process. ");
		}
		else
		{
			txt.AppendLine($"It took us a few days, but it looks like we've weeded out the non-viable organisms. ");
		}

		if (Coin.Toss())
		{
			txt.AppendLine($"Of course, this now means we are able to produce very strong, very fast biological organisms. Our research is complete, so we'll need to destroy the subjects. ");
		}
		else
		{
			txt.AppendLine($"We don't have the facilities to contain the subjects indefinitely. Even if we did, I'm not sure the crew would be comfortable knowing there, so we'll need to destroy the organisms. ");
		}

		ev.EventCardText = txt.ToString();

		if (Coin.Toss())
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"I can't believe we're just going to destroy them. ");
		}
		else
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"We've finished the experiements. Time to send the results back to Command and get rid of those things. ");
		}

		return ev;
	}
}
