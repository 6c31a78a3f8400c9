/*
 * Builds an event card in which the author describes seeing a portal, with randomly chosen
 * wording, and passes on a subordinate's report that the crew feel watched. It then applies a
 * relationship adjustment of -1 across the location's crew and writes no crew log.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal3 : EventCardTemplate
{

    public Portal3()
    {
        // Four hours.
        this.TimeToAdd = new TimeSpan(0, 4, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        bool isFreighter = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;
        var sb = new StringBuilder();

        sb.AppendLine(string.Format(
            "I saw it with my own eyes. It's some kind of {0}. There's no other word for it. " +
                "It appeared and vanished in an instant, but it was there: {1} portal. ",
                new[] {"window", "doorway", "opening"}.Random(),
                new[] {"a shimmering", "an alien", "a swirling"}.Random()));

        // Requires the author to have at least one subordinate, because First throws on an empty
        // sequence.
        var intern = ec.Author.GetSubordinates().First();
        sb.AppendLine(string.Format(
            "{0} said that the crew felt they were being watched, " +
                "and it's true. There's something on the other side. " +
                "{1}. ", 
            intern.SecondNameAndRank,
            new[] { "It wants in", "It's looking for something", "It isn't friendly" }.Random()));

        // Passes -1 to the crew-wide relationship adjustment, souring the mood after the sighting.
        mission.Location.Crew.AdjustAllRelationships(-1);

        ec.EventCardText = sb.ToString();
        return ec;
    }
}
