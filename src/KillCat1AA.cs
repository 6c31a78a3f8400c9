/*
 * Builds an event card about bored crew building a device, named with
 * MissionBuilder.GetRandomTechJargon in lower case. The name is made once and shared by the card
 * body and the log so they agree. The log is written by the first non-author crew member. The
 * second, when present, can be quoted in it with a random benefit and percentage.
 */
using System.Collections.Generic;
using System.Linq;

public class KillCat1AA : EventCardTemplate
{
								public KillCat1AA(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																// ToLower() is applied because the jargon is placed
																// mid-sentence, as in "complaints about the ...".
																string techDeviceName = MissionBuilder.GetRandomTechJargon(true).ToLower();		
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"It seems the crew's apparent boredom is paying off. ");
																} else{
																								EventCardBody.AppendLine($"Some crew members appear to have put their lingering apathy to good use. ");
																}
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"A small, industrious group have developed a new kind of technology: {techDeviceName} ");
																} else{
																								EventCardBody.AppendLine($"There have been complaints about the {techDeviceName} for months, so a few crew members have built a new one. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
		
																// The second non-author crew member is taken only if
																// there is one; otherwise the first log branch, which
																// never uses the second, is always chosen.
																List<AlienAgentGameModel> crew = mission.Location.CrewAvailable.Where(c=>c != newCard.Author).Shuffle().ToList();
																AlienAgentGameModel crewMember = crew.First();
																// Count > 1 guards the index, whereas a bare crew[1]
																// would throw with a single non-author crew member.
																AlienAgentGameModel crewMember2 = crew.Count > 1 ? crew[1] : null;
																if (crewMember2 == null || Coin.Toss()){
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"We did it. We now have a prototype {techDeviceName}. {newCard.Author.SecondNameAndRank} wants us to keep working on it. ");
																} else {
																								CrewLog log = crewMember.OpenCrewLog(newCard.Date.AddMinutes(1));
																								// UnityEngine.Random.Range with ints excludes the
																								// upper bound, so the figure is 5 to 69; a draw of
																								// 37 gives "by 37%". The pronoun is title-cased
																								// because it starts a sentence.
																								log.LoadLogEvent(newCard.Date.AddMinutes(12),$"{crewMember2.SecondName} showed me the new {techDeviceName}. {StringUtilities.StringToTitleCase(crewMember2.HeSheIt())} says it will {NumericUtilities.Random(new string[] {"boost power", "increase efficiency", "reduce downtime", "prevent failure rates"})} by {(UnityEngine.Random.Range(5,70).ToString() + "%")}. ");
																}
																return newCard;
								}
}
