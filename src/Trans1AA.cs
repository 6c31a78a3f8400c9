/*
 * Builds a journal event in which a crew member confronts the author about the unexplained
 * mission, then writes a matching entry into that crew member's log. GenerateEvent takes the first
 * crew member other than the author from a shuffled list. It builds the card text from two
 * independent Coin.Toss choices plus a fixed closing line. A third toss picks which log entry is
 * written. Nothing else in the mission is changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class Trans1AA : EventCardTemplate
{
    public Trans1AA()
    {
        // Sets TimeToAdd to one day and three hours, which is 27 hours.
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // Needs at least one crew member besides the author, because First throws on an empty
        // list. The author is filtered out before Shuffle, so the log never comes from the author.
        List<AlienAgentGameModel> otherCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel crewMember = otherCrew.First();

        if (Coin.Toss())
        {
            sb.AppendLine($"It was bound to happen. {crewMember.SecondNameAndRank} asked me straight out what was happening. ");
        }
        else
        {
            sb.AppendLine($"This is starting to get out of hand. {crewMember.SecondNameAndRank} says the crew think I'm being secretive. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"Then it turned sour. {crewMember.SecondName} started making threats, saying the technicians would throw down their tools. ");
        }
        else
        {
            sb.AppendLine($"{crewMember.SecondName} stopped short of making a threat, but suggested that he and other crew members may just stop working until their actual mission is revealed. ");
        }

        sb.AppendLine($"Where is that damn briefing from Command? What are we doing out here? ");

        thisEvent.EventCardText = sb.ToString();

        if (Coin.Toss())
        {
            // Both branches open the log one minute after the event and stamp the entry at twelve
            // minutes. The other cards in this set use the same offsets.
            CrewLog cl = crewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"I asked {thisEvent.Author.SecondNameAndRank} straight out: what are doing here? {StringUtilities.StringToTitleCase(thisEvent.Author.HeSheIt())} had nothing. I believe {thisEvent.Author.HimHerIt()} too. {StringUtilities.StringToTitleCase(thisEvent.Author.HeSheIt())}'s just as clueless as we are. ");
        }
        else
        {
            CrewLog cl = crewMember.OpenCrewLog(thisEvent.Date.AddMinutes(1));
            cl.LoadLogEvent(thisEvent.Date.AddMinutes(12), $"I think I went too far. I may have hinted to {thisEvent.Author.SecondNameAndRank} that we'll stop work unless {thisEvent.Author.HeSheIt()} tells us why we're here. Now I have a security detail shadowing me. ");
        }

        return thisEvent;
    }
}
