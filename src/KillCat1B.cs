/*
 * Builds an event card about a new, inexperienced crew. Two coin tosses pick the body sentences,
 * and a third picks what one non-author crew member logs about the Author. Both log options name
 * the Author by rank, and the crew list excludes the Author, so the entry always comes from
 * someone else.
 */
using System.Collections.Generic;
using System.Linq;

public class KillCat1B : EventCardTemplate
{
								public KillCat1B(){
																// 27 hours: one day and three hours.
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"In some ways, it's unfortunate to have such an inexperienced crew. But they seem enthusiastic about the most mundane things. ");
																} else{
																								EventCardBody.AppendLine($"Yet another fresh crew. Feels like a new ship. At least they're motivated. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"Can't imagine why Command insists on rotating the fleet so regularly. It's one thing to give the crew experience, but it takes weeks before they feel comfortable with each other. ");
																} else{
																								EventCardBody.AppendLine($"I wouldn't mind being rotated to a new ship. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																// Read after EventCardText is set; First() throws if
																// the Author is the only available crew member.
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
		
																if (Coin.Toss()){
																								// Opened at Date plus one minute, with the entry at
																								// plus twelve; the Author comes from the card built
																								// above, so newCard must exist before these strings.
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"If I didn't know any better, I'd say {newCard.Author.SecondNameAndRank} was bored senseless. I can't be good for morale. ");
																} else {
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"It's tough working with a crew you've only just met. At least {newCard.Author.SecondNameAndRank} has a lot of experience with this kind of mission. ");
																}
																return newCard;
								}
}
