/// <summary>
/// Opening event card template. The body stacks three lines from MissionBuilder and
/// EventCardHelpers: an opening line for the Author at the location; a mission purpose from the
/// sector, location and the campaign's assigned category; then the crew status joined directly to
/// the Author's subordinate relationships, with no separator. It makes no coin tosses itself, and
/// TimeToAdd is 27 hours.
/// </summary>
public class KillCat0 : EventCardTemplate
{
								public KillCat0(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																EventCardBody.AppendLine(MissionBuilder.GetOpeningLine(newCard.Author, mission.Location));
		
																// Add the mission purpose
																EventCardBody.AppendLine(MissionBuilder.GetGeneralMissionPurpose(mission.Location.sector, mission.Location, mission.Campaign.AssignedCategory));
		
																// Add the agent's relations with subordinates
																EventCardBody.AppendLine((EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(newCard.Author, mission.Location)));
		
																newCard.EventCardText = EventCardBody.ToString();
																return newCard;
								}
}
