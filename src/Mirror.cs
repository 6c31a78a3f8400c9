using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>   A knowledge mirror base class. </summary>
public class Mirror : IKnowledgeMirror
{
    /// <summary>   The initial property. Getting this property implies "no knowledge". </summary>
    public PropertyInfo initialProp;

    /// <summary>   List of properties known about the object.  </summary>
    public HashSet<PropertyInfo> knownProps = new HashSet<PropertyInfo>();

    /// <summary>   Manager for knowledge. </summary>
    public KnowledgeManager KnowledgeManager;

    /// <summary>   List of knowables. </summary>
    public Dictionary<PropertyInfo, int> knowables = new Dictionary<PropertyInfo, int>();

    /// <summary>   Initializes a new instance of the Mirror class. </summary>
    public Mirror()
    {
        // Every mirror starts with Created as a zero-point knowable that is already known, so a
        // fresh mirror scores zero but is never empty.
        PropertyInfo createdProp = typeof(Mirror).GetProperty("Created");
        knowables.Add(createdProp, 0);
        this.SetKnown(null, createdProp);
    }

    /// <summary>   Gets or sets a value indicating whether this model has been created by the native KnowledgeProcessor.
    ///             Used to filter whether to create mirrors for all objects when they are simply iterated over.. </summary>
    /// <value> True if created, false if not. </value>
    public bool Created { get; set; }

    /// <summary>   Gets the knowledge score. </summary>
    /// <returns>   . </returns>
    public int GetKnowledgeScore()
    {
        // Sums the point values of known knowables only; zero-point properties add nothing however
        // many are known.
        return this.knowables.Where(kvp => this.knownProps.Contains(kvp.Key)).Select(kvp => kvp.Value).Sum();
    }

    /// <summary>   Gets the knowledge ratio. </summary>
    /// <returns>   . </returns>
    public float GetKnowledgeRatio()
    {
        var knownValue = this.knowables.Where(kvp => this.knownProps.Contains(kvp.Key)).Select(kvp => kvp.Value).Sum();

        // Divides by the total of all knowable values; when every knowable is worth zero this is
        // 0/0 and gives NaN.
        return (float)this.GetKnowledgeScore() / this.knowables.Values.Sum();
    }

    /// <summary>   Forgets all knowledge. </summary>
    public void ForgetAll()
    {
        // Clearing also removes Created and any always-known property set by a subclass.
        this.knownProps.Clear();
    }

    /// <summary>   Forget a specific property, by PropertyInfo. </summary>
    /// <param name="prop"> The property. </param>
    public void Forget(PropertyInfo prop)
    {
        if (knownProps.Contains(prop))
            knownProps.Remove(prop);
    }

    /// <summary>   Randomly forget a property. </summary>
    public void ForgetRandom()
    {
        // Random on an empty set is expected to return null, which the check below relies on.
        PropertyInfo val = knownProps.Random();
        if (val != null)
            knownProps.Remove(val);
    }

    /// <summary>   Sets the known. </summary>
    /// <param name="discoveredBy"> Entity that discovered the knowledge. </param>
    /// <param name="exclusions">   The exclusions. </param>
    /// <returns>   True if new information was learned. </returns>
    public bool SetKnownAll(AgentGameEntity discoveredBy = null, params string[] exclusions)
    {
        // Returns true if at least one property was newly learned; exclusions match property names
        // exactly.
        bool res = false;
        foreach (var knowable in knowables.Keys)
        {
            if (exclusions.Contains(knowable.Name))
                continue;

            if (this.SetKnown(discoveredBy, knowable))
                if (!res)
                    res = true;
        }

        return res;
    }

    /// <summary>   Sets a property to known. </summary>
    /// <param name="discoveredBy"> Entity that discovered the knowledge. </param>
    /// <param name="propertyName"> Name of the property. </param>
    /// <returns>   True if new information was learned. </returns>
    public bool SetKnown(AgentGameEntity discoveredBy, string propertyName)
    {
        // Created is declared on Mirror, so it is resolved there and never credits a discoverer.
        if (propertyName == "Created")
            return this.SetKnown(null, typeof(Mirror).GetProperty("Created"));
        else
            return SetKnown(discoveredBy, this.GetType().GetProperty(propertyName));
    }

    /// <summary>   Sets a property to known. </summary>
    /// <param name="discoveredBy"> Entity that discovered the knowledge. </param>
    /// <param name="prop">         The property. </param>
    /// <returns>   True if new information was learned. </returns>
    public bool SetKnown(AgentGameEntity discoveredBy, PropertyInfo prop)
    {
        // Created is marked known without looking it up in knowables and without earning any
        // knowledge; it counts as new only the first time.
        if (prop == typeof(Mirror).GetProperty("Created"))
        {
            return knownProps.Add(prop);
        }

        bool res = false;

        // When an initial property is set, the first new reveal also marks it known, earning its
        // own value once.
        if (initialProp != null && !knownProps.Contains(initialProp) && !knownProps.Contains(prop))
        {
            knownProps.Add(initialProp);
            res = true;
            // The indexer throws if prop was never added as a knowable, such as a derived property
            // or a name not found on this type.
            this.KnowledgeManager.EarnKnowledge(this.GetType(), this.knowables[initialProp]);
            this.DoDiscovererBonus(discoveredBy, this.knowables[initialProp]);
        }

        if (!knownProps.Contains(prop))
        {
            knownProps.Add(prop);
            res = true;
            this.KnowledgeManager.EarnKnowledge(this.GetType(), this.knowables[prop]);
            this.DoDiscovererBonus(discoveredBy, this.knowables[prop]);
        }

        return res;
    }

    /// <summary>   Sets the known at Random. </summary>
    /// <param name="discoveredBy"> Entity that discovered the knowledge. </param>
    /// <returns>   True if a new Random property is learned. </returns>
    public bool SetKnownRandom(AgentGameEntity discoveredBy)
    {
        // Known properties are skipped, so repeated calls reveal each knowable at most once.
        var unknownProps = this.knowables.Where(prop => !knownProps.Contains(prop.Key));
        if (unknownProps.Any())
            return SetKnown(discoveredBy, unknownProps.RandomElementByWeight(v => v.Value).Key);

        return false;
    }

    /// <summary>   Gauges the potential for a discoverer. </summary>
    /// <param name="discoverer">           The discoverer. </param>
    /// <param name="discoveredKnowledge">  The discovered knowledge. </param>
    private void DoDiscovererBonus(AgentGameEntity discoverer, int discoveredKnowledge)
    {
        if (discoverer != null)
        {
            // Worked example: an investigate bonus of 40 gives 0.4, halved to 0.2; for 25
            // knowledge that is 5 incidental points, ceiling applied.
            float newKnowledge = discoveredKnowledge;
            float knowabilityBonus = (discoverer.GetActionBonus(ActionManager.ACTIONS.INVESTIGATE) / 100f);
            // The clamp keeps a zero or negative bonus at 0.01, so any discoverer earns at least
            // one point when the discovered value is positive.
            float clampedKnowabilityBonus = Mathf.Clamp(knowabilityBonus, 0.01f, 1f);  // ranges 0.01-1.0
            float multiplier = 0.5f;

            clampedKnowabilityBonus *= multiplier;

            KnowledgeManager.ReceiveIncidentalKnowledge(Mathf.CeilToInt(clampedKnowabilityBonus * newKnowledge));
        }
    }
}
