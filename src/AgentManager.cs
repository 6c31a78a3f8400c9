/*
 * Keeps a registry of agent templates, held both in a set and in a dictionary keyed by template
 * id, and answers lookups by id, class or variant over them. Every query reads only what has been
 * registered so far, including the cached Deadnaut template, so registration has to come before
 * any lookup. A status dump writes each template's name, variant and offense method weights to the
 * Unity log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class AgentManager
{
    public enum SituationFactors
    {
        ISOLATION,
        COLLAPSE,
        COMBAT,
        DEATH,
        CONFINEMENT
    }

    public ChatterBox ChatterBox = new ChatterBox();

    /// <summary>
    /// RegisterTemplate is the only method that adds to this set and the id dictionary, and it
    /// keeps the two in step.
    /// </summary>
    private HashSet<AgentTemplate> agentBaseTemplates = new HashSet<AgentTemplate>();
    private Dictionary<int, AgentTemplate> agentBaseTemplateIDLookup = new Dictionary<int, AgentTemplate>();

    public Dictionary<SituationFactors, SituationFactor> SituationFactorLookup = new Dictionary<SituationFactors, SituationFactor>();

    public AgentManager()
    {
        
    }

    private AgentTemplate _deadnautTemplate;
    public AgentTemplate DeadnautTemplate
    {
        get
        {
            if (_deadnautTemplate == null)
            {
                // The result is cached after the first successful read, so templates registered
                // later do not change it. When there are several DEADNAUT templates, the set's
                // enumeration order decides which one is taken.
                _deadnautTemplate = GetBaseAgentTemplatesOfClass(AgentTemplate.AgentClasses.DEADNAUT).FirstOrDefault();
                if (_deadnautTemplate == null)
                {
                    throw new Exception("Could not find Deadnaut template");
                }
            }

            return _deadnautTemplate;
        }
    }

    public void RegisterTemplate(AgentTemplate template)
    {
        // Both checks run before either add, so a rejected template leaves neither collection
        // changed.
        if (agentBaseTemplates.Contains(template) || agentBaseTemplateIDLookup.ContainsKey(template.id))
        {
            throw new Exception("Base template already registered: " + template.name);
        }
        agentBaseTemplates.Add(template);
        agentBaseTemplateIDLookup.Add(template.id, template);
    }

    public AgentTemplate GetAgentTemplate(int id)
    {
        if (agentBaseTemplateIDLookup.ContainsKey(id))
        {
            return agentBaseTemplateIDLookup[id];
        }

        // An unknown id gives null rather than an exception.
        return null;
    }

    public HashSet<AgentTemplate> GetBaseAgentTemplatesOfClass(AgentTemplate.AgentClasses baseClass)
    {
        // Builds a new set on each call.
        return agentBaseTemplates.Where(t => t.baseAgentType == baseClass).ToHashSet();
    }

    public HashSet<AgentTemplate> GetBaseAgentTemplatesOfVariant(AgentTemplate.AgentVariants variant)
    {
        return agentBaseTemplates.Where(t => t.baseVariantType == variant).ToHashSet();
    }

    public IEnumerable<int> GetRegisteredAgentIDs()
    {
        // Returns the dictionary's live key collection, which reflects later registrations.
        return agentBaseTemplateIDLookup.Keys;
    }

    public void OutputStatus()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("== AgentManager status ==");
        sb.AppendLine("Base templates: " + agentBaseTemplates.Select(t => t.name + " | " + t.baseVariantType).JoinAsString(","));
        foreach (var bat in agentBaseTemplates)
        {
            sb.AppendLine(bat.name);
            foreach (var kvp in bat.damageMethodOffenseWeights)
            {
                sb.AppendLine($"{kvp.Key.name}: {kvp.Value}");
            }
        }
        Debug.Log(sb.ToString());
    }

    private AgentTemplate GetVariantTemplates(AgentTemplate.AgentVariants variant, bool baseOnlyTemplate)
    {
        // Matches on both the variant and the base-variant flag and takes the first hit in set
        // order. No match throws.
        AgentTemplate template = agentBaseTemplates.Where(t => t.baseVariantType == variant && t.IsBaseVariantTemplate == baseOnlyTemplate).FirstOrDefault();
        if (template == null)
        {
            throw new Exception("Could not find base template for variant " + variant);
        }

        return template;
    }
}
