/*
 * Builds an event card whose text is three coin-toss sentences, giving 2 x 2 x 2 = 8 possible
 * versions. It returns the card with no comms log attached. GenerateEvent creates the card from
 * the mission, this template and the predecessor card before filling its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Distress2B : EventCardTemplate
{
    public Distress2B()
    {
        // TimeToAdd is 27 hours: 1 day and 3 hours, with zero smaller units.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();


        // Find someone else who's not the author to verify information
        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();
        AlienAgentGameModel crewMember1 = crewMembers.First();

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"It all went wrong. ");
        }
        else
        {
            eventCardText.AppendLine($"It was a mistake from the start. ");
        }

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"The ship was far more damaged than it looked. ");
        }
        else
        {
            eventCardText.AppendLine($"The assault team lost control. ");
        }

        if (Coin.Toss())
        {
            eventCardText.AppendLine($"They managed to make it back to the shuttles, but there was no way to save the ship. ");
        }
        else
        {
            eventCardText.AppendLine($"The ship exploded just as they made it to the shuttles. Let's hope nothing else is coming back with them. ");
        }

        // The text is set once, after all three sentences are appended, so the card holds one
        // string with a newline after every sentence.
        eventCard.EventCardText = eventCardText.ToString();



        return eventCard;

    }
}
