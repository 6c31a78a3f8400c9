/*
 * Builds a follow-up card saying the life support anomaly is still unresolved and may be
 * hazardous, assembled from two independent coin-tossed sentences, which gives four possible
 * texts. It then writes a single crew log entry. Only the card text and that log change; no power,
 * doors or crew state are touched.
 */
using System.Linq;
using System.Text;

public class VectorPathogen1A : EventCardTemplate
{
    public VectorPathogen1A() : base()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"We still haven't zeroed in on the problem with life support. ");
        }
        else
        {
            sb.AppendLine($"We don't yet know what caused the anomalous reading in the life support system, but it appears to be registering in multiple parts of the ship. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"It doesn't seem to be hazardous, but we'll continue to investigate. ");
        }
        else
        {
            sb.AppendLine($"There's a chance it could be hazardous, but there's not much we can do until we investigate. ");
        }

        eventCard.EventCardText = sb.ToString();

        // The three picks below index the list directly, so at least three crew other than the
        // author are needed. With only one or two, candidates[1] or candidates[2] throws
        // ArgumentOutOfRangeException, and an empty list makes First() throw.
        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        AlienAgentGameModel non1 = candidates.First();
        AlienAgentGameModel non2 = candidates[1];
        AlienAgentGameModel non3 = candidates[2];

        // Either non1 writes as the sick crew member, or non3 writes about non1 and non2 missing
        // their shifts.
        if (Coin.Toss())
        {
            CrewLog log = non1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            // The symptom phrase is one of three fixed options, and the entry lands eleven minutes
            // after the log opens.
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Couldn't make it to my shift today. {NumericUtilities.Random(new[] { "Just too weak", "Can't stop coughing", "My whole body aches" })}. Hope it's not contagious. ");
        }
        else
        {
            CrewLog log = non3.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Strange. {non1.SecondName} rarely misses a shift. I heard that {non2.SecondName} didn't show up either. ");
        }

        return eventCard;
    }

 
}
