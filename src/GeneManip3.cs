/*
 * Generates the outbreak card. After the shared crew draw and corpse placement it builds three
 * coin-tossed sentences and writes no crew log. It then populates the location with 40
 * PlaceSentinel calls and 20 enemies generated from the domain's final enemy template.
 */
using System.Collections.Generic;
using System.Linq;

public class GeneManip3 : EventCardTemplate
{
	public GeneManip3()
		: base()
	{
		TimeToAdd = new System.TimeSpan(days: 1, hours: 3, minutes: 0, seconds: 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		EventCard ev = new EventCard(mission, this, predecessorEvent);

		var txt = new System.Text.StringBuilder();

		// Two crew besides ev.Author are still needed, since Others[1] supplies the corpse even
		// though no log is written.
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
		// Stable sort on a bool key: priority room types come first, with the shuffled order kept
		// inside each group.
		var cands = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
			.ToList()
			.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
			.ToList();

		MissionBuilder.PlaceCorpse(mission.Location, cands.First(), victim);

		if (Coin.Toss())
		{
			txt.AppendLine($"Our attempts to destroy, or just contain them, have failed. ");
		}
		else
		{
			txt.AppendLine($"They've broken free. We now have a serious threat on board. ");
		}

		if (Coin.Toss())
		{
			txt.AppendLine($"They're strong and faster than us. And they're getting smarter by the minute. ");
		}
		else
		{
			txt.AppendLine($"We knew of their physical capabilities, but we could not predict how quickly they would adapt. They cooperate, they build strategies, and they're coming for us. ");
		}

		if (Coin.Toss())
		{
			txt.AppendLine($"Worse still, some of the crew appear to be changing. The testing environment wasn't as controlled as it should have been. If they're infected, then this ship is as good as lost. ");
		}
		else
		{
			txt.AppendLine($"Fortunately, the crew is motivated. In fact, I've never seen them like this. We may stand a chance. ");
		}

		ev.EventCardText = txt.ToString();

		// Sentinels and enemies are added only after the card text is stored, and the count is
		// fixed at 40 regardless of crew or room count.
		for (int i = 0; i < 40; ++i)
		{
			MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
		}

		// The template is read once and reused for all 20 AddGeneratedEnemy calls; this relies on
		// a single DomainGameEntity being present.
		var enemyTemplate = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
		for (int i = 0; i < 20; ++i)
		{
			MissionBuilder.AddGeneratedEnemy(enemyTemplate, mission.Location);
		}

		return ev;
	}
}
