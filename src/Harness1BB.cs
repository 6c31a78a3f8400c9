/*
 * Builds an event card in which a crew member studies the book, and applies one of two mission
 * effects to the location. The first coin toss only picks wording. The second toss picks both the
 * sentence and the effect, so the text and the game state always agree: either the security factor
 * WATCHER_POWER or the power factor RESERVE is adjusted by 20 through MissionBuilder. No crew log
 * is written.
 */
using System.Collections.Generic;
using System.Linq;

public class Harness1BB : EventCardTemplate
{
								public Harness1BB(){
																// Sets TimeToAdd to 27 hours (one day, three hours).
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																// One crew member other than the author must be
																// available, or First() throws.
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
																// crewMember2 appears in no text or effect below, and is
																// null when only one other crew member is available.
																AlienAgentGameModel crewMember2 = crew.ElementAtOrDefault(1);
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"After examining the book overnight, {crewMember.SecondNameAndRank} may have found a solution. ");
																} else{
																								EventCardBody.AppendLine($"{crewMember.SecondNameAndRank} had been studying the book closely and may have put us on the right path. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"Some of the patterns in the book seemed to hint at a particular signal frequency. By boosting more power to our signal detectors, the artifacts seemed to respond with their own signals. ");
																								// The change to mission.Location happens inside
																								// GenerateEvent, before the card's text is even set.
																								MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 20);
																} else {
																								EventCardBody.AppendLine($"A particular passage in the book referred to the artifacts as a kind of circuit. But incredibly, flowing a current through them all seemed to boost the ship's power. It seems impossible. ");		
																								// Same amount, 20, but applied to the reserve power
																								// factor instead of security.
																								MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.RESERVE, 20);
																}
																newCard.EventCardText = EventCardBody.ToString();
																return newCard;
								}
}
