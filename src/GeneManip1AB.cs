/*
 * Generates one event card. Two crew other than the card's author are drawn at random, and a body
 * of the second is left in a room that favours cells, labs, the morgue and sick bay. The card text
 * and one crew log entry for the first are each assembled from coin-tossed sentences.
 */
using System.Collections.Generic;
using System.Linq;

public class GeneManip1AB : EventCardTemplate
{
	public GeneManip1AB()
		: base()
	{
		TimeToAdd = new System.TimeSpan(days: 1, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// Needs at least two crew besides ev.Author: First() throws on an empty list and Others[1]
		// throws when only one remains.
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
		// OrderByDescending is stable, so rooms whose type is in priorityTypes move ahead while
		// each group keeps its shuffled order; for example, shuffled [X, SICK_BAY, Y, MORGUE]
		// becomes [SICK_BAY, MORGUE, X, Y].
		var cands = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
			.ToList()
			.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
			.ToList();

		MissionBuilder.PlaceCorpse(mission.Location, cands.First(), victim);

		if (Coin.Toss())
		{
			txt.AppendLine($"There's a lot of diversity among the organisms. ");
		}
		else
		{
			txt.AppendLine($"The growth accelerant we're using seems to have the unintended consequence of creating a lot of variation. ");
		}

		if (Coin.Toss())
		{
			txt.AppendLine($"Interestingly, when placed together, the stronger the organisms seem to work together and attack the weaker ones. ");
		}
		else
		{
			txt.AppendLine($"One of the technicians reported that some organisms are more aggressive than others. It's not unusual for the weaker ones to be attacked and killed. ");
		}

		ev.EventCardText = txt.ToString();

		if (Coin.Toss())
		{
			// The log opens one minute after the card date and its entry is stamped at twelve
			// minutes after it.
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"Amazing. When we put the organisms together, they zero in on the weaker ones and attack them. ");
		}
		else
		{
			var cl = author.OpenCrewLog(ev.Date.AddMinutes(1));
			cl.LoadLogEvent(ev.Date.AddMinutes(12), $"I don't like this. The stronger organisms are getting harder to contain. I've seen what they do to the weaker ones. If they break free, they could turn on us. ");
		}

		return ev;
	}
}
