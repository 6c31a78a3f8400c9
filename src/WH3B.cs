/*
 * Builds the event card in which creatures pour through the portal; it kills up to a quarter of
 * the crew and raises one security factor. A single Coin.Toss() sets a flag that chooses both the
 * card text and the factor: true means reinforced bulkheads and door locks, false means boosted
 * sentinel power. A randomly drawn crew member then logs a matching entry that names the author.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class WH3B : EventCardTemplate
{
    public WH3B()
    {
        // TimeToAdd is three hours and forty-five minutes.
        TimeToAdd = new TimeSpan(0, 3, 45, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        PartitionGameModel portalPartition = NumericUtilities.Random(mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM));

        StringBuilder builder = new StringBuilder();

        bool sentinels = false;
        if (Coin.Toss())
        {
            sentinels = true;
            builder.Append("More of the things started pouring through the portal about half an hour ago. Fortunately, we had the foresight to reinforce the bulkheads, which is gave us the edge early on. But they're starting to overwhelm us. Several crew members have died. ");
        }
        else
        {
            builder.Append("More of the things started pouring through the portal about half an hour ago. Fortunately, boost power to the sentinels, which is gave us the edge early on. But they're starting to overwhelm us. Several crew members have died. ");
        }

        // Rounds up a quarter of the full crew count, author included: 10 crew gives 2.5, rounded
        // up to 3; 1 crew gives 1; 0 crew gives 0.
        int maxCrewLossCount = Mathf.CeilToInt(mission.Location.CrewAvailable.Count * 0.25f);
        // The author is filtered out before Take, so the author is never among the dead, and fewer
        // than the maximum die when too few others exist.
        IEnumerable<AlienAgentGameModel> crewToKill = mission.Location.CrewAvailable
            .Where(c => c != card.Author).Take(maxCrewLossCount);

        foreach (AlienAgentGameModel alienAgent in crewToKill)
        {
            alienAgent.IsDead = true;
        }

        if (sentinels)
        {
            // The current value is tripled and passed along with 20 and 80; with door locks at 15,
            // the requested value is 45.
            int doorLocks = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS];
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, doorLocks * 3, 20, 80);
        }
        else
        {
            int sentinelPower = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SENTINEL_POWER];
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, sentinelPower * 3, 20, 80);
        }

        card.EventCardText = builder.ToString();

        // Unlike crewToKill, this draw does not exclude the author.
        AlienAgentGameModel crew = NumericUtilities.Random(mission.Location.CrewAvailable);
        // The log opens two minutes after the card's date and its entry is stamped at ten minutes.
        CrewLog log = crew.OpenCrewLog(card.Date.AddMinutes(2));

        if (sentinels)
        {
            log.LoadLogEvent(card.Date.AddMinutes(10), string.Format("They're all over the ship. {0} ordered everyone to secure bulkheads as much as possible. But the moment they get through, we'll have a swarm on the ship and no defenses. ", card.Author.SecondNameAndRank));
        }
        else
        {
            log.LoadLogEvent(card.Date.AddMinutes(10), string.Format("They're all over the ship. {0} deployed more sentinels. Not sure what good they'll do if we can't contain them. ", card.Author.SecondNameAndRank));
        }

        return card;
    }
}
