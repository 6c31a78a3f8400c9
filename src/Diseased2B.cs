using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class Diseased2B: EventCardTemplate
{
  
  public Diseased2B()
  {
    // 1 day and 3 hours, i.e. 27 hours.
    TimeToAdd = new TimeSpan(1, 3, 0, 0);
  }

  public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
  {
    var card = new EventCard(mission, this, predecessorEvent);

    StringBuilder cardText = new StringBuilder();

    // Two available crew other than the author are required; with fewer, First() or person[1]
    // throws.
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

    // Priority rooms come first and keep their shuffled order: for [other room, CELL], the corpse
    // goes to CELL. If there are no accessible rooms, First() throws.
    var partitions =
      mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList()
        .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

    MissionBuilder.PlaceCorpse(mission.Location, partitions.First(),
      secondPerson, true, false, false);

    if (Coin.Toss())
    {
      // This names first, the same person who writes the log entry below.
      cardText.AppendLine($"{first.SecondNameAndRank} reported that some of the subjects are appear to have some kind of pathogen. ");  
    }
    else
    {
      cardText.AppendLine($"The life support system has picked up some kind of contaminant on board. Its source appears to be the subjects. ");  
    }

    if (Coin.Toss())
    {
      cardText.AppendLine($"Crew members that have worked with the subjects appear fine. In fact, they're barely away from their posts. ");  
    }
    else
    {
      cardText.AppendLine($"If true, we can't have the other crew members in contact with the subjects. They may even be contaminated. ");  
    }
    
    card.EventCardText = cardText.ToString();

    // One log text mentions diverting power to life support, but the AdjustPower call after this
    // branch runs whichever text was chosen.
    if (Coin.Toss())
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"You know what I think? One of those sleepers had some kind of virus, which reacted with the injections. ");
    }
    else
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"{card.Author.SecondNameAndRank} ordered us to divert power to life support. We need to scrub the atmosphere, just in case. ");
    }
    
    // This runs on every card this template generates, always with the value 20 for the ATMOSPHERE
    // factor.
    MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);

    return card;
  }
}
