/*
 * Builds an early event where the author senses the crew is hiding something, and gives one other
 * crew member a log entry showing the same unease. Two independent Coin.Toss calls build the card
 * text, giving four possible openings. A third toss picks the log wording. Only card text and a
 * crew log are produced; the ship is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class Trans1B : EventCardTemplate
{
    public Trans1B()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"I have the strangest feeling. It's as if the crew is hiding something from me. ");
        }
        else
        {
            sb.AppendLine($"For the past few days, I've noticed that some of the crew aren't at their usual post. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"It's probably nothing. We've been floating out here in the middle of nowhere for a few days, it's hard to stay motivated. ");
        }
        else
        {
            sb.AppendLine($"Perhaps it's the routine work, or the fact that we're far from home. But still, I'll need to keep an eye on this. ");
        }

        thisEvent.EventCardText = sb.ToString();

        // The author is excluded so the log comes from someone else. First throws if no other crew
        // member is available.
        List<AlienAgentGameModel> otherCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel otherCrewMember = otherCrew.First();
        if (Coin.Toss())
        {
            // The log opens one minute after the event and its entry is stamped at twelve minutes,
            // the same offsets used by the other cards here.
            CrewLog cl1 = otherCrewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl1.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"I heard some of the crew talking about {thisEvent.Author.SecondNameAndRank}. They said he doesn't have a clue... but about what? ");
        }
        else
        {
            CrewLog cl2 = otherCrewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl2.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"Had a strange conversation with {thisEvent.Author.SecondNameAndRank}. Wanted to know how I'm feeling. I told {thisEvent.Author.HimHerIt()} I had no idea why we were out here in the middle of nowhere, but other than that, I was fine. ");
        }

        return thisEvent;
    }
}
