/*
 * Narrows combat log records by attacker, defender, recent time window and positive damage,
 * returning a new list sorted by record time. Filter holds all the logic: each helper forwards to
 * it, passing null or -1 for the criteria it leaves open. The model overloads first turn the agent
 * model into its entity through EntityManager.ModelToEntity.
 */
using static Combat.Encounter.Log;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class CombatLogExtensions
{
    /// <summary>
    /// A null attacker or defender means that side is not checked, and a negative secondsPassed
    /// turns the time window off. When damageDealtOnly is set, only records with Damage above zero
    /// are kept.
    /// </summary>
    public static List<Record> Filter(this IEnumerable<Record> records, AgentGameEntity attackerEntity, AgentGameEntity defenderEntity, float secondsPassed, bool damageDealtOnly)
    {
        // The window compares the current TimeManager.Time against each record's time since start.
        // With Time at 100 and secondsPassed at 10, a record at 95 gives 5 and is kept, while one
        // at 85 gives 15 and is dropped. Results come back ordered from oldest to newest.
        return (from r in records
                where attackerEntity != null ? r.AttackerAsAgent == attackerEntity : true
                where defenderEntity != null ? r.TargetAsAgent == defenderEntity : true
                where (secondsPassed >= 0) ? ((TimeManager.Time - r.GetTimeSpanSinceStart().TotalSeconds) <= secondsPassed) : true
                where damageDealtOnly ? r.Damage > 0 : true
                orderby r.GetTimeSpanSinceStart().TotalSeconds
                select r).ToList();
    }

    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, bool damageDealtOnly)
    {
        // Passing -1 as the window keeps records from the whole log.
        return records.Filter(agentEntity, null, -1, damageDealtOnly);
    }

    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, bool damageDealtOnly)
    {
        return records.Filter(EntityManager.ModelToEntity<AgentGameEntity>(agentModel), null, -1, damageDealtOnly);
    }

    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, float seconds, bool damageDealtOnly)
    {
        return records.Filter(agentEntity, null, seconds, damageDealtOnly);
    }

    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, float seconds, bool damageDealtOnly)
    {
        return records.Filter(EntityManager.ModelToEntity<AgentGameEntity>(agentModel), null, seconds, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, bool damageDealtOnly)
    {
        return records.Filter(null, agentEntity, -1, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, bool damageDealtOnly)
    {
        return records.Filter(null, EntityManager.ModelToEntity<AgentGameEntity>(agentModel), -1, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, float seconds, bool damageDealtOnly)
    {
        return records.Filter(null, agentEntity, seconds, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, float seconds, bool damageDealtOnly)
    {
        return records.Filter(null, EntityManager.ModelToEntity<AgentGameEntity>(agentModel), seconds, damageDealtOnly);
    }

    /// <summary>
    /// A window of 0 keeps only records whose time is at or after the current time.
    /// </summary>
    public static List<Record> InPreviousSeconds(this IEnumerable<Record> records, float seconds, bool damageDealtOnly)
    {
        return records.Filter(null, null, seconds, damageDealtOnly);
    }

    public static List<Record> InPreviousMinutes(this IEnumerable<Record> records, float minutes, bool damageDealtOnly)
    {
        // The minutes are converted to seconds before filtering, so 2 minutes becomes a 120 second
        // window.
        return records.Filter(null, null, minutes * 60f, damageDealtOnly);
    }

}
