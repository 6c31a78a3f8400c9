/*
 * Builds an event card whose text is an opening line from the author and a peripheral mission
 * purpose, each on its own line, with TimeToAdd set to one day and three hours.
 */
using System;
using System.Text;

public class Distress0 : EventCardTemplate
{
    public Distress0()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        StringBuilder builder = new StringBuilder();

        builder.AppendLine(MissionBuilder.GetOpeningLine(card.Author, mission.Location));
        builder.AppendLine(MissionBuilder.GetPeripheralMissionPurpose(mission.PeripheralMissionType, mission.Location));
        // On a true toss, the crew-status text and the author's subordinate comparison are joined
        // into a single appended line.
        if (Coin.Toss())
        {
            builder.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(card.Author, mission.Location));
        }

        card.EventCardText = builder.ToString();
        return card;
    }
}
