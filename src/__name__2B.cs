/*
 * Produces an event card whose text is empty, since nothing is added to the builder; TimeToAdd is
 * one day and three hours.
 */
using System;
using System.Text;

public class __name__2B : EventCardTemplate
{
    public __name__2B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        StringBuilder builder = new StringBuilder();

        card.EventCardText = builder.ToString();
        return card;
    }
}
