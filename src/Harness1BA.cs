/*
 * Builds an event card in which one crew member is connected to the artifacts and a second crew
 * member logs an account of it. The first is then marked as dead. Both come from the same
 * reordered list of non-author crew, so they are always different people, and the list must hold
 * at least two. Coin tosses select the body's two sentences and the log entry independently.
 */
using System.Collections.Generic;
using System.Linq;

public class Harness1BA : EventCardTemplate
{
								public Harness1BA(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
																// List indexer: with fewer than two non-author crew,
																// this throws ArgumentOutOfRangeException.
																AlienAgentGameModel crewMember2 = crew[1];
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"The first step in the experiment was to prepare some kind of receptacle. ");
																} else{
																								EventCardBody.AppendLine($"The book seemed to hint at creating some kind of neural connection. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"{crewMember.SecondNameAndRank} volunteered to connect {crewMember.HimselfHerselfItself()} to the artifacts. There was a brief power surge, and then nothing. ");		
																} else{
																								EventCardBody.AppendLine($"We connected {crewMember.SecondNameAndRank} to the artifacts and monitored {crewMember.HimHerIt()} closely. Nothing. Perhaps we should try chanting. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																if (Coin.Toss()){
																								// The log belongs to crewMember2 but speaks about
																								// crewMember, using that member's pronoun helpers.
																								CrewLog log = crewMember2.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"We hooked {crewMember.SecondName} up to the artifacts. Nothing appeared to happen, but when I looked in {crewMember.HisHerIts()} eyes, they looked different somehow. ");
																} else {
																								CrewLog log = crewMember2.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"What a waste of time. We actually plugged {crewMember.SecondName} into the statues and found nothing. What were we expecting? ");
																}
																// IsDead is set only after the card text and the
																// log, which still name this crew member, have been
																// built.
																crewMember.IsDead = true;
																return newCard;
								}
}
