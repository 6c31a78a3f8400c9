using System;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Xml.Schema;

public class GeneManip0 : EventCardTemplate
{
  
  public GeneManip0()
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
      cardText.AppendLine($"I've informed the crew about the research. We'll be performing highly classified genetic experiments. ");  
    }
    else
    {
      cardText.AppendLine($"The crew has been informed that they'll be conducting some revolutionary genetic research. ");  
    }

    // Two independent tosses give four possible card texts.
    if (Coin.Toss())
    {
      cardText.AppendLine($"It's controversial, and possibly dangerous work, which is why we're in the middle of nowhere. ");  
    }
    else
    {
      cardText.AppendLine($"The crew are still wary, which is why we'll need to take all the necessary precautions. ");  
    }
    
    card.EventCardText = cardText.ToString();

    // Only one crew member other than the author is needed; if there is none, First() throws.
    var person = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
    var first = person.First();

    if (Coin.Toss())
    {
      // The log opens one minute after the card's date, and its entry is stamped twelve minutes
      // after it.
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"{card.Author.SecondNameAndRank} says we're doing some kind of genetic research. To do what? ");
    }
    else
    {
      var firstLog = first.OpenCrewLog(card.Date.AddMinutes(1));
      firstLog.LoadLogEvent(card.Date.AddMinutes(12), $"The crew is speculating on what the research is all about. Everyone has a conspiracy theory. ");
    }
    
    return card;
  }
}
