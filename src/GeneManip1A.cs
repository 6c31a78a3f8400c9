using System;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class GeneManip1A: EventCardTemplate
{
  
  public GeneManip1A()
  {
    // 1 day and 3 hours, i.e. 27 hours.
    TimeToAdd = new TimeSpan(1, 3, 0, 0);
  }

  public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
  {
    var card = new EventCard(mission, this, predecessorEvent);

    StringBuilder cardText = new StringBuilder();

    if (Coin.Toss())
    {
      cardText.AppendLine($"We won't be working on mature subjects. Instead, we're going to grow them. ");  
    }
    else
    {
      cardText.AppendLine($"The experiments will start at the earliest stages. ");  
    }

    // Together with the toss above, this gives four possible card texts.
    if (Coin.Toss())
    {
      cardText.AppendLine($"The entities will grow in their vat, and we can monitor their progress. ");  
    }
    else
    {
      cardText.AppendLine($"The organisms will develop at an highly accelerated rate, so it won't take long before we start seeing results. ");  
    }
    
    card.EventCardText = cardText.ToString();

    // One crew member besides the author must be available, or First() throws.
    var person = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
    var first = person.First();

    if (Coin.Toss())
    {
      // The entry is stamped eleven minutes after the log is opened.
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"I'm not sure why we need to grow the organisms. The accelerant just creates too much variation. ");
    }
    else
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"I'm glad we're starting from an organic soup. It's easier to monitor and track results. ");
    }
    
    return card;
  }
}
