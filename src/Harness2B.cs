/*
 * Builds an event card about the crew beginning to speak a strange language, from two coin tosses
 * that each pick one of two sentences. Only the first option of the first toss uses the crew
 * member, through its name, rank and pronoun helpers. Nothing else on the card or mission is
 * changed.
 */
using System.Collections.Generic;
using System.Linq;

public class Harness2B : EventCardTemplate
{
								public Harness2B(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																// Needs one non-author crew member, or First() throws;
																// the unused crewMember2 is null without a second.
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
																AlienAgentGameModel crewMember2 = crew.ElementAtOrDefault(1);
		
																if (Coin.Toss()){
																								// His/her/its and him/her/it come from the crew
																								// member's own helpers, so the sentence follows that
																								// member's pronouns.
																								EventCardBody.AppendLine($"We had some kind of visitor. It was the body of {crewMember.SecondNameAndRank}, but not {crewMember.HisHerIts()} voice. The crew can't help but listen to {crewMember.HimHerIt()} - myself included. ");
																} else{
																								EventCardBody.AppendLine($"There's something happening to the crew. It's like they're starting to speak a new language. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"It's strange. While I don't know the language, the words are registering somehow. ");
																} else{
																								EventCardBody.AppendLine($"It's a mix of words and gibberish. But I can make out that something, or someone, is coming. ");
																}
																// The body is read from the builder once, after both
																// lines are appended, so the card holds both
																// sentences, each ending with a line break.
																newCard.EventCardText = EventCardBody.ToString();
																return newCard;
								}
}
