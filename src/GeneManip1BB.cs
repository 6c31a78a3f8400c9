/*
 * Generates the card on the subjects' progress. After the shared crew draw and corpse placement,
 * two coin tosses build the card text, with the second branch inserting one random word from each
 * of two lists, and a third toss picks the log entry written by the first drawn crew member.
 */
using System.Collections.Generic;
using System.Linq;

public class GeneManip1BB : EventCardTemplate
{
	public GeneManip1BB()
		: base()
	{
		TimeToAdd = new System.TimeSpan(days: 1, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// Throws unless at least two crew other than ev.Author are available.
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
		// True sorts before false under OrderByDescending, so priority partitions lead the list.
		var cands = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
			.ToList()
			.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
			.ToList();

		MissionBuilder.PlaceCorpse(mission.Location, cands.First(), victim);

		if (Coin.Toss())
		{
			txt.AppendLine($"The experiment is progressing smoothly. ");
		}
		else
		{
			txt.AppendLine($"The subjects have responded positively to the injections. ");
		}

		if (Coin.Toss())
		{
			txt.AppendLine($"We'll start to wake them soon. ");
		}
		else
		{
			// Two independent picks, giving for example "new bone formations and improved
			// circulation".
			txt.AppendLine($"We can already see {NumericUtilities.Random(new[] { "increased muscle mass", "new bone formations", })} and {NumericUtilities.Random(new[] { "improved circulation", "faster skin regeneration", })}. ");
		}

		ev.EventCardText = txt.ToString();

		if (Coin.Toss())
		{
			// Both branches open the log at card date plus one minute and stamp the entry at plus
			// twelve.
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"These things are incredible. You cut their skin, and it'll heal in an hour. ");
		}
		else
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"The subjects are changing rapidly. They're enormous, probably fast too. I don't want to be around if they wake up. ");
		}

		return ev;
	}
}
