using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class GeneManip1AA: EventCardTemplate
{
  
  public GeneManip1AA()
  {
    // 5 days and 3 hours, i.e. 123 hours, compared with 27 hours in the other templates here.
    TimeToAdd = new TimeSpan(5, 3, 0, 0);
  }

  public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
  {
    var card = new EventCard(mission, this, predecessorEvent);

    StringBuilder cardText = new StringBuilder();

    // secondPerson is the victim, so at least two available crew besides the author are required;
    // otherwise First() or person[1] throws.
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

    // partitions.First() is read twice, here for the corpse and later in the log text. Both reads
    // return the same room because the sorted list is materialised by ToList().
    var partitions =
      mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList()
        .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

    MissionBuilder.PlaceCorpse(mission.Location, partitions.First(),
      secondPerson, true, false, false);
    
    if (Coin.Toss())
    {
      cardText.AppendLine($"We lost a crew member today. ");  
    }
    else
    {
      cardText.AppendLine($"Sadly, one of the crew died today. ");  
    }

    if (Coin.Toss())
    {
      // The victim is named here by SecondNameAndRank, and by SecondName in the first log variant.
      cardText.AppendLine($"The organisms grow so quickly into fully formed beings that we didn't have time to figure out how to contain them. {secondPerson.SecondNameAndRank} was in the wrong place at the wrong time. ");  
    }
    else
    {
      cardText.AppendLine($"There's a lot of variation in the organisms. One of the stronger organisms could not be contained and went straight for {secondPerson.SecondNameAndRank}. ");  
    }
    
    card.EventCardText = cardText.ToString();

    if (Coin.Toss())
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"One of the experiments broke free. It tracked {secondPerson.SecondName} and killed {secondPerson.HimHerIt()}.  ");
    }
    else
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      // The room is inserted into the text through its string conversion.
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"Some of those things are fast. Strong, too. One of them got out and tore someone apart in {partitions.First()}. ");
    }
    
    return card;
  }
}
