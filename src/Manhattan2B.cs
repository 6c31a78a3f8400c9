/*
 * Builds a narrative event card from two independent coin tosses. The first picks when the
 * experiments start, and the second either praises the crew or orders a life-support check, which
 * also changes game state.
 */
using System;

public class Manhattan2B : EventCardTemplate
{
    public Manhattan2B() :
        base()
    {
		// One day and three hours, stored in the inherited TimeToAdd.
		TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

	public override EventCard GenerateEvent ( Mission mission, EventCard predecessorEvent)
	{
		EventCard event_card = new EventCard(mission, this, predecessorEvent);
		
		System.Text.StringBuilder text = new System.Text.StringBuilder();

		
		string tech = MissionBuilder.GetRandomTechJargon( true ).ToLower();
		if (Coin.Toss())
			text.AppendLine(string.Format("We'll be starting the first experiments in a few days. "));
		else
			text.AppendLine(string.Format("We can't start the experiments until we've finished preparing the {0}. It may take a few days. ",tech));
		

		if ( Coin.Toss())
			text.AppendLine(string.Format("Despite the concerns I have about the mission, I'm grateful for the crew's blind enthusiasm. "));
		else {
			text.AppendLine(string.Format("I'll need to get the crew to take a look at the life support system. "));
			// Raises the mission location's ATMOSPHERE power factor by 20 so the game state
			// matches the life-support line just added.
			MissionBuilder.AdjustPower( mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);
		}

		event_card.EventCardText = text.ToString();
		return event_card;
	}

}
