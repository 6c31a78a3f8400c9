/*
 * Builds the opening event card of a mission. It combines an opening line for the author and
 * location, one of two randomly chosen mission descriptions, and a summary of crew status. It
 * closes with a comparison of how the author's subordinates relate against the whole crew.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Trans0 : EventCardTemplate
{
    public Trans0() 
    {
        // One day and three hours.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard ec = new EventCard(mission, this, predecessorEvent);
        var sb = new StringBuilder();
        sb.AppendLine(MissionBuilder.GetOpeningLine(ec.Author, mission.Location));
        // The coin decides whether the mission names its target sector or is still waiting on a
        // briefing.
        if (Coin.Toss())
        {
            sb.AppendLine(string.Format("We're travelling to sector " + mission.Location.sector.Coord + " to conduct some {0} research. ",
                new[] { "genetic", "biological", "medical" }.Random()));
        }
        else
        {
            sb.AppendLine(string.Format("We're due to receive a further briefing from central command about our research mission, " +
                "but for now the crew will be conducting routine {0} research. ",
                new[] { "medical", "biological" }.Random()));
        }

        // The two helper texts are joined into a single line, so crew status and relationship
        // comparison read as one passage.
        sb.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(ec.Author, mission.Location));
        sb.AppendLine("Despite that, the crew seem unconvinced about our mission. I'll need to keep " +
            "on top of this. ");

        ec.EventCardText = sb.ToString();
        return ec;
    }
}
