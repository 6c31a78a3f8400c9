/*
 * Builds an event card about a fight between two crew members, then writes two log entries. Three
 * distinct non-author crew members are taken from the reordered list: the two who fought, and a
 * third who logs the gossip. A further toss decides whether the first fighter complains about the
 * second or names the third as the cause of the fight. The four coin tosses are independent, so
 * the two logs can tell different stories.
 */
using System.Collections.Generic;
using System.Linq;

public class KillCat1BA : EventCardTemplate
{
								public KillCat1BA(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
																// The indexers require at least three non-author
																// crew; with fewer, crew[1] or crew[2] throws
																// ArgumentOutOfRangeException.
																AlienAgentGameModel crewMember2 = crew[1];
																AlienAgentGameModel crewMember3 = crew[2];
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"A fight broke out between {crewMember.SecondNameAndRank} and {crewMember2.SecondNameAndRank}. Nobody was hurt, but I've pulled them off duty. ");
																} else {
																								EventCardBody.AppendLine($"I'm not sure how my authority could be so readily dismissed, but {crewMember.SecondNameAndRank} and {crewMember2.SecondNameAndRank} didn't seem to care when they launched into a heated argument on the bridge. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"Perhaps I should have been harder on them, but there's no point. The job isn't easy, they don't know each other, and they'll be rotated off shortly. ");
																} else{
																								EventCardBody.AppendLine($"At some point, I would have wanted to know what the fight was about. Can't say I'm all that interested at the moment. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																if (Coin.Toss()){
																								// crewMember3's entry. Its second branch says the
																								// fight was about the logger, which matches
																								// crewMember's second-branch entry below only when
																								// both tosses choose their second branch.
																								CrewLog log = crewMember3.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Everyone is talking about how {crewMember.SecondName} and {crewMember2.SecondName} had a fight right in front of {newCard.Author.SecondNameAndRank}. ");
																} else {
																								CrewLog log = crewMember3.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Someone just told me {crewMember.SecondName} and {crewMember2.SecondName} got into an argument about me. ");
																}
																if (Coin.Toss()){
																								// A second log, owned by crewMember and opened at
																								// the same times as the first; the two entries go
																								// into different members' logs.
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Ridiculous. I've been taken off duty just because {crewMember2.SecondName} can't control {crewMember2.HimselfHerselfItself()}.");
																} else {
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"I'm starting to get close to {crewMember3.SecondNameAndRank}. Even had a fight with {crewMember2.SecondName} about it. Not a good start to the mission. ");
																}
																return newCard;
								}
}
