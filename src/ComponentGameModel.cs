/*
 * Builds a game component from a template by offering the template to each property kind and
 * keeping the kinds that accept it, then answers bonus queries by summing over those properties.
 * FromTemplate fills properties in a fixed order and ends by caching them grouped by runtime type
 * in _propertiesOfType. PropertiesOfType returns that cache, or builds it on first use if
 * FromTemplate has not run. The damage bonus getters read that grouping, so they see properties
 * only as they were when the cache was built.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class ComponentGameModel : GameModel
{
    public ComponentTemplate template { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    /// <summary>
    /// Properties grouped by runtime type; stored at the end of FromTemplate and not rebuilt when
    /// properties changes later.
    /// </summary>
    private Dictionary<Type, List<ComponentProperty>> _propertiesOfType;
    public List<ComponentProperty> properties = new List<ComponentProperty> ();

    public Dictionary<Type, List<ComponentProperty>> PropertiesOfType {  get {
            // memoization
            if (_propertiesOfType == null) {
                _propertiesOfType = new Dictionary<Type, List<ComponentProperty>> ();
                _propertiesOfType = properties.SplitByType ();
                // A component with no properties throws here instead of returning an empty
                // grouping.
                if (_propertiesOfType.Count == 0) {
                    throw new Exception ("Component has no properties of any type!");
                }
            }
            return _propertiesOfType;
        } }

    public int GetComponentActionBonus (ActionManager.ACTIONS action)
    {
        // Adds up this action's bonus from every ActionProperty, and DefaultIfEmpty makes the sum
        // 0 when there are none; two properties giving 2 and 3 return 5.
        return properties.OfType<ActionProperty> ().Select (bonusComponent => bonusComponent.GetPropertyActionBonus (action)).DefaultIfEmpty ().Sum();
    }
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetOffensiveDamageMethodBonuses ()
    {
        // A component with no offensive properties gets an empty dictionary rather than an error.
        if (!PropertiesOfType.ContainsKey (typeof (OffensiveProperty))) {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int> (); 
        }
        // Flattens every offensive property's method bonuses, groups entries with equal keys and
        // sums them, then keys the result by each key's label, so bonuses of 2 and 3 on the same
        // key give that label 5. ToDictionary throws if two different keys share a label.
        return PropertiesOfType[typeof (OffensiveProperty)]
            .SelectMany (p => ((OffensiveProperty)p).offensiveMethodBonuses, (p, kvp) => new { p, kvp })
            .GroupBy (a => a.kvp.Key, a => a.kvp)
            .Select (g => new { DamageMethod = g.Key.label, Bonus = g.Sum (v => v.Value) })
            .ToDictionary (kvp => kvp.DamageMethod, kvp => kvp.Bonus);
    }
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetOffensiveDamageEffectBonuses ()
    {
        if (!PropertiesOfType.ContainsKey (typeof(OffensiveProperty))) {
            return new Dictionary<ArtifactTemplateManager.DamageEffects, int> (); 
        }
        // Same flatten, group, sum and label steps as the method bonuses, over each offensive
        // property's effect bonuses.
        return PropertiesOfType [typeof(OffensiveProperty)]
            .SelectMany (p => ((OffensiveProperty)p).offensiveEffectBonuses, (p, kvp) => new { p, kvp })
            .GroupBy (a => a.kvp.Key, a => a.kvp)
            .Select (g => new { DamageEffect = g.Key.label, Bonus = g.Sum (v => v.Value) })
            .ToDictionary (kvp => kvp.DamageEffect, kvp => kvp.Bonus);
    }
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetDefensiveDamageMethodBonuses ()
    {
        if (!PropertiesOfType.ContainsKey (typeof(DefensiveProperty))) {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int> (); 
        }
        // Same summing as the offensive getters, over each defensive property's method bonuses.
        return PropertiesOfType [typeof(DefensiveProperty)]
            .SelectMany (p => ((DefensiveProperty)p).defensiveMethodBonuses, (p, kvp) => new { p, kvp })
            .GroupBy (a => a.kvp.Key, a => a.kvp)
            .Select (g => new { DamageMethod = g.Key.label, Bonus = g.Sum (v => v.Value) })
            .ToDictionary (kvp => kvp.DamageMethod, kvp => kvp.Bonus);
    }
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDefensiveDamageEffectBonuses ()

    {
        if (!PropertiesOfType.ContainsKey (typeof(DefensiveProperty))) {
            return new Dictionary<ArtifactTemplateManager.DamageEffects, int> (); 
        }
        // Same summing, over each defensive property's effect bonuses; two distinct keys sharing a
        // label throw here as well.
        return PropertiesOfType [typeof(DefensiveProperty)]
            .SelectMany (p => ((DefensiveProperty)p).defensiveEffectBonuses, (p, kvp) => new { p, kvp })
            .GroupBy (a => a.kvp.Key, a => a.kvp)
            .Select (g => new { DamageEffect = g.Key.label, Bonus = g.Sum (v => v.Value) })
            .ToDictionary (kvp => kvp.DamageEffect,  kvp => kvp.Bonus);
    }
    /// <summary>
    /// Each call appends to properties, so calling this twice on one model adds a second set of
    /// properties.
    /// </summary>
    public void FromTemplate (ComponentTemplate template)
    {
        this.template = template;
        name = template.name;
        desc = template.desc;

        // Each kind's FromTemplate reports whether to keep it, and the kinds that accept are added
        // in this fixed order.
        PowerProperty powerComponent = new PowerProperty (); 
        if (powerComponent.FromTemplate (template)) {
            properties.Add (powerComponent); 
        }
        StorageProperty storageComponent = new StorageProperty ();
        if (storageComponent.FromTemplate (template)) {
            properties.Add (storageComponent);
        }
        RangeProperty rangeComponent = new RangeProperty ();
        if (rangeComponent.FromTemplate (template)) {
            properties.Add (rangeComponent);
        }
        FurnitureProperty furnitureComponent = new FurnitureProperty ();
        if (furnitureComponent.FromTemplate (template)) {
            properties.Add (furnitureComponent);
        }
        SlotProperty slotComponent = new SlotProperty ();
        if (slotComponent.FromTemplate (template)) {
            properties.Add (slotComponent); 
        }
        ConsumableUseProperty consumableComponent = new ConsumableUseProperty ();
        if (consumableComponent.FromTemplate (template)) {
            properties.Add (consumableComponent);
        }
        ActionProperty actionComponent = new ActionProperty ();
        if (actionComponent.FromTemplate (template))
        {
            properties.Add (actionComponent); 
        }
        OffensiveProperty offensiveComponent = new OffensiveProperty ();
        if (offensiveComponent.FromTemplate (template))
        {
            properties.Add (offensiveComponent); 
        }
        DefensiveProperty defensiveComponent = new DefensiveProperty ();
        if (defensiveComponent.FromTemplate (template))
        {
            properties.Add (defensiveComponent); 
        }
        DetectionProperty defComponent = new DetectionProperty ();
        if (defComponent.FromTemplate (template))
        {
            properties.Add (defComponent); 
        }
        StealthProperty stealthComponent = new StealthProperty ();
        if (stealthComponent.FromTemplate (template))
        {
            properties.Add (stealthComponent); 
        }
        CorpseProperty corpseComponent = new CorpseProperty ();
        if (corpseComponent.FromTemplate (template))
        {
            properties.Add (corpseComponent); 
        }
        StartMarkerProperty startMarkerComponent = new StartMarkerProperty ();
        if (startMarkerComponent.FromTemplate (template))
        {
            properties.Add (startMarkerComponent); 
        }
        CrewLogProperty crewLogComponent = new CrewLogProperty ();
        if (crewLogComponent.FromTemplate (template))
        {
            properties.Add (crewLogComponent); 
        }
        StimulantProperty stimComponent = new StimulantProperty ();
        if (stimComponent.FromTemplate (template))
        {
            properties.Add (stimComponent);   
        }
        SpawnProperty spawnComponent = new SpawnProperty ();
        if (spawnComponent.FromTemplate (template))
        {
            properties.Add (spawnComponent);
        }
        ControllerProperty controllerComponent = new ControllerProperty ();
        if (controllerComponent.FromTemplate (template))
        {
            properties.Add (controllerComponent);
        }
        HackEffectProperty hackComponent = new HackEffectProperty ();
        if (hackComponent.FromTemplate (template))
        {
            properties.Add (hackComponent);
        }

        // Caches the grouping so the getters skip rebuilding it; properties added after this point
        // are not in it.
        _propertiesOfType = properties.SplitByType ();
    }
}
