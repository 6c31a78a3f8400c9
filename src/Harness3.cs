/// <summary>
/// Event card template whose body is just the chant returned by
/// MissionBuilder.GenerateCultistChant, followed by a line break. TimeToAdd is 27 hours, and it
/// needs no crew, tosses or effects.
/// </summary>
public class Harness3 : EventCardTemplate
{
								public Harness3(){
																TimeToAdd = new System.TimeSpan(1,3,0,0,0);
								}
								public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
								{
																EventCard newCard = new EventCard(mission, this, predecessorEvent);
																System.Text.StringBuilder EventCardBody = new System.Text.StringBuilder();
		
																EventCardBody.AppendLine(MissionBuilder.GenerateCultistChant());
		
																newCard.EventCardText = EventCardBody.ToString();
																return newCard;
								}
}
