using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class Diseased1BA: EventCardTemplate
{
  
  public Diseased1BA()
  {
    // 1 day and 3 hours, i.e. 27 hours.
    TimeToAdd = new TimeSpan(1, 3, 0, 0);
  }

  public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
  {
    var card = new EventCard(mission, this, predecessorEvent);

    StringBuilder cardText = new StringBuilder();

    // At least two available crew other than the author are needed; otherwise First() or the index
    // [1] throws before anything is placed.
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

    // Rooms of the six listed types sort ahead of all other rooms and keep their shuffled order.
    // So partitions.First() is a priority room whenever one is accessible, and it throws when
    // there are no accessible rooms.
    var partitions =
      mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList()
        .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

    MissionBuilder.PlaceCorpse(mission.Location, partitions.First(),
      secondPerson, true, false, false);
    
    if (Coin.Toss())
    {
      cardText.AppendLine($"One of the sleepers woke up during the first stage of experiments. ");  
    }
    else
    {
      cardText.AppendLine($"I was told the subjects could not wake up until we triggered it, but I was wrong. ");  
    }

    // The pronoun helpers on first fill the sentence. Each of the two word arrays adds one word
    // chosen by Random, so the text can read, for example, "blind and angry".
    cardText.AppendLine($"{first.HeSheIt().StringToTitleCase()} woke up, {new[]{"blind", "crying","vomiting"}.Random()} and {new[]{"angry", "confused"}.Random()}. Said {first.HeSheIt()} had done nothing wrong. We tried to restrain {first.HimHerIt()}, but {first.HeSheIt()} died. ");

    card.EventCardText = cardText.ToString();

    if (Coin.Toss())
    {
      // Both branches open the same log one minute after the card's date; they differ only in the
      // text of the entry.
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"Apparently our sleepers weren't so sleepy. One of them woke up during the injections. But any result is a good result, right? ");
    }
    else
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"I can't put my finger on it, but some of the crew seem to be more diligent lately. ");
    }
    
    return card;
  }
}
