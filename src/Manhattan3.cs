/*
 * Produces a pre-launch event card in two steps: one coin toss chooses an opening sentence, then a
 * second chooses a security action whose text and game effect are added together.
 */
using System;
using System.Text;

public class Manhattan3 : EventCardTemplate 
{
    public Manhattan3() :
        base()
    {
		TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

	public override EventCard GenerateEvent ( Mission mission, EventCard predecessorEvent)
	{
		EventCard event_card = new EventCard(mission, this, predecessorEvent);
		
		System.Text.StringBuilder text = new System.Text.StringBuilder();


		if (Coin.Toss())
			text.AppendLine(string.Format("Our preparations are almost complete. "));
		else
			text.AppendLine( string.Format("We need to make one final pass on our security measures. ") );

		if ( Coin.Toss()) {
			text.AppendLine(string.Format("I've given the order to boost our signal dampening. This is too confidential to risk any leaks. "));
			// Raises the SIGNAL_DAMP security factor at the mission location by 20, matching the
			// order described in the text.
			MissionBuilder.AdjustSecurity( mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 20);
		} else {
			text.AppendLine(string.Format("I've instructed the crew to prepare a few more sentinels. We can't be too sure. "));
			// Makes five separate PlaceSentinel calls at the mission location, one on each pass of
			// the loop.
			for (int i = 0; i < 5; i++)
				MissionBuilder.PlaceSentinel( mission.Location, 0, 2, true);
		}

		event_card.EventCardText = text.ToString();
		return event_card;
	}

}
