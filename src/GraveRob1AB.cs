/*
 * Narrates the loss of an away-team member on the derelict and marks that character dead. Two crew
 * members come from the shuffled list of crew other than the card author: the first writes the
 * log, and the second is the one lost, named in both the card text and the log. IsDead is set only
 * after all text is built, so the name and pronouns are read before the state changes.
 */
using System.Text;
using System.Linq;

public class GraveRob1AB : EventCardTemplate
{
	public GraveRob1AB () : base()
	{
		TimeToAdd = new System.TimeSpan (1, 3, 0, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var baseEvent = new EventCard(mission, this, predecessorEvent);

		var eventText = new StringBuilder ();

		var characters = mission.Location.CrewAvailable.Where(c => c != baseEvent.Author).Shuffle().ToList();
		var author = characters.First ();
		// Indexing needs at least two crew besides the card author; with fewer, the list indexer
		// throws ArgumentOutOfRangeException.
		var author2 = characters[1];

		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("Empty. That's the initial assessment from the exploration team. "));
		} else {
			eventText.AppendLine (string.Format ("Despite the apparent wreckage, the ship's interior is vacant. "));
		}


		if (Coin.Toss ()) {
			eventText.AppendLine (string.Format ("But the place isn't safe. We lost {0} when a bulkhead collapsed. The team hasn't been able to recover the body. ", author2.SecondNameAndRank));
		} else {
			eventText.AppendLine (string.Format ("{0} won't be coming home with us. The ship's in such a poor state that {1} slid down a shaft, which collapsed after {2}. ", author2.SecondNameAndRank, author2.HeSheIt(), author2.HimHerIt()));
		}

		baseEvent.EventCardText = eventText.ToString ();

		if (Coin.Toss ()) {		
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			// HeSheIt opens a sentence here, so it is passed through StringToTitleCase; the later
			// lowercase use falls mid-sentence.
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("We lost {0}. There was no sound. No scream. {1} was just gone. The only explanation is {2} became trapped when the {3} collapsed. ", author2.SecondName, author2.HeSheIt().StringToTitleCase(), author2.HeSheIt(), NumericUtilities.Random (new string[] {"bridge", "archives", "vault", "cargo hold" })));
		} else {
			var charLog = author.OpenCrewLog (baseEvent.Date.AddMinutes (1));
			charLog.LoadLogEvent (baseEvent.Date.AddMinutes (12), string.Format ("We were exploring the {0} when {1} went missing. {2} ordered us to return. Seems strange to leave {3} here. ", NumericUtilities.Random (new string[] {"bridge", "archives", "vault", "cargo hold" }), author2.SecondName, baseEvent.Author.SecondNameAndRank, author2.HimHerIt()));
		}

		author2.IsDead = true;

		return baseEvent;
	}
}
