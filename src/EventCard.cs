/*
 * Builds one mission log entry whose date and author come from the preceding card if there is one,
 * otherwise from the mission start and its captain.
 */
using System;
using System.Linq;

public class EventCard 
{
    public EventCard(Mission mission, EventCardTemplate eventCardTemplate, EventCard PrecededBy)
    {
        Mission = mission;

        if (PrecededBy != null)
        {
            // Dates chain: a preceding card at 08:00 with a TimeToAdd of two hours gives 10:00.
            Date = PrecededBy.Date.Add(eventCardTemplate.TimeToAdd);
        } else
        {
            Date = mission.HistoricalStartDate;
        }
        
        // A captain is a crew member whose rank reports to itself.
        Author = PrecededBy == null ? this.Mission.Location.Crew.FirstOrDefault(c => c.Rank.reportsTo == c.Rank) : PrecededBy.Author; //Captain or the preceding card's author
        if(Author == null)
        {
            throw new Exception("Cannot find captain for ship's log report");
        }
        EventCardTemplate = eventCardTemplate;
        EventCardText = eventCardTemplate.RawEntry;
        
    }

    public EventCardTemplate EventCardTemplate { get; set; }
    public DateTime Date { get; set; }
    public AlienAgentGameModel Author { get; set; }
    public EventCard PrecededBy { get; set; }
 

    public string EventCardText { get; set; }
    public Mission Mission { get; set; }
}
