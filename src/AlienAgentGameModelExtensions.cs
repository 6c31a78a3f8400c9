/*
 * Finds an alien agent's subordinates among the agents it has relationships with, matching them by
 * rank. It can also sort them by how strong that relationship is.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PronounGroups = ChatterBox.PronounGroups;
using PronounPerspectives = ChatterBox.PronounPerspectives;
using PronounTypes = ChatterBox.PronounTypes;

public static class AlienAgentGameModelExtensions
{
    /// <summary>
    /// Use when the order doesn't particularly matter.
    /// </summary>
    public static IEnumerable<AlienAgentGameModel> GetSubordinates(this AlienAgentGameModel agent, bool alive = true)
    {
        // Only relationship keys are searched, and every key is cast to AlienAgentGameModel, so
        // any other key type throws. A key matches when its rank reports to this agent's rank.
        // When alive is false, dead subordinates are kept.
        return agent.Relationships.Keys.Where(c => ((AlienAgentGameModel) c).Rank.reportsTo == agent.Rank && (alive ? !((AlienAgentGameModel) c).IsDead : true)).Select(c => (AlienAgentGameModel)c);
    }

    public static List<AlienAgentGameModel> GetFavouriteSubordinates(this AlienAgentGameModel agent, bool alive = true)
    {
        // Highest relationship value comes first; the list is built at once rather than deferred.
        return GetSubordinates(agent, alive).OrderByDescending(c => agent.Relationships[c]).ToList();
    }
}
