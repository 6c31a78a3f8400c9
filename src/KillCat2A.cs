/// <summary>
/// Short follow-up event card template: a single coin toss picks one of two sentences about an
/// inspired crew for the body. It reads no crew list, writes no log and changes nothing on the
/// mission; TimeToAdd is 27 hours.
/// </summary>
public class KillCat2A : EventCardTemplate
{
								public KillCat2A(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																if (Coin.Toss()){
																								EventCardBody.AppendLine($"The crew's getting inspired. I'll need to find a way to tap into this. ");
																} else{
																								EventCardBody.AppendLine($"While the crew seem happier, I'll need to keep them focused. ");
																}
																newCard.EventCardText = EventCardBody.ToString();
																return newCard;
								}
}
