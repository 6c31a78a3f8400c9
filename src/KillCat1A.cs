/*
 * Builds an event card about a seasoned but restless crew. Two coin tosses pick the body's two
 * sentences, then a third picks the entry that one non-author crew member logs. The body is set
 * before any crew is chosen, and the log entry is timed from the card's Date.
 */
using System.Collections.Generic;
using System.Linq;

public class KillCat1A : EventCardTemplate
{
								public KillCat1A(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"I'm fortunate to have an experienced crew, but it may not last long. ");
																} else{
																								EventCardBody.AppendLine($"I wouldn't call the crew demotivated, though they're certainly not enthusiastic about the mission. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"Perhaps we're too familiar with one another. Same faces, same ship, same job. ");
																} else{
																								EventCardBody.AppendLine($"I suspect half the crew will want to move on soon, and I don't blame them. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																// The first log line names the Author by rank;
																// filtering out the Author keeps the logger someone
																// else. First() throws if no one else is available.
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
		
																if (Coin.Toss()){
																								// Opened one minute after the card's Date, with the
																								// entry at twelve minutes, in both branches.
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"{newCard.Author.SecondNameAndRank} seems concerned about something. Can't imagine what. We're all working hard, no surprises. Maybe that's the problem. ");
																} else {
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Once this mission is over, I'm requesting a transfer. Or a promotion. Maybe a demotion. Anything would be more interesting than this. ");
																}
																return newCard;
								}
}
