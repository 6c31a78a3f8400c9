using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class Diseased3: EventCardTemplate
{
  
  public Diseased3()
  {
    // 1 day and 3 hours, i.e. 27 hours.
    TimeToAdd = new TimeSpan(1, 3, 0, 0);
  }

  public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
  {
    var card = new EventCard(mission, this, predecessorEvent);

    StringBuilder cardText = new StringBuilder();

    // Two available crew besides the author are required; with fewer, First() or person[1] throws.
    var person = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
    var first = person.First();
    var secondPerson = person[1];

    HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
    {
      PlacesTemplateManager.PartitionTypes.CELL,
      PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
      PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
      PlacesTemplateManager.PartitionTypes.TECH_LAB,
      PlacesTemplateManager.PartitionTypes.MORGUE,
      PlacesTemplateManager.PartitionTypes.SICK_BAY
    };

    // The six listed room types sort first and keep their shuffled order, so the corpse goes into
    // one of them if any is accessible.
    var partitions =
      mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList()
        .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

    MissionBuilder.PlaceCorpse(mission.Location, partitions.First(),
      secondPerson, true, false, false);

    if (Coin.Toss())
    {
      cardText.AppendLine($"Our attempts to destroy, or just contain them, have failed. ");  
    }
    else
    {
      cardText.AppendLine($"They've broken free. We now have a serious threat on board. ");  
    }

    if (Coin.Toss())
    {
      cardText.AppendLine($"They're strong, but weaker. We could out try to outsmart them, but they don't seem to go down easily. ");  
    }
    else
    {
      cardText.AppendLine($"We knew of their physical capabilities, but we could not predict how quickly they would adapt. ");  
    }

    if (Coin.Toss())
    {
      cardText.AppendLine($"Worse still, some of the crew appear to be changing. The testing environment wasn't as controlled as it should have been. If they're infected, then this ship is as good as lost. ");  
    }
    else
    {
      cardText.AppendLine($"Fortunately, the crew is motivated. In fact, I've never seen them like this. We may stand a chance. ");  
    }
    
    // Three independent tosses give 2 × 2 × 2 = 8 possible card texts.
    card.EventCardText = cardText.ToString();

    // Forty calls are made with the same arguments (0, 2, true).
    for (int i = 0; i < 40; i++)
    {
      MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
    }

    // The template is fetched once here and reused for all twenty generated enemies.
    var enemy = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;

    for (int i = 0; i < 20; i++)
    {
      MissionBuilder.AddGeneratedEnemy(enemy, mission.Location);
    }
    
    return card;
  }
}
