using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class Diseased1BB: EventCardTemplate
{
  
  public Diseased1BB()
  {
    // 1 day and 3 hours, i.e. 27 hours.
    TimeToAdd = new TimeSpan(1, 3, 0, 0);
  }

  public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
  {
    var card = new EventCard(mission, this, predecessorEvent);

    StringBuilder cardText = new StringBuilder();

    // With fewer than two crew other than the author, First() or person[1] throws before the
    // corpse is placed.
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

    // The set lookup is true for the six listed types, and sorting on it in descending order moves
    // those rooms to the front. A cell, lab, morgue or sick bay is therefore chosen over any other
    // accessible room.
    var partitions =
      mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList()
        .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

    MissionBuilder.PlaceCorpse(mission.Location, partitions.First(),
      secondPerson, true, false, false);
    
    if (Coin.Toss())
    {
      cardText.AppendLine($"The experiment is progressing smoothly. ");  
    }
    else
    {
      cardText.AppendLine($"The subjects have responded positively to the injections. ");  
    }

    // Each AppendLine ends its sentence with a line break, so the card text is two lines.
    if (Coin.Toss())
    {
      cardText.AppendLine($"We'll start to wake them soon. ");  
    }
    else
    {
      // The two independent Random picks give four possible pairings, for example "new bone
      // formations" with "improved circulation".
      cardText.AppendLine($"We can already see {new[]{"increased muscle mass", "new bone formations"}.Random()} and {new[]{"improved circulation", "faster skin regeneration"}.Random()}. ");  
    }

    card.EventCardText = cardText.ToString();

    if (Coin.Toss())
    {
      // The log entry is stamped eleven minutes after the log is opened.
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"These things are incredible. You cut their skin, and it'll heal in an hour. ");
    }
    else
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"The subjects are changing rapidly. They're enormous, probably fast too. I don't want to be around if they wake up. ");
    }
    
    return card;
  }
}
