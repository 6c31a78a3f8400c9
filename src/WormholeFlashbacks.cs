/*
 * Builds the story cards for a wormhole sequence on a mission location. Each EventCardTemplate
 * subclass sets TimeToAdd in its constructor, and in GenerateEvent it creates an EventCard tied to
 * the predecessor, writes the card text with a StringBuilder and may change game state. Most rank
 * the location's accessible partitions with small ones first and medium ones next, then pick rooms
 * by fixed position in that ranking, so they need enough accessible partitions. State changes
 * include lower partition StructuralIntegrity, a crew member marked dead and a higher signal-damp
 * security factor. Several also open a crew member's log two minutes after the card date and load
 * a later entry that echoes the event.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Random = System.Random;
using Rng = UnityEngine.Random;

public class WH1AA: EventCardTemplate
{
    public WH1AA() {
        // One hour, built with the days, hours, minutes, seconds, milliseconds overload of
        // TimeSpan.
        TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
    }
    
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // Sorting by a bool descending puts true first, so small partitions lead, then medium,
        // then the rest; within each group OrderBy keeps the original order. The query has no
        // ToList, so it is only evaluated later, at ElementAt(1), and only in the careless branch.
        var sizeAndForm = mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM);

        sb.Append($"{NumericUtilities.Random(new[] { "Initial investigations", "Preliminary analysis", "Early reports" })} suggest the portal is stable and isn't causing any {NumericUtilities.Random(new[] { "structural damage" })}. Security {NumericUtilities.Random(new[] { "is reporting the odd signal" })}, but nothing like what we detected earlier. Our next move was to attempt to interact with it. ");

        // The author is left out so the card's narrator never picks themselves as the crew member
        // who acts.
        var person = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != eventCard.Author));
        // The same flag picks both the card text and which crew log gets written further down, so
        // the two always match.
        var careless = Coin.Toss();

        if (careless) {
            // ElementAt(1) is the second entry of the ranking; for example with two small
            // partitions it is the second small one. It throws if fewer than two partitions are
            // accessible.
            sb.AppendLine($"But {person.SecondNameAndRank} was careless. {person.HeSheIt().StringToTitleCase()} stood too close and either fell into the portal or was dragged through. {person.HeSheIt().StringToTitleCase()} reappeared in another small portal that had opened in {sizeAndForm.ElementAt(1).FullName}. Regardless, we got the information we needed: this is certainly a wormhole of some kind. ");
        } else {
            sb.AppendLine($"{person.SecondNameAndRank} carefully pushed a sensor into the portal. The readings were unlike anything on the ship. Gravity, atmosphere, wholly alien. I doubt we'd survive a few minutes on the other side with our standard environmental suits. Regardless, we got the information we needed: this is certainly a kind of wormhole. ");
        }
        
        eventCard.EventCardText = sb.ToString();

        if (careless) {
            // Candidates are related crew who are not the author and are not dead; each key is
            // cast to AlienAgentGameModel, so relationship keys must be of that type.
            var friends = person.Relationships.Where(kvp => kvp.Key != eventCard.Author && !((AlienAgentGameModel) kvp.Key).IsDead);

            // With no such relation, no crew log is written for the careless case.
            if (friends.Count() > 0) {
                // The first remaining entry is taken in the order the Relationships collection
                // yields it, not by relationship strength.
                var mate = (AlienAgentGameModel) friends.First().Key;
                // The log opens two minutes after the card date and its entry lands at ten
                // minutes, so the entry falls after the log is opened.
                var log = mate.OpenCrewLog(eventCard.Date.AddMinutes(2));
                log.LoadLogEvent(eventCard.Date.AddMinutes(10), $"I just heard {person.FirstName} walked into one of the portals and appeared somewhere else. Can't wait to hear what it was like. ");
            }

        } else {
            // In the careful case the acting crew member writes the log entry themselves, thirty
            // minutes after the event.
            var log = person.OpenCrewLog(eventCard.Date.AddMinutes(2));
            log.LoadLogEvent(eventCard.Date.AddMinutes(30), $"Hard to believe {eventCard.Author.SecondNameAndRank} chose me, to send the sensor through the portal. These readings are astonishing. ");
        }
        
        return eventCard;
        
    }
}

public class WH1AB: EventCardTemplate
{
    public WH1AB() {
        TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
    }
    
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // ToList here fixes the ranking once, so First() and ElementAt(1) below read the same list
        // instead of re-running the query.
        var sizeAndForm = mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
            .ToList();

        sb.Append($"The portal isn't stable. {NumericUtilities.Random(new[] { "It opens and closes without any discernible pattern", "Its colours shift and swirl", "It periodically emits terrifyingly loud noises" })} and {NumericUtilities.Random(new[] { "it's starting to cause minor structural damage to the hull", "make the crew even more anxious" })}. Security {NumericUtilities.Random(new[] { "is detecting signals all over the ship" })}, similar to what we detected earlier. We have to try and understand what this thing is. ");
        
        // The first-ranked partition loses 10 integrity with a floor of 10: 50 becomes 40, 15
        // becomes 10.
        sizeAndForm.First().StructuralIntegrity = Math.Max(10, sizeAndForm.First().StructuralIntegrity - 10);

        var person = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != eventCard.Author));
        // The probe's exit room is the second-ranked partition, and the log entry below names the
        // same room, so the card and the log agree.
        sb.AppendLine($"{person.SecondNameAndRank} carefully slid a small probe into the portal and it disappeared. A few minutes later, sensors picked up the probe in {sizeAndForm.ElementAt(1).FullName}, right next to another small portal. It's clear we're dealing with some kind of wormhole. ");

        eventCard.EventCardText = sb.ToString();

        var log = person.OpenCrewLog(eventCard.Date.AddMinutes(2));
        log.LoadLogEvent(eventCard.Date.AddMinutes(20), $"Incredible. I slid the probe into the portal and it popped out the other side - in {sizeAndForm.ElementAt(1).FullName}. ");

        return eventCard;
    }
}

public class WH2A: EventCardTemplate
{
    public WH2A() {
        // Four hours, longer than the one hour set by the other cards here.
        TimeToAdd = new TimeSpan(0, 4, 0, 0, 0);
    }
    
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        var sizeAndForm = mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
            .ToList();

        // Indexes 3 to 5 are used, so at least six accessible partitions are needed; the first
        // three ranked partitions are passed over.
        sb.Append($"Portals are starting to open all over the ship. Crew have reported small wormholes in {sizeAndForm.ElementAt(3).FullName}, {sizeAndForm.ElementAt(4).FullName} and {sizeAndForm.ElementAt(5).FullName}. ");

        // The same three named partitions each lose 10 integrity, floored at 10, for example 30
        // becomes 20.
        sizeAndForm.ElementAt(3).StructuralIntegrity = Math.Max(10, sizeAndForm.ElementAt(3).StructuralIntegrity - 10);
        sizeAndForm.ElementAt(4).StructuralIntegrity = Math.Max(10, sizeAndForm.ElementAt(4).StructuralIntegrity - 10);
        sizeAndForm.ElementAt(5).StructuralIntegrity = Math.Max(10, sizeAndForm.ElementAt(5).StructuralIntegrity - 10);
        
        sb.AppendLine("But that's not the least of it: internal security systems have detected another lifeform on board the ship. ");

        eventCard.EventCardText = sb.ToString();

        // This crew member only writes a rumour entry; which rumour is drawn does not depend on
        // what the card text says.
        var person = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != eventCard.Author));
        
        var log = person.OpenCrewLog(eventCard.Date.AddMinutes(2));
        log.LoadLogEvent(eventCard.Date.AddMinutes(20), $"Heard a rumour that {NumericUtilities.Random(new[] { "more portals have opened through the ship", "the hull is starting to deteriorate", "there's an alien on the ship" })}. ");

        return eventCard;
    }
}

public class WH2AA: EventCardTemplate
{
    public WH2AA() {
        TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
    }
    
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // This ranking is used only at index 6, so at least seven accessible partitions are
        // needed.
        var sizeAndForm = mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
            .ToList();
        
        var person = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != eventCard.Author));

        // The creature is described from the domain's FinalEnemyTemplate, fetched from the single
        // DomainGameEntity.
        var enemyTemplate = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
        // Body size and composition come from the first key of each weights collection, not from a
        // weighted draw, so the same template always gives the same description.
        var bodySize = enemyTemplate.bodySizeWeights.First().Key.name;
        var bodyComp = enemyTemplate.bodyCompositionWeights.First().Key.name;
        sb.Append($"{person.SecondNameAndRank} cornered it in {sizeAndForm.ElementAt(6).FullName} and sealed it in. {person.HeSheIt().StringToTitleCase()} managed to get a glimpse of the thing, {NumericUtilities.Random(new[] { $"describing it as a {bodySize.ToLower()} {bodyComp.ToLower()} creature" })}. ");
        
        // Shuffling the bias keys and taking indexes 0, 1 and 2 gives three different attributes:
        // two for the formal card text and a third for the informal log. The template needs at
        // least three AttributeBiases.
        var attributeList = enemyTemplate.AttributeBiases.Keys.Shuffle().ToList();
        var firstBias = EventCardHelpers.GetFormalVAWGBiasDescription(attributeList.ElementAt(0), enemyTemplate);
        var secondBias = EventCardHelpers.GetFormalVAWGBiasDescription(attributeList.ElementAt(1), enemyTemplate);
        sb.AppendLine($"It wasn't too long before we subdued it properly. A cursory examination showed it be {firstBias} and {secondBias}. ");
        
        eventCard.EventCardText = sb.ToString();

        var log = person.OpenCrewLog(eventCard.Date.AddMinutes(2));
        // The log uses the informal description helper, so the crew member's words differ in tone
        // from the card's formal ones.
        log.LoadLogEvent(eventCard.Date.AddMinutes(20), $"I guess I'll go down as the first person to see one of those things. Didn't get a good look at it, but it seemed {EventCardHelpers.GetInFormalVAWGBiasDescription(attributeList.ElementAt(2), enemyTemplate)}. ");

        return eventCard;
    }
}

public class WH2AB: EventCardTemplate
{
    public WH2AB() {
        TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
    }
    
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        var sizeAndForm = mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
            .ToList();
        
        var person = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != eventCard.Author));

        // This uses the same FinalEnemyTemplate as WH2AA, so the creature here matches the one
        // described there.
        var enemyTemplate = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;

        var bodySize = enemyTemplate.bodySizeWeights.First().Key.name;
        // A fresh EnemyAgentGameModel is built only to read its body parts, pronoun and motility
        // for the text.
        var eAgent = new EnemyAgentGameModel(enemyTemplate);
        var bodyComp = enemyTemplate.bodyCompositionWeights.First().Key.name;

        // The attacking part is the body part whose offensive damage-method bonuses have the
        // largest sum; parts that return null bonuses are skipped. For example, bonuses of 2 and 3
        // (sum 5) beat a single bonus of 4.
        var arm = eAgent.bodyParts.Where(bp => bp.GetOffensiveDamageMethodBonuses() != null).OrderByDescending(bp => bp.GetOffensiveDamageMethodBonuses().Values.Sum()).FirstOrDefault();
        if (arm == null) {
            throw new Exception($"Could not find a damage dealing part on {enemyTemplate.name}");
        }

        // Within that part, the damage method with the highest bonus gives the verb used in the
        // text.
        var attacks = arm.GetOffensiveDamageMethodBonuses().OrderByDescending(kvp => kvp.Value);

        // If the part has an empty bonus map, the card text stays empty and nobody dies.
        if (attacks.Any()) {
            var dmgMethod = EventCardHelpers.GetDamageMethodDescription(attacks.First().Key);
        
            // Only the GROUND motility gives "run"; any other motility type gives "fly".
            sb.Append($"The thing cornered {person.SecondNameAndRank} in {sizeAndForm.ElementAt(6).FullName}. The security detail arrived too late. The creature {dmgMethod} {person.HimHerIt()} with {eAgent.HisHerIts()} {arm.name}. We killed it before it could {(((CharacteristicsManager.AgentMotilities) eAgent.motility.type) == CharacteristicsManager.AgentMotilities.GROUND ? "run" : "fly")} away. ");
        
            // The death is set before the log lookup; the filter below checks each relation's
            // IsDead, not the victim's.
            person.IsDead = true;
            
            // Living relations other than the author, strongest relationship value first, so the
            // closest surviving relation writes the memorial.
            var deadFriends = person.Relationships.Where(c => c.Key != eventCard.Author && !((AlienAgentGameModel) c.Key).IsDead).OrderByDescending(c => c.Value).Select(c => (AlienAgentGameModel) c.Key);
            var deadFriend = deadFriends.FirstOrDefault();
            if (deadFriend != null) {
                var memorial = person.Relationships[deadFriend] < 3 ? "I didn't like {0}, but that's no way to go. " : "I was close to {0}. This is a sad, strange day. ";
                var log = deadFriend.OpenCrewLog(eventCard.Date.AddMinutes(2));
                log.LoadLogEvent(eventCard.Date.AddMinutes(10), string.Format(memorial, person.SecondNameAndRank));
            }
            
        }

        eventCard.EventCardText = sb.ToString();
        
        return eventCard;
    }
}

public class WH3A: EventCardTemplate
{
    public WH3A() {
        TimeToAdd = new TimeSpan(0, 1, 0, 0, 0);
    }
    
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        var sizeAndForm = mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
            .ToList();

        sb.Append($"Half the crew is dead. These damn portals are everywhere. We're being invaded. The crew won't hold out for much longer. A few have even tried to escape through the portals, preferring that to certain death. ");

        // UnityEngine's integer Range excludes its upper bound, so this gives 0 or 1, and each
        // card takes one of the two plans.
        var dampenSignal = Rng.Range(0,2) == 0;
        
        sb.AppendLine($"If we can {(dampenSignal ? "ramp up the signal dampening it may break whatever is causing the wormholes to lock onto us" : "get more sentinels online, we could pick them off and thin them out")}. It's our only chance. ");

        if (dampenSignal) {
            // Only the signal-dampening plan changes state; the sentinel plan only changes the
            // text and the log.
            var secFactor = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP];
            // The requested value is three times the current signal-damp factor, for example 15
            // asks for 45; the stored result is left to AdjustValuesProportionally with the 20 and
            // 80 it is given.
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, secFactor * 3, 20, 80);
        }
        
        eventCard.EventCardText = sb.ToString();

        // Unlike the other cards, the author is not filtered out here, so the author may write
        // this entry.
        var person = NumericUtilities.Random(mission.Location.CrewAvailable);

        var log = person.OpenCrewLog(eventCard.Date.AddMinutes(2));
        // The entry echoes whichever plan dampenSignal chose, so the log matches the card text.
        if (dampenSignal) {
            log.LoadLogEvent(eventCard.Date.AddMinutes(10), $"{eventCard.Author.SecondNameAndRank} ordered that we increase signal dampening. Maybe it will mess with the portals, but it'll definitely make it hard send out a distress call. ");
        } else {
            log.LoadLogEvent(eventCard.Date.AddMinutes(10), $"{eventCard.Author.SecondNameAndRank} deployed more sentinels. It might have been better boost the signal dampening - stop the portals before they appear. ");
        }
        
        return eventCard;
    }
}
