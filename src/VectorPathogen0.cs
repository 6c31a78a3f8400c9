/*
 * Builds the opening card of the pathogen chain. One crew member other than the card's author
 * reports an odd life support reading, the card text is written, a matching entry goes into that
 * member's crew log, and atmosphere power is shifted. A single Coin.Toss result, held in
 * dropAtmosphere, drives the text, the log wording and the power change, so the story and the game
 * state always agree.
 */
using System.Linq;
using System.Text;

public class VectorPathogen0 : EventCardTemplate
{
    public VectorPathogen0() : base()
    {
        // One day and three hours, that is 27 hours.
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // The author is excluded by reference, so the reporter is never the card's author. If no
        // one else is available, First() below throws InvalidOperationException.
        var candidates = mission.Location.CrewAvailable.Where(c => !ReferenceEquals(c, eventCard.Author)).Shuffle<AlienAgentGameModel>().ToList();

        AlienAgentGameModel reporter = candidates.First();

        sb.AppendLine($"{reporter.SecondNameAndRank} reported some kind of {NumericUtilities.Random(new[] { "strange", "odd", "bizarre", "anomalous" })} reading from the {NumericUtilities.Random(new[] { "life support", "atmosphere control" })} system. ");

        bool dropAtmosphere = Coin.Toss();
         
        if (dropAtmosphere)
        {
            sb.AppendLine($"The reading is unreliable, so it could be nothing. {reporter.SecondName} is boosting power to life support to see if we can stabilise it. ");
        }
        else
        {
            sb.AppendLine($"The reading is steady, but we can't get a good reading. {reporter.SecondName} is lowering life support in some zones to try to isolate it. ");
        }

        eventCard.EventCardText = sb.ToString();

        // The log opens one minute after the card's date, and its entry is stamped at the
        // twelve-minute mark, eleven minutes later.
        CrewLog log = reporter.OpenCrewLog(eventCard.Date.AddMinutes(1));
        log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"The life support system detected something unusual. {(dropAtmosphere ? "I'm boosting power to the system to see if I can get a solid reading" : "I'm going to try to safely reduce power to life support so I can track down the source")}. ");

        // True raises atmosphere power by 20 and false lowers it by 20, matching the boosting or
        // lowering already written into the text and the log.
        if (dropAtmosphere)
        {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, increment: 20);
        }
        else
        {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, increment: -20);
        }

        return eventCard;
    }

}
