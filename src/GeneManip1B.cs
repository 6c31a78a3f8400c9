/*
 * Generates the cryo-delivery card using the same crew draw and corpse placement as its sibling
 * cards. It then fills one randomly picked subject word into both the card text and the first
 * drawn crew member's log entry. The second log variant also names the card's author.
 */
using System.Collections.Generic;
using System.Linq;

public class GeneManip1B : EventCardTemplate
{
	public GeneManip1B()
		: base()
	{
		TimeToAdd = new System.TimeSpan(days: 1, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// The first two shuffled crew, excluding ev.Author, become log writer and corpse; fewer
		// than two makes First() or Others[1] throw.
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
		// Priority room types sort first and the shuffle still decides among them; with no
		// accessible room at all, cands.First() throws.
		var cands = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
			.ToList()
			.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
			.ToList();

		MissionBuilder.PlaceCorpse(mission.Location, cands.First(), victim);

		if (Coin.Toss())
		{
			txt.AppendLine($"As expected, the cryo container was waiting for us. ");
		}
		else
		{
			txt.AppendLine($"Command had arranged a rendezvous with a sleeper module. ");
		}

		// Picked once so the card sentence and the log entry name the same subject group.
		var subjectType = NumericUtilities.Random(new[] { "convicts", "prisoners", "volunteers", });
		if (Coin.Toss())
		{
			txt.AppendLine($"Inside were dozens of cryogenically preserved bodies. Command says they're {subjectType}. ");
		}
		else
		{
			txt.AppendLine($"I requested that Command send us only {subjectType}. ");
		}

		ev.EventCardText = txt.ToString();

		if (Coin.Toss())
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"Can you believe it? We're going to be experimenting on {subjectType}. ");
		}
		else
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"We've unloaded the cryo pods. {ev.Author.SecondNameAndRank} says they're {subjectType}. Not sure that makes it okay. ");
		}

		return ev;
	}
}
