/*
 * Builds an event card of eerie happenings from two coin tosses, each choosing between two
 * sentences. Some sentences fill in one of four phrases at random. Only the first option of the
 * first sentence names a crew member, and no log or mission effect is produced.
 */
using System.Collections.Generic;
using System.Linq;

public class Harness2A : EventCardTemplate
{
								public Harness2A(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																// First() runs whatever the tosses later choose, so
																// the card needs one non-author crew member even
																// when the chosen lines never name anyone.
																AlienAgentGameModel crewMember = crew.First();
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"Our sensors seem to be going crazy. {crewMember.SecondNameAndRank} reported that the ship's mass has tripled, which is impossible. ");
																} else {
																								// The phrase is picked while the text is built; for
																								// example, "the dark one" yields "...something about
																								// the dark one."
																								EventCardBody.AppendLine($"The crew is behaving strangely. I'm hearing whispers everywhere I go, something about {NumericUtilities.Random(new string[] {"the old one", "the dark one", "the great one", "the small one"})}. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"And then there's the damn {NumericUtilities.Random(new string[] {"music", "rattling", "drumming", "humming"})}. Hard to get any peace around here. ");
																} else{
																								EventCardBody.AppendLine($"And then there's the strange writing I'm seeing everywhere. Looks like gibberish, but somehow... familiar. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
																return newCard;
								}
}
