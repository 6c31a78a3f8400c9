/*
 * Extension helpers for agent models: one class adjusts relationships in bulk and filters agent
 * sets, and the other builds third-person pronouns from the shared ChatterBox held by
 * RootTemplateManager. Single-agent helpers pass the agent's gender and the singular group.
 * Collection helpers choose gender and number from how many agents there are.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PronounGroups = ChatterBox.PronounGroups;
using PronounPerspectives = ChatterBox.PronounPerspectives;
using PronounTypes = ChatterBox.PronounTypes;

public static class AgentGameModelExtensions
{
    /// <summary>
    /// Applies the same adjustment to every relationship each agent holds, one agent at a time.
    /// </summary>
    public static void AdjustAllRelationships<T>(this IEnumerable<T> agents, int adjustment) where T : AgentGameModel
    {
        foreach (T agent in agents)
        {
            // The keys are copied to a list first, so the loop does not enumerate the live key
            // collection while AdjustRelationship runs; changing a Dictionary during enumeration
            // would throw.
            foreach (AgentGameModel other in agent.Relationships.Keys.ToList())
            {
                agent.AdjustRelationship(other, adjustment);
            }
        }
    }

    /// <summary>
    /// Except uses default equality and set semantics, so duplicates in agents come out once, and
    /// evaluation is deferred until the result is enumerated.
    /// </summary>
    public static IEnumerable<T> GetAllBut<T>(this IEnumerable<T> agents, IEnumerable<T> exclusions) where T : AgentGameModel
    {
        return agents.Except(exclusions);
    }
}

public static class AgentGameModelStringExtensions
{
    public static string HeSheIt(this AgentGameModel agent)
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.SUBJECT, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }

    public static string HisHersIts(this AgentGameModel agent)
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.POSSESSIVE, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }

    public static string HisHerIts(this AgentGameModel agent)
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.POSSESSIVE_ADJECTIVE, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }

    public static string HimHerIt(this AgentGameModel agent)
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.OBJECT, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }

    public static string HimselfHerselfItself(this AgentGameModel agent)
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.REFLEXIVE, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }

    /// <summary>
    /// A single agent gets its own gender and the singular group; any other count, including zero,
    /// gets Genders.NONE and the plural group. For example, one agent yields its own subject
    /// pronoun, while three agents, or none, yield the plural subject pronoun. Count() is called
    /// twice, so the sequence is enumerated more than once.
    /// </summary>
    public static string HeSheItThey<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.SUBJECT, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.PLURAL);
    }

    /// <summary>
    /// Same count rule as HeSheItThey, asking for the possessive pronoun.
    /// </summary>
    public static string HisHersItsTheirs<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.POSSESSIVE, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.PLURAL);
    }

    /// <summary>
    /// Same count rule as HeSheItThey, asking for the possessive adjective.
    /// </summary>
    public static string HisHerItsTheir<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.POSSESSIVE_ADJECTIVE, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.PLURAL);
    }

    /// <summary>
    /// Same count rule as HeSheItThey, asking for the object pronoun.
    /// </summary>
    public static string HimHerItThem<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.OBJECT, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.PLURAL);
    }

    /// <summary>
    /// Same count rule as HeSheItThey, asking for the reflexive pronoun.
    /// </summary>
    public static string HimselfHerselfItselfThemselves<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.REFLEXIVE, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.PLURAL);
    }
}
