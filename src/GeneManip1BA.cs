/*
 * Generates the card about a sleeper waking mid-experiment. It uses the usual two-crew draw and
 * priority-room corpse placement, a coin-tossed opening line, a fixed second sentence with two
 * random adjectives, and a coin-tossed log entry for the first drawn crew member.
 */
using System.Collections.Generic;
using System.Linq;

public class GeneManip1BA : EventCardTemplate
{
	public GeneManip1BA()
		: base()
	{
		TimeToAdd = new System.TimeSpan(days: 1, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// Others[1] requires a second crew member besides ev.Author; the first becomes author, the
		// second the victim whose body is placed.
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
		// Sorting on a bool key stable-partitions the shuffled rooms, so cands.First() is a random
		// priority room when one exists and a random other room otherwise.
		var cands = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
			.ToList()
			.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
			.ToList();

		MissionBuilder.PlaceCorpse(mission.Location, cands.First(), victim);

		if (Coin.Toss())
		{
			txt.AppendLine($"One of the sleepers woke up during the first stage of experiments. ");
		}
		else
		{
			txt.AppendLine($"I was told the subjects could not wake up until we triggered it, but I was wrong. ");
		}

		// The pronouns are taken from author, and StringToTitleCase is applied only where the
		// pronoun opens the sentence; each NumericUtilities.Random call draws one word
		// independently.
		txt.AppendLine($"{StringUtilities.StringToTitleCase(author.HeSheIt())} woke up, {NumericUtilities.Random(new[] { "blind", "crying", "vomiting", })} and {NumericUtilities.Random(new[] { "angry", "confused", })}. Said {author.HeSheIt()} had done nothing wrong. We tried to restrain {author.HimHerIt()}, but {author.HeSheIt()} died. ");

		ev.EventCardText = txt.ToString();

		if (Coin.Toss())
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"Apparently our sleepers weren't so sleepy. One of them woke up during the injections. But any result is a good result, right? ");
		}
		else
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"I can't put my finger on it, but some of the crew seem to be more diligent lately. ");
		}

		return ev;
	}
}
