/*
 * Builds an opening event card whose text comes from MissionBuilder and EventCardHelpers rather
 * than fixed sentences. It then returns the card without any comms log.
 */
using System;
using System.Text;

public class Escape0 : EventCardTemplate
{
    public Escape0()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder eventCardText = new StringBuilder();
        eventCardText.AppendLine(MissionBuilder.GetOpeningLine(eventCard.Author, mission.Location));
        eventCardText.AppendLine(MissionBuilder.GetPeripheralMissionPurpose(mission.PeripheralMissionType, mission.Location));

        // On a coin toss, the crew status and the author's subordinate relationships are joined
        // into one appended line; otherwise the card carries only the first two lines.
        if (Coin.Toss())
        {
            eventCardText.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(eventCard.Author, mission.Location));
        }

        eventCard.EventCardText = eventCardText.ToString();

        return eventCard;
    }
}
