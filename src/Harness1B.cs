/*
 * Builds an event card about a book tied to the artifacts, with a generated title. The title is
 * made once and used in whichever body sentence the first coin toss selects. A second toss adds
 * one of two crew-reaction lines, and a third chooses the entry a non-author crew member logs. The
 * body text is set on the card before the log is written, and the log is timed from the card's
 * Date.
 */
using System.Collections.Generic;
using System.Linq;

public class Harness1B : EventCardTemplate
{
								public Harness1B(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																// Excludes the card's Author; with no other crew
																// available, First() throws
																// InvalidOperationException.
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
		
																// The title is one of four prefixes, a space, then a
																// word from themedWordGenerators[1]. For example,
																// "Inscriptions of" plus the generated word gives
																// "Inscriptions of <word>".
																string bookTitle = NumericUtilities.Random(new string[] {"The Inner World of", "Behind the", "Outsiders of", "Inscriptions of"}) + " " + Singleton<RootTemplateManager>.Instance.themedWordGenerators[1].GenerateWord(4,10,true);
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"Apparently, the key to unlocking the artifacts is in a book called {bookTitle}. ");
																} else {
																								EventCardBody.AppendLine($"We're not the first to examine the statues. Recently, a book - {bookTitle} - was discovered that appeared to hold the key to activating the statues. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"I'm not happy about the crew calling it a ritual, but there's no other word for it. ");
																} else{
																								EventCardBody.AppendLine($"The crew are joking about the instructions, which seem to refer to dancing, chanting and bowing. It's absurd, of course. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																if (Coin.Toss()){
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Singing and dancing? What kind of experiment is this? ");
																} else {
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"Actually, it's not the first time I've sung and danced around a statue to try and unlock the power within. ");
																}
																return newCard;
								}
}
