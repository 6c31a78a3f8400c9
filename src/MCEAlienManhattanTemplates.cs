/*
 * Builds the event cards for one branching mission storyline. Each class derives from
 * EventCardTemplate, sets TimeToAdd in its constructor, and overrides GenerateEvent to create an
 * EventCard from the mission and the preceding card. GenerateEvent picks each sentence with a coin
 * toss and stores the joined lines in EventCardText. Most cards also choose crew other than the
 * card's author and add a crew log entry timed just after the card. Several also change the
 * location through MissionBuilder: doors around a chosen partition, security, power, corpses or
 * sentinels. Some of these changes happen on every run; others depend on which branch the toss
 * picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

/// <summary>
/// Reports two crew members arriving late or coming and going, and has a third write about how the
/// author handled it.
/// </summary>
public class KillCat1BB : EventCardTemplate
{

    public KillCat1BB()
    {
        // Days, hours, minutes, seconds, milliseconds, so the span is one day and three hours;
        // every card here uses the same value.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // The constructor is given the predecessor card, and Author and Date are read from the new
        // card below, so both must be set when construction returns.
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();


        // Filters out the card's author so every name used below is another crew member. First
        // throws InvalidOperationException if nobody else is available, and allAgents[2] throws
        // ArgumentOutOfRangeException with fewer than three, so this card needs at least three
        // crew besides the author.
        List<AlienAgentGameModel> allAgents = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel agent1 = allAgents.First();
        AlienAgentGameModel agent2 = allAgents[1];
        AlienAgentGameModel agent3 = allAgents[2];

        // Two independent tosses each choose one of two lines, giving four possible card texts.
        if (Coin.Toss()) {
            sb.AppendLine($"I'm getting too old for this. {agent1.SecondNameAndRank} and {agent2.SecondNameAndRank} were late to their shift today. ");
        } else {
            sb.AppendLine($"Apparently, the job is optional for some. {agent1.SecondNameAndRank} and {agent2.SecondNameAndRank} seem to be coming and going as they please. ");
        }

        if (Coin.Toss()) {
            sb.AppendLine($"I don't know why, exactly. But the whispers from the rest of the crew tell me all I need to know. ");
        } else {
            sb.AppendLine($"There are protocols for this. I'll need to speak to them. If only to send a message to the crew. ");
        }

        // AppendLine adds a line break after each sentence, so the card text is two lines.
        eventCard.EventCardText = sb.ToString();


        if (Coin.Toss()) {
            // agent3 writes about agent1 and agent2, taken from different positions in the same
            // list. The log opens one minute after the card and its entry is twelve minutes after
            // it; a card dated 08:00 gives a log at 08:01 and an entry at 08:12.
            CrewLog log = agent3.OpenCrewLog(eventCard.Date.AddMinutes(1));
            // HeSheIt is title-cased where it starts a sentence and left as is mid-sentence.
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} seems to know about {agent1.SecondName} and {agent2.SecondName}. {eventCard.Author.HeSheIt().StringToTitleCase()} doesn't look angry. I'd say {eventCard.Author.HeSheIt()}'s just disappointed. ");
        } else {
            CrewLog log = agent3.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} spoke to {agent1.SecondName} and {agent2.SecondName} about their relationship. They denied it, but that only made it worse. They've been taken off duty. ");
        }

        return eventCard;
    }
}

/// <summary>
/// A text-only card about the crew losing morale; it writes no crew log and changes nothing in the
/// location.
/// </summary>
public class KillCat2B : EventCardTemplate
{

    public KillCat2B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    /// <summary>
    /// Needs nothing from the mission beyond what EventCard's constructor reads, so it works with
    /// any crew size.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {

        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"I'm starting to lose the crew. They aren't insubordinate, but they're riding a fine line. ");
        }
        else
        {
            sb.AppendLine($"I believe I've unwittingly extinguished the enthusiasm that much of the crew had for this mission. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"I'm going to give the crew a break. ");
        }
        else
        {
            sb.AppendLine($"I think we all need a break. Get to know one another properly. Otherwise, things will only get worse. ");
        }

        eventCard.EventCardText = sb.ToString();
        return eventCard;
    }
}

/// <summary>
/// A text-only card about the crew's motivation returning, with no crew log and no location change.
/// </summary>
public class KillCat3 : EventCardTemplate
{

    public KillCat3()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    /// <summary>
    /// As with KillCat2B, two tosses choose among four texts, and the mission is only passed on to
    /// EventCard.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"The past week has tested us, but the crew is starting to seem eager again. ");
        }
        else
        {
            sb.AppendLine($"It might be just me, but the crew seem more motivated now than they have all week. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"We're due to leave the sector shortly. I hope this keeps up until the tour is over. ");
        }
        else
        {
            sb.AppendLine($"We have a few more missions up our sleeves, so let's hope we can keep it up. ");
        }

        eventCard.EventCardText = sb.ToString();
        return eventCard;
    }
}

/// <summary>
/// Writes the opening card from MissionBuilder and EventCardHelpers text, with no coin tosses and
/// no crew log.
/// </summary>
public class Manhattan0 : EventCardTemplate
{

    public Manhattan0()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // The card is created first because its Author is needed for the opening line and the
        // relationship summary.
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();
        eventCard.EventCardText = sb.ToString();

        // Intro
        sb.AppendLine(MissionBuilder.GetOpeningLine(eventCard.Author, mission.Location));

        // The purpose line is built from the location's sector, the location itself and the
        // campaign's assigned category.
        sb.AppendLine(MissionBuilder.GetGeneralMissionPurpose(
            mission.Location.sector, 
            mission.Location, 
            mission.Campaign.AssignedCategory
        ));

        // Intro text
        sb.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(eventCard.Author, mission.Location));

        // The text is read only after all three AppendLine calls, because ToString returns a
        // string of the builder's contents at that moment.
        eventCard.EventCardText = sb.ToString();
        return eventCard;
    }
}

/// <summary>
/// Describes crew unease about the mission and has one crew member log either personal doubt or the
/// author's warning.
/// </summary>
public class Manhattan1A : EventCardTemplate
{

    public Manhattan1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"The crew have some of idea about the mission. But some aren't happy about the potential consequences. ");
        }
        else
        {
            sb.AppendLine($"I can't say that the crew is completely on board for this mission. Several are starting to voice their concerns. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"As long as they keep their voices quiet, we should be ok. ");
        }
        else
        {
            sb.AppendLine($"If they start actively challenging me, I'll need to take action. ");
        }

        eventCard.EventCardText = sb.ToString();


        // Only one crew member other than the author is needed; First throws
        // InvalidOperationException if there is none.
        List<AlienAgentGameModel> availableCrew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel crewMember = availableCrew.First();

        if (Coin.Toss())
        {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm not sure where I stand on this mission. This kind of research is always risky. ");
        }
        else
        {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            // The log repeats the author's name and pronoun, so it reads as one crew member's view
            // of the author's action in the card text.
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} had a word to some of the crew. {eventCard.Author.HeSheIt().StringToTitleCase()} isn't going to stand for anyone questioning the mission. I wish {eventCard.Author.HeSheIt()} would give us more details, otherwise we'll just fill in the blanks ourselves. ");
        }

        return eventCard;
    }
}

/// <summary>
/// Reports a device failure and adjusts the doors around one accessible room, preferring storage,
/// living and weapon-lab rooms.
/// </summary>
public class Manhattan1AA : EventCardTemplate
{
    public Manhattan1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // Only membership in this set matters. The order of entries has no effect on which room is
        // picked.
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PartitionTypes.CARGO_HOLD,   // I'd keep the innocent crew members safe
            PartitionTypes.STOREROOM,
            PartitionTypes.LIVING_QUARTERS,
            PartitionTypes.DORMITORY,
            PartitionTypes.WEAPON_LAB
        };

        // OrderByDescending on a bool puts true before false and is stable, so rooms of a listed
        // type come first, still in shuffled order. For shuffled rooms [Bridge, Dormitory, Galley,
        // Storeroom], the result is [Dormitory, Storeroom, Bridge, Galley]. A room of another type
        // is used only when no listed type is accessible.
        List<PartitionGameModel> partitions = mission.Location
            .PartitionsAccessibleRoomsOnly
            .Shuffle()
            .ToList()
            .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
            .ToList();

        // Drawn once so the card text and the crew log name the same device.
        string randomTechJargon = MissionBuilder.GetRandomTechJargon(true);
        // First throws InvalidOperationException if the location has no accessible rooms.
        PartitionGameModel partitionToLock = partitions.First();

        if (Coin.Toss()) {
            sb.AppendLine($"I don't want to jump to any conclusions, but some of our more passivist crew members may be causing trouble. ");
        } else {
            sb.AppendLine($"Perhaps those discontented whispers are turning into actions. ");
        }

        if (Coin.Toss()) {
            sb.AppendLine($"The {randomTechJargon}, a crucial piece of our research, is malfunctioning. ");
        } else {
            // Only this branch names the room in the card text. The room's doors are adjusted in
            // both branches.
            sb.AppendLine($"The {randomTechJargon} is offline. If it was intentional, then the only way someone could access it would be by going through {partitionToLock.FullName}. ");
        }


        eventCard.EventCardText = sb.ToString();

        List<AlienAgentGameModel> availableCrew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel crewMember = availableCrew.First();
        // After either log entry, AdjustDoorsAroundPartition is called on partitionToLock with 30.
        // The second log branch refers to that lock-down, whichever card text was chosen.
        if (Coin.Toss()) {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Just heard the {randomTechJargon} isn't working. Apparently it's crucial to the mission. ");
        } else {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Why has {eventCard.Author.SecondNameAndRank} locked down {partitionToLock.FullName}? ");
        }

        // Lock
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partitionToLock, 30);

        return eventCard;
    }
}

/// <summary>
/// Reports encrypted crew messages, changes one security factor, and has a crew member react in a
/// log.
/// </summary>
public class Manhattan1AB : EventCardTemplate
{
    public Manhattan1AB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();
        // Drawn before the text so the same device appears in the card text and in the crew log.
        string randomTechJargon = MissionBuilder.GetRandomTechJargon(true);

        if (Coin.Toss()) {
            sb.AppendLine($"Our security systems discovered some encrypted transmissions being sent among the crew. ");
        } else {
            sb.AppendLine($"Looks like some of the crew are trying to coordinate without me knowing. ");
        }

        if (Coin.Toss()) {
            sb.AppendLine($"The encrypted messages we found contain detailed information about {randomTechJargon}. I've boosted our signal detection to see if I can locate the source of the messages. ");
            // The security change goes with the sentence: watcher power rises by 20 with the
            // signal-detection line.
            MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.WATCHER_POWER, 20);
        } else {
            sb.AppendLine($"I don't know who exactly, but the encrypted messages we found contain details about the ship's sentinel technology. I've put them offline for now. ");
            // With the sentinel line, sentinel power drops by 20 instead. Exactly one of the two
            // factors changes per card.
            MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.SENTINEL_POWER, -20);
        }


        eventCard.EventCardText = sb.ToString();

        // Needs at least two crew besides the author: allAgents[1] throws
        // ArgumentOutOfRangeException with only one.
        List<AlienAgentGameModel> allAgents = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel agent1 = allAgents.First();
        AlienAgentGameModel agent2 = allAgents[1];

        if (Coin.Toss()) {
            CrewLog log = agent1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Spent an hour getting grilled by {randomTechJargon}. What's he talking about? I haven't received any messages. ");
        } else {
            CrewLog log = agent1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            // agent1 writes this entry and blames agent2 by name and pronoun.
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"Damn that {agent2.SecondName}. {agent2.HeSheIt().StringToTitleCase()} told me the messages were nothing. ");
        }

        return eventCard;
    }
}

/// <summary>
/// Reports crew rounded up as saboteurs, adjusts the doors around one room, and places four named
/// crew there as corpses.
/// </summary>
public class Manhattan2A : EventCardTemplate
{
    public Manhattan2A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // CELL is added to the preferred types, so a cell ranks with the storage and living rooms
        // when the list is ordered.
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PartitionTypes.CELL, // I'd definitely lock them up here
            PartitionTypes.CARGO_HOLD,   // I'd keep the innocent crew members safe
            PartitionTypes.STOREROOM,
            PartitionTypes.LIVING_QUARTERS,
            PartitionTypes.DORMITORY,
            PartitionTypes.WEAPON_LAB
        };

        // Ordered as in Manhattan1AA: preferred types first, shuffled order kept within each
        // group. partitions.First() below is read from this same list each time, so it is the same
        // room throughout.
        List<PartitionGameModel> partitions = mission.Location
            .PartitionsAccessibleRoomsOnly
            .Shuffle()
            .ToList()
            .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
            .ToList();

        if (Coin.Toss()) {
            sb.AppendLine($"I've rounded up several of the crew. ");
        } else {
            sb.AppendLine($"I'm now confident that some crew members are planning to sabotage our mission. ");
        }

        if (Coin.Toss()) {
            sb.AppendLine($"I'd like to shoot them out the airlock, but I'll wait until we get back to Command. ");
        } else {
            // Only this branch names the room in the card text; the log, the lock and the corpses
            // use it in every case.
            sb.AppendLine($"I've confined them to {partitions.First().FullName}. ");
        }


        eventCard.EventCardText = sb.ToString();

        // Indexing up to allAgents[4] needs at least five crew besides the author, or it throws
        // ArgumentOutOfRangeException. agent1 writes the log, and agent2 to agent5 are the ones
        // placed as corpses.
        List<AlienAgentGameModel> allAgents = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel agent1 = allAgents.First();
        AlienAgentGameModel agent2 = allAgents[1];
        AlienAgentGameModel agent3 = allAgents[2];
        AlienAgentGameModel agent4 = allAgents[3];
        AlienAgentGameModel agent5 = allAgents[4];
        if (Coin.Toss()) {
            CrewLog log = agent1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            // Only agent2 and agent3 are named; agent4 and agent5 are covered by "and others".
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} just announced that {agent2.SecondName}, {agent3.SecondName} and others have been trying to sabotage the mission. They're locked up in {partitions.First().FullName} ");
        } else {
            CrewLog log = agent1.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} has ordered us to secure {partitions.First().FullName} to hold the traitors. ");
        }

        // Lock
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partitions.First(), 20);

        // Place corpses
        MissionBuilder.PlaceCorpse(mission.Location, partitions.First(), agent2, true, false, false);
        // All four corpses go into the room whose doors were adjusted with 20 just above. agent1,
        // the log writer, is not among them.
        MissionBuilder.PlaceCorpse(mission.Location, partitions.First(), agent3, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, partitions.First(), agent4, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, partitions.First(), agent5, true, false, false);

        return eventCard;
    }
}

/// <summary>
/// Introduces the weapons-research branch with text and one crew log, and changes nothing in the
/// location.
/// </summary>
public class Manhattan1B : EventCardTemplate
{
    public Manhattan1B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    /// <summary>
    /// Like Manhattan1A, this card needs only one crew member besides the author.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        if (Coin.Toss())
        {
            sb.AppendLine($"This isn't the first time we've done something like this, but I hope it's the last. ");
        }
        else
        {
            sb.AppendLine($"Special weapons research is always dangerous. We've been lucky so far. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"The crew seem motivated about the mission. But they don't really know what's coming. ");
        }
        else
        {
            sb.AppendLine($"We can't predict where the experiments will take us. I'll need to keep the crew in line. ");
        }

        eventCard.EventCardText = sb.ToString();


        List<AlienAgentGameModel> availableCrew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel crewMember = availableCrew.First();

        if (Coin.Toss())
        {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} looks troubled. I hope it's nothing to do with the mission. ");
        }
        else
        {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"I hear this mission has something to do with weapons research. ");
        }

        return eventCard;
    }
}

/// <summary>
/// Reports a device fault or power fluctuations near a room, has a crew member log it, and raises
/// atmosphere power.
/// </summary>
public class Manhattan1BA : EventCardTemplate
{
    public Manhattan1BA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // MEDICAL_LAB replaces the living-quarter types used by the other cards, so a medical lab
        // ranks first along with storage and weapon labs.
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PartitionTypes.MEDICAL_LAB, // An important lab
            PartitionTypes.CARGO_HOLD,   // I'd keep the innocent crew members safe
            PartitionTypes.STOREROOM,
            PartitionTypes.WEAPON_LAB
        };

        List<PartitionGameModel> partitions = mission.Location
            .PartitionsAccessibleRoomsOnly
            .Shuffle()
            .ToList()
            .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
            .ToList();

        string randomTechJargon = MissionBuilder.GetRandomTechJargon(true);
        // The preferred-first room is named only in the second text branch, as the place of the
        // power fluctuations.
        PartitionGameModel partitionFaulty = partitions.First();


        // User text
        List<AlienAgentGameModel> availableCrew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        // Chosen before the text because the first text branch names this member as the reporter,
        // and the same member writes the log below.
        AlienAgentGameModel crewMember = availableCrew.First();

        if (Coin.Toss()) {
            sb.AppendLine($"{crewMember.SecondNameAndRank} reported that the {randomTechJargon} is malfunctioning. ");
        } else {
            sb.AppendLine($"We picked up some odd power fluctations near the {partitionFaulty.FullName}. ");
        }

        if (Coin.Toss()) {
            sb.AppendLine($"I can't say I'm disappointed by the delay. ");
        } else {
            sb.AppendLine($"This might cause some contamination, so we'll need to boost life support. ");
        }


        // Once the text is set and either log is written, AdjustPower raises ATMOSPHERE by 20 on
        // every run, whichever tosses came up.
        eventCard.EventCardText = sb.ToString();

        // Report to player
        if (Coin.Toss()) {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"I told {eventCard.Author.SecondNameAndRank} about the {randomTechJargon}. {eventCard.Author.HeSheIt().StringToTitleCase()} seemed strangely ambivalent about it. ");
        } else {
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            // This branch has the crew member take the device offline, in line with the
            // life-support line the card text may or may not include.
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"I've taken the {randomTechJargon} offline. I'll need to increase power to life support to clear the air. ");
        }

        // Report to game
        MissionBuilder.AdjustPower(mission.Location, PowerFactors.ATMOSPHERE, 20);
        return eventCard;
    }
}

/// <summary>
/// Has a crew member challenge the author, then either places five sentinels or raises signal
/// dampening, depending on the log written.
/// </summary>
public class Manhattan1BB : EventCardTemplate
{
    public Manhattan1BB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PartitionTypes.MEDICAL_LAB, // An important lab
            PartitionTypes.CARGO_HOLD,   // I'd keep the innocent crew members safe
            PartitionTypes.STOREROOM,
            PartitionTypes.WEAPON_LAB
        };

        List<PartitionGameModel> partitions = mission.Location
            .PartitionsAccessibleRoomsOnly
            .Shuffle()
            .ToList()
            .OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
            .ToList();

        string randomTechJargon = MissionBuilder.GetRandomTechJargon(true);
        PartitionGameModel partitionFaulty = partitions.First();

        // Event text
        List<AlienAgentGameModel> availableCrew = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.CrewAvailable, null, true);
        // The member is the first entry of the list GetKnownSubordinatesOrAny returns for the
        // author and the available crew. First throws InvalidOperationException if that list is
        // empty.
        AlienAgentGameModel crewMember = availableCrew.First();
        if (Coin.Toss()) {
            // Only the first branch names the challenger; the log below is written by the same
            // member either way.
            sb.AppendLine($"{crewMember.SecondNameAndRank} challenged me outright. {crewMember.HeSheIt().StringToTitleCase()} said the crew is worried about the mission. ");
        } else {
            sb.AppendLine($"The crew is starting to get concerned. Not about the mission, but about me. ");
        }

        if (Coin.Toss()) {
            sb.AppendLine($"This kind of mission needs strong leadership, and I haven't been as committed as I should. ");
        } else {
            sb.AppendLine($"I'll need to reassure them. ");
        }

        eventCard.EventCardText = sb.ToString();

        // Report to player
        if (Coin.Toss()) {
            // The game change is tied to this toss, not to the card text: this log branch places
            // the sentinels.
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"That's more like it. {eventCard.Author.SecondNameAndRank} has ordered us to prepare some sentinels. Just a precaution. ");

            // Report to game
            for (int i = 0; i < 5; i++) {
                // Called five times with the same arguments, 0, 2 and true, so five sentinels are
                // placed by this branch.
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }

        } else {
            // The other branch raises SIGNAL_DAMP security by 20 and places no sentinels, so each
            // card makes exactly one of the two changes.
            CrewLog log = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1));
            log.LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} says we're getting close to the experimental phase. {eventCard.Author.HeSheIt().StringToTitleCase()} wants us to boost the signal dampeners. {eventCard.Author.HeSheIt().StringToTitleCase()} said omething about keeping a lid on things. ");

            // Report to game
            MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.SIGNAL_DAMP, 20);
        }
        return eventCard;
    }
}
