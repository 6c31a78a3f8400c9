/*
 * Composes an opening event card from builder and helper text, then adds a crew log entry from one
 * of the author's favourite subordinates. The author's average relationship with subordinates
 * decides which favourite writes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Portal0 : EventCardTemplate
{
    public Portal0() :
        base()
    {
		TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent ( Mission mission, EventCard predecessorEvent)
	{
		EventCard event_card = new EventCard(mission, this, predecessorEvent);
		
		System.Text.StringBuilder text = new System.Text.StringBuilder();

		text.AppendLine(MissionBuilder.GetOpeningLine( event_card.Author, mission.Location ));
		text.AppendLine(MissionBuilder.GetGeneralMissionPurpose(mission.Location.sector, mission.Location, mission.Campaign.AssignedCategory));
		text.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(event_card.Author, mission.Location));

		event_card.EventCardText = text.ToString();

		int averageRelationship = EventCardHelpers.GetAverageSubordinateRelationships(event_card.Author);
		bool interacting_is_soft = averageRelationship > 3;
		List<AlienAgentGameModel> favourites = event_card.Author.GetFavouriteSubordinates();
		// An average above 3 takes the first favourite, otherwise the last; for example, 4 picks
		// First() and 3 picks Last(). Both calls throw if the favourites list is empty.
		AlienAgentGameModel interacting_crew = interacting_is_soft ? favourites.First() : favourites.Last();
		// The log opens 20 minutes after the card's date, and its entry is dated 30 minutes after
		// it.
		CrewLog log = interacting_crew.OpenCrewLog(event_card.Date.AddMinutes(20));
		string event_card_text = EventCardHelpers.GetCrewLogHappyToBeHere(interacting_crew, event_card.Author);
		log.LoadLogEvent( event_card.Date.AddMinutes(30), event_card_text );

		return event_card;
	}
}
