/*
 * Builds a narrative event card. Two independent coin tosses each pick one of two sentences for
 * the card body, and a third toss picks which diary-style entry one non-author crew member logs.
 * The crew list is mission.Location.CrewAvailable without the card's Author, so at least one other
 * crew member must be available or First() throws. The card is created first because its Author
 * and Date drive both the crew filter and the log timestamps.
 */
using System.Collections.Generic;
using System.Linq;

public class Harness1AB : EventCardTemplate
{
								public Harness1AB(){
																// TimeToAdd is one day and three hours (TimeSpan
																// takes days, hours, minutes, seconds,
																// milliseconds), so 27 hours in total.
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"The experiment's complete. Now it's time to analyse the data. ");
																} else {
																								EventCardBody.AppendLine($"I think the artifacts have told us all we're going to know. The signals are faint and like nothing we've seen. It'll take time to analyse them. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"This might sound strange, but ever since the experiment, I've been hearing music. It's not here, but somewhere else. Somewhere off in the distance. ");
																} else{
																								EventCardBody.AppendLine($"I'll also need to speak to the crew. They're getting too rowdy. Last night, I heard drumming all through the night. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																if (Coin.Toss()){
																								// Both branches open the log one minute after the
																								// card's Date and place the entry at twelve minutes;
																								// only the text differs.
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"I know the drums are in my head because when I tried recording it, there was only silence. ");
																} else {
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Someone was playing music late last night. It was coming from all around me, but way off in the distance. Perhaps someone's tapped into the internal comms. ");
																}
																return newCard;
								}
}
