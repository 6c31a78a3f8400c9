/*
 * Builds an event card about bored crew turning to a creative pastime. The pastime is drawn once
 * from four options and reused by the body sentence and the log entry, so both mention the same
 * thing. The log is written by the first non-author crew member about the second, so at least two
 * non-author crew members must be available.
 */
using System.Collections.Generic;
using System.Linq;

public class KillCat1AB : EventCardTemplate
{
								public KillCat1AB(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																string techDeviceName = MissionBuilder.GetRandomTechJargon(true).ToLower();		
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"The crew's boredom has had the side effect of unleashing some creativity. ");
																} else{
																								EventCardBody.AppendLine($"Some of the crew have decided to take their minds off the job, with some surprising results. ");
																}
																// Each option carries its own article; for example,
																// "some poetry" fits both "There's now some poetry
																// circulating" and "working on some poetry".
																string creativityOutlet = NumericUtilities.Random(new string[] {"a new game", "some poetry", "some music", "some art"});
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"There's now {creativityOutlet} circulating among the crew. I don't pretend to understand it, but it's keeping their spirits up. ");
																} else{
																								EventCardBody.AppendLine($"Several crew members have showed me {creativityOutlet}. It seems harmless. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
																// No count check: fewer than two non-author crew
																// makes this indexer throw
																// ArgumentOutOfRangeException.
																AlienAgentGameModel crewMember2 = crew[1];
																if (Coin.Toss()){
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Everyone's talking how {crewMember2.SecondName} is working on {creativityOutlet}. ");
																} else {
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								// HeSheIt() stays lower case because it follows the
																								// name mid-sentence, giving for example "...she's
																								// been working on."
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"{crewMember2.SecondName} won't shut up about {creativityOutlet} {crewMember2.HeSheIt()}'s been working on. ");
																}
																return newCard;
								}
}
