/*
 * Builds one event card: it picks two crew besides the card's author, leaves the second as a
 * corpse in a preferred room, composes the card text from coin tosses and adds a crew-log entry
 * for the first person. Only accessible rooms are candidates, and cells, labs, the morgue and the
 * sick bay are chosen ahead of any other room.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class Diseased1B: EventCardTemplate
{
  
  public Diseased1B()
  {
    // 1 day and 3 hours, i.e. 27 hours.
    TimeToAdd = new TimeSpan(1, 3, 0, 0);
  }

  public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
  {
    var card = new EventCard(mission, this, predecessorEvent);

    StringBuilder cardText = new StringBuilder();

    // The author is excluded, so at least two other available crew are needed: First() throws when
    // none remain and person[1] throws when only one does.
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

    // A stable descending sort on a bool puts priority rooms first and keeps their shuffled order.
    // For example, [other room, MORGUE, CELL] becomes [MORGUE, CELL, other room], so the corpse is
    // placed in MORGUE.
    var partitions =
      mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList()
        .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

    MissionBuilder.PlaceCorpse(mission.Location, partitions.First(),
      secondPerson, true, false, false);

    if (Coin.Toss())
    {
      cardText.AppendLine($"As expected, the cryo container was waiting for us. ");  
    }
    else
    {
      cardText.AppendLine($"Command had arranged a rendezvous with a sleeper module. ");  
    }

    // The group is picked once, so the card text and the log entry both name the same group.
    var subjectOptions = new[] {"convicts", "prisoners", "volunteers"}.Random();

    if (Coin.Toss())
    {
      cardText.AppendLine($"Inside were dozens of cryogenically preserved bodies. Command says they're {subjectOptions}. ");  
    }
    else
    {
      cardText.AppendLine($"I requested that Command send us only {subjectOptions}. ");  
    }

    card.EventCardText = cardText.ToString();

    if (Coin.Toss())
    {
      // The log opens one minute after the card's date, and its entry is stamped twelve minutes
      // after it.
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"Can you believe it? We're going to be experimenting on {subjectOptions}. ");
    }
    else
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"We've unloaded the cryo pods. {card.Author.SecondNameAndRank} says they're {subjectOptions}. Not sure that makes it okay. ");
    }
    
    return card;
  }
}
