/*
 * Builds randomised shop equipment (suits, weapons, shields and fields, sensors and cloaks, power
 * generators, hack tools and stims). Each one copies a base artifact template from the shared
 * template manager, stacks extra components chosen by quality, then sets a name, a base cost and
 * often an equipment label. Each GenerateNew path calls Initialise while the cached template
 * manager is still null; Initialise stores that manager and computes min/max ranges that the
 * naming helpers use to infer a quality when none is passed. Weapon, suit, shield and sensor names
 * come from Generate…Name helpers that read the components present at that moment and also assign
 * EquipmentLabel as a side effect. ModWeapon and ModSuitForVulnerability change an existing
 * artifact in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class MarketManager
{
    public enum MarketCategories
    {
        WEAPONS = 0,
        SUIT = 1,
        SPECIAL = 2,
    }

    /// <summary>
    /// The numeric values double as array indices: every prefix table below is read with
    /// (int)quality, so LOW, MED and HIGH must stay 0, 1 and 2 and each prefix array needs exactly
    /// three entries.
    /// </summary>
    public enum Quality
    {
        LOW = 0,
        MED = 1,
        HIGH = 2,
    }

    /// <summary>
    /// Each minMax array holds the lowest total at index 0 and the highest at index 1; they are
    /// filled by Initialise and read by the quality helpers when a name is generated without an
    /// explicit quality.
    /// </summary>
    private static int[] minMaxOffensiveMethods;
    private static int[] minMaxOffensiveEffects;
    private static int[] minMaxSlotsProvided;
    private static int[] minMaxShieldSlots;
    private static int[] minMaxSensorSlots;
    private static int[] minMaxTechSlots;
    /// <summary>
    /// Cached template manager; a null value here is what the generators test to decide whether
    /// Initialise still has to run.
    /// </summary>
    private static ArtifactTemplateManager artifactManager;

    /// <summary>
    /// Only consulted by GenerateWeaponName's final fallback branch, which picks one suffix at
    /// random from the array for the main damage method.
    /// </summary>
    private static Dictionary<ArtifactTemplateManager.DamageMethods, string[]> WeaponSuffixes = new Dictionary<ArtifactTemplateManager.DamageMethods, string[]>
    {
        { ArtifactTemplateManager.DamageMethods.MELEE, new string[] { "blade", "axe" } },
        { ArtifactTemplateManager.DamageMethods.BEAM, new string[] { "beam" } },
        { ArtifactTemplateManager.DamageMethods.BALLISTIC, new string[] { "rifle" } },
        { ArtifactTemplateManager.DamageMethods.BLAST, new string[] { "launcher" } },
    };

    /// <summary>
    /// Indexed first by the weapon's strongest damage method and then by (int)quality, so each
    /// array must have three entries in LOW, MED, HIGH order.
    /// </summary>
    private static Dictionary<ArtifactTemplateManager.DamageMethods, string[]> WeaponPrefixesByMagnitude = new Dictionary<ArtifactTemplateManager.DamageMethods, string[]>
    {
        { ArtifactTemplateManager.DamageMethods.MELEE, new string[] { "Small", "Medium", "Heavy" } },
        { ArtifactTemplateManager.DamageMethods.BEAM, new string[] { "Light", "Medium", "Heavy" } },
        { ArtifactTemplateManager.DamageMethods.BALLISTIC, new string[] { "Light", "Medium", "Heavy" } },
        { ArtifactTemplateManager.DamageMethods.BLAST, new string[] { "Small", "Medium", "Heavy" } },
    };

    /// <summary>
    /// Used instead of the method table when the main method is ballistic and the weapon can be a
    /// side arm.
    /// </summary>
    private static string[] PistolPrefixes = new string[] { "Small", "Medium", "Heavy" };

    private static Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]> SuitPrefixes = new Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]>
    {
        { ArtifactTemplateManager.AttachmentTypes.WEAPONS, new string[] { "Light", "Medium", "Heavy" } },
        { ArtifactTemplateManager.AttachmentTypes.TECH, new string[] { "Light", "Medium", "Heavy" } },
        { ArtifactTemplateManager.AttachmentTypes.SENSORS, new string[] { "Light", "Medium", "Heavy" } },
        { ArtifactTemplateManager.AttachmentTypes.DEFENSE, new string[] { "Light", "Medium", "Heavy" } },
    };

    /// <summary>
    /// Each suffix is lowercased and followed by " suit" in GenerateSuitName, so a defense-heavy
    /// suit ends in "shield suit".
    /// </summary>
    private static Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]> SuitSuffixes = new Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]>
    {
        { ArtifactTemplateManager.AttachmentTypes.WEAPONS, new string[] { "Weapon" } },
        { ArtifactTemplateManager.AttachmentTypes.TECH, new string[] { "Tech" } },
        { ArtifactTemplateManager.AttachmentTypes.SENSORS, new string[] { "Sensor" } },
        { ArtifactTemplateManager.AttachmentTypes.DEFENSE, new string[] { "Shield" } },
    };

    private static string[] ShieldPrefixes = new string[] { "Light", "Medium", "Heavy" };
    /// <summary>
    /// Indexed by the quality level from GenerateSensorName; the HIGH entry differs from the shield
    /// table.
    /// </summary>
    private static string[] SensorPrefixes = new string[] { "Light", "Medium", "Strong" };

    /// <summary>
    /// Stores the template manager and scans all artifact templates once to compute the ranges used
    /// to infer quality from bonus totals and slot counts; every later call overwrites the previous
    /// ranges.
    /// </summary>
    public static void Initialise()
    {
        artifactManager = Singleton<RootTemplateManager>.Instance.artifacts;

        // min starts at the sentinel -1 and max at 0; if no template qualifies, the stored range
        // stays [-1, 0].
        int min = -1;
        int max = 0;
        foreach (ArtifactTemplate template in artifactManager.templatesWithOffensiveDamageMethod())
        {
            // A template's total is the sum of the minimum values (index 0 of each min/max pair)
            // across all of its components' offensive method entries.
            int total = template.components.SelectMany(c => c.offensiveDamageMethodMinMax).Sum(kvp => kvp.Value[0]);
            // Any running minimum below 1 is replaced by the next total, so a zero total only
            // survives as the minimum when no positive total follows it.
            if (min < 1)
            {
                min = total;
            }
            else if (total < min)
            {
                min = total;
            }
            if (total > max)
            {
                max = total;
            }
        }
        minMaxOffensiveMethods = new int[2];
        minMaxOffensiveMethods[0] = min;
        minMaxOffensiveMethods[1] = max;

        // Same scan as above, but over effect bonuses of templates reported as having an offensive
        // damage effect.
        min = -1;
        max = 0;
        foreach (ArtifactTemplate template in artifactManager.templatesWithOffensiveDamageEffect())
        {
            int total = template.components.SelectMany(c => c.offensiveDamageEffectMinMax).Sum(kvp => kvp.Value[0]);
            if (min < 1)
            {
                min = total;
            }
            else if (total < min)
            {
                min = total;
            }
            if (total > max)
            {
                max = total;
            }
        }
        minMaxOffensiveEffects = new int[2];
        minMaxOffensiveEffects[0] = min;
        minMaxOffensiveEffects[1] = max;

        // Slot totals cover every artifact template, not only offensive ones, and use minimum
        // provided slots.
        min = -1;
        max = 0;
        foreach (ArtifactTemplate template in artifactManager.ArtifactTemplates)
        {
            int total = template.components.SelectMany(c => c.attachmentPointsProvidedMinMax).Sum(kvp => kvp.Value[0]);
            // Templates providing at most one slot are ignored, so single-slot base items do not
            // pull the minimum down to 1.
            if (total > 1)
            {
                if (min < 1 || total < min)
                {
                    min = total;
                }
                if (total > max)
                {
                    max = total;
                }
            }
        }
        minMaxSlotsProvided = new int[2];
        minMaxSlotsProvided[0] = min;
        minMaxSlotsProvided[1] = max;

        // Shield, sensor and tech ranges are all shifted three below the slot range, with a floor
        // of 1 and a width of at least one; for example slots [4, 10] give [1, 7], and slots [2,
        // 3] give [1, 2].
        minMaxShieldSlots = new int[2];
        minMaxShieldSlots[0] = Mathf.Max(1, min - 3);
        minMaxShieldSlots[1] = Mathf.Max(minMaxShieldSlots[0] + 1, max - 3);

        minMaxSensorSlots = new int[2];
        minMaxSensorSlots[0] = Mathf.Max(1, min - 3);
        minMaxSensorSlots[1] = Mathf.Max(minMaxSensorSlots[0] + 1, max - 3);

        minMaxTechSlots = new int[2];
        minMaxTechSlots[0] = Mathf.Max(1, min - 3);
        minMaxTechSlots[1] = Mathf.Max(minMaxTechSlots[0] + 1, max - 3);
    }

    /// <summary>
    /// Builds a suit from a single-weapon-slot base, adds slot-providing components weighted toward
    /// attachBias, then defensive components scaled by quality, and finally names and prices it.
    /// </summary>
    public static ArtifactGameModel GenerateNewSuit(ArtifactTemplateManager.AttachmentTypes attachBias, Quality qual)
    {
        if (artifactManager == null)
        {
            Initialise();
        }

        // The base must provide attachment points through exactly one key/value entry across all
        // components, that entry must be the WEAPONS slot type, and its minimum must be 1.
        ArtifactTemplate baseTemplate = NumericUtilities.Random(
            artifactManager.ArtifactTemplates
                .Select(a => new { a, slotComponents = a.components.SelectMany(c => c.attachmentPointsProvidedMinMax) })
                .Where(a => a.slotComponents.Count() == 1
                    && a.slotComponents.First().Key.label == ArtifactTemplateManager.AttachmentTypes.WEAPONS
                    && a.slotComponents.Sum(kvp => kvp.Value[0]) == 1)
                .Select(a => a.a));
        // A null pick is treated as no matching base suit in the template data.
        if (baseTemplate == null)
        {
            throw new Exception("Cannot find base suit template. ");
        }

        ArtifactGameModel suit = new ArtifactGameModel();
        suit.FromTemplate(baseTemplate);

        // Providers are sorted by how many slots of the bias type they give, highest first, so the
        // first entry is the biggest provider; an empty list makes First throw an
        // InvalidOperationException.
        List<ComponentTemplate> biasProviders = GetAttachPointProviders(attachBias);
        // One provider of other slot types is chosen once and reused for every non-bias copy, so
        // all secondary slots come from the same component template.
        ComponentTemplate otherProvider = NumericUtilities.Random(GetAttachPointProvidersExcluding(new ArtifactTemplateManager.AttachmentTypes[] { attachBias }));

        int biasCount = 0;
        int otherCount = 0;
        // UnityEngine.Random.Range with ints excludes the upper bound: LOW gives 5–6 bias and 3–4
        // other copies, MED 8–9 and 5–6, HIGH 12–15 and 8–9.
        if (qual == Quality.LOW)
        {
            biasCount += UnityEngine.Random.Range(5, 7);
            otherCount += UnityEngine.Random.Range(3, 5);
        }
        else if (qual == Quality.MED)
        {
            biasCount += UnityEngine.Random.Range(8, 10);
            otherCount += UnityEngine.Random.Range(5, 7);
        }
        else
        {
            biasCount += UnityEngine.Random.Range(12, 16);
            otherCount += UnityEngine.Random.Range(8, 10);
        }

        // At most 15 + 9 = 24 iterations are needed, so the cap of 100 only trips if the counters
        // stop decreasing.
        int sanity = 100;
        while (sanity > 0 && (biasCount > 0 || otherCount > 0))
        {
            sanity--;
            ComponentTemplate template;
            // Bias copies are all added before any other copies, so the suit's component order is
            // bias providers first.
            if (biasCount > 0)
            {
                template = biasProviders.First();
                biasCount--;
            }
            else
            {
                template = otherProvider;
                otherCount--;
            }
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(template);
            suit.AddComponent(component, false);
        }
        if (sanity == 0)
        {
            throw new Exception("Sanity check fail on building suit. ");
        }

        // Collects defense-slot components whose defensive bonus covers exactly one damage method
        // (armour) or exactly one damage effect (resist) with a positive minimum; a template
        // meeting both tests lands in both lists.
        List<ComponentTemplate> armourComponents = new List<ComponentTemplate>();
        List<ComponentTemplate> resistComponents = new List<ComponentTemplate>();
        foreach (ComponentTemplate template in artifactManager.ComponentTemplates)
        {
            if (template.attachmentPointsRequiredMinMax.ContainsKey(artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE]))
            {
                Dictionary<DamageMethod, int[]> methods = template.defensiveDamageMethodMinMax;
                if (methods.Keys.Count == 1)
                {
                    if (methods.Values.Sum(minmax => minmax[0]) > 0)
                    {
                        armourComponents.Add(template);
                    }
                }
                Dictionary<DamageEffect, int[]> effects = template.defensiveDamageEffectMinMax;
                if (effects.Keys.Count == 1)
                {
                    if (effects.Values.Sum(minmax => minmax[0]) > 0)
                    {
                        resistComponents.Add(template);
                    }
                }
            }
        }

        // LOW adds one copy of every armour and resist template, MED two and HIGH three.
        int copies = 1;
        if (qual == Quality.MED)
        {
            copies = 2;
        }
        else if (qual == Quality.HIGH)
        {
            copies = 3;
        }
        // Concat keeps duplicates, so a template present in both lists is added twice per copy.
        foreach (ComponentTemplate template in armourComponents.Concat(resistComponents))
        {
            for (int i = 0; i < copies; i++)
            {
                ComponentGameModel component = new ComponentGameModel();
                component.FromTemplate(template);
                suit.AddComponent(component, false);
            }
        }

        // Passing the known quality with a slot bump of 0 skips the range lookup; this also sets
        // the suit's EquipmentLabel from its dominant slot type.
        suit.name = GenerateSuitName(suit, 0, qual);
        if (qual == Quality.LOW)
        {
            suit.baseCost = 1000f;
        }
        else if (qual == Quality.MED)
        {
            suit.baseCost = 3000f;
        }
        else if (qual == Quality.HIGH)
        {
            suit.baseCost = 6000f;
        }
        return suit;
    }

    /// <summary>
    /// Picks a base weapon of the requested damage method, filtered by primary or side-arm use,
    /// adds "Minor" components up to a quality-driven slot target, then names and prices it.
    /// </summary>
    public static ArtifactGameModel GenerateNewWeapon(ArtifactTemplateManager.DamageMethods method, ArtifactTemplateManager.DamageEffects effect, Quality qual, bool primaryOnly)
    {
        if (artifactManager == null)
        {
            Initialise();
        }
        // BASE is replaced with a random non-BASE effect; the chosen effect only widens which
        // minor components qualify below.
        if (effect == ArtifactTemplateManager.DamageEffects.BASE)
        {
            effect = NumericUtilities.Random(Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))
                .Cast<ArtifactTemplateManager.DamageEffects>()
                .Where(e => e != ArtifactTemplateManager.DamageEffects.BASE));
        }

        List<ArtifactGameModel> candidates = new List<ArtifactGameModel>();
        // Primary ballistic requests switch to the two scatter-gun templates, looked up by exact
        // name, when the die shows 5 or higher.
        if (primaryOnly && method == ArtifactTemplateManager.DamageMethods.BALLISTIC && Dice.RollD6() >= 5)
        {
            foreach (ArtifactTemplate template in artifactManager.ArtifactTemplates.Where(a => a.name == "Small scatter gun" || a.name == "Long scatter gun"))
            {
                ArtifactGameModel model = new ArtifactGameModel();
                model.FromTemplate(template);
                candidates.Add(model);
            }
        }
        else
        {
            HashSet<ArtifactTemplateManager.DamageMethods> methods = new HashSet<ArtifactTemplateManager.DamageMethods> { method };
            // Otherwise candidates are non-body-part templates whose positive offensive methods
            // are exactly {method} and whose positive effects are exactly BASE.
            candidates = GetArtifactWithThisAndOnlyThisTemplate(methods, new HashSet<ArtifactTemplateManager.DamageEffects> { ArtifactTemplateManager.DamageEffects.BASE }, true);
        }

        // Candidates without the requested equip type are dropped, so the scatter guns survive
        // only if they are equippable as primary.
        if (primaryOnly)
        {
            candidates = candidates.Where(a => a.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)).ToList();
        }
        else
        {
            candidates = candidates.Where(a => a.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)).ToList();
        }

        ArtifactGameModel weapon = null;
        // LOW and MED both take the candidate with the smallest summed method bonus; HIGH takes
        // the largest; an empty list yields null.
        if (qual == Quality.LOW)
        {
            weapon = candidates.OrderBy(a => a.GetOffensiveDamageMethodBonuses().Values.Sum()).FirstOrDefault();
        }
        else if (qual == Quality.MED)
        {
            weapon = candidates.OrderBy(a => a.GetOffensiveDamageMethodBonuses().Values.Sum()).FirstOrDefault();
        }
        else
        {
            weapon = candidates.OrderByDescending(a => a.GetOffensiveDamageMethodBonuses().Values.Sum()).FirstOrDefault();
        }

        // For side-arm melee a coin toss overrides the pick with the first candidate whose name
        // contains "knife", which can be null.
        if (!primaryOnly && method == ArtifactTemplateManager.DamageMethods.MELEE && Coin.Toss())
        {
            weapon = candidates.Where(a => a.name.Contains("knife")).FirstOrDefault();
        }
        if (weapon == null)
        {
            throw new Exception("Could not find base artifact of method: " + method);
        }

        // Matches components whose name starts with "Minor" and that carry either the chosen
        // effect or the requested method, in any amount.
        IEnumerable<ComponentTemplate> minorComponents = artifactManager.ComponentTemplates.Where(c =>
            c.name.StartsWith("Minor")
            && (c.offensiveDamageEffectMinMax.Keys.Any(k => k.label == effect)
                || c.offensiveDamageMethodMinMax.Keys.Any(k => k.label == method)));

        int sanity = 100;
        // LOW targets 2 slots, MED 4–5 and HIGH 7–8, because the int Range upper bound is
        // exclusive.
        int targetSlots = 0;
        int slotsUsed = 0;
        if (qual == Quality.LOW)
        {
            targetSlots = 2;
        }
        else if (qual == Quality.MED)
        {
            targetSlots = UnityEngine.Random.Range(4, 6);
        }
        else
        {
            targetSlots = UnityEngine.Random.Range(7, 9);
        }
        // The same first minor template is added every pass; if it requires 0 slots, the loop only
        // stops when the cap of 100 is reached.
        while (sanity > 0 && slotsUsed < targetSlots)
        {
            sanity--;
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(minorComponents.First());
            weapon.AddComponent(component, false);
            // Progress counts the component's minimum required slots across all slot types; with a
            // 2-slot component and a target of 5, three copies are added and 6 slots are used.
            slotsUsed += component.template.attachmentPointsRequiredMinMax.Values.Sum(v => v[0]);
        }

        // The known quality picks the prefix, and the naming call also sets EquipmentLabel.
        weapon.name = GenerateWeaponName(weapon, qual);
        if (qual == Quality.LOW)
        {
            weapon.baseCost = 1000f;
        }
        else if (qual == Quality.MED)
        {
            weapon.baseCost = 3000f;
        }
        else if (qual == Quality.HIGH)
        {
            weapon.baseCost = 6000f;
        }
        return weapon;
    }

    /// <summary>
    /// Adds one copy of the component with the highest minimum damage for the given effect to the
    /// weapon, renames it and returns the same instance; it expects Initialise to have run, as it
    /// reads artifactManager directly, and qual is not used.
    /// </summary>
    public static ArtifactGameModel ModWeapon(ArtifactGameModel weapon, ArtifactTemplateManager.DamageEffects effect, Quality qual)
    {
        int count = 1;
        List<ComponentTemplate> effectComponents = artifactManager.ComponentTemplates
            .Select(c => new { c, totalDamage = c.offensiveDamageEffectMinMax.Where(kvp => kvp.Key.label == effect).Sum(kvp => kvp.Value[0]) })
            .Where(a => a.totalDamage > 0)
            .OrderByDescending(a => a.totalDamage)
            .Select(a => a.c)
            .ToList();
        for (int i = 0; i < count; i++)
        {
            ComponentGameModel component = new ComponentGameModel();
            // An empty list of matching components makes First throw.
            component.FromTemplate(effectComponents.First());
            weapon.AddComponent(component, false);
        }
        // Passing null makes the name helper infer quality from the weapon's new bonus totals.
        weapon.name = GenerateWeaponName(weapon, null);
        return weapon;
    }

    /// <summary>
    /// Weakens a suit against the given damage methods and effects by removing a share of the
    /// single-bonus defensive components for each listed method or effect.
    /// </summary>
    public static void ModSuitForVulnerability(ArtifactGameModel suit, List<ArtifactTemplateManager.DamageMethods> armour, List<ArtifactTemplateManager.DamageEffects> resists, float reductionFactor = 0.5f)
    {
        // Only components whose defensive method bonuses hold exactly one entry, and whose single
        // method is in the armour list, are grouped by that method.
        var armourGroups = suit.ComponentsWithProperty[typeof(DefensiveProperty)]
            .Select(c => new { c, methods = c.GetDefensiveDamageMethodBonuses() })
            .Where(a => a.methods.Count == 1 && armour.Contains(a.methods.First().Key))
            .GroupBy(a => a.methods.First().Key, a => a.c)
            .Select(g => new { method = g.Key, components = g.ToList() });

        var resistGroups = suit.ComponentsWithProperty[typeof(DefensiveProperty)]
            .Select(c => new { c, effects = c.GetDefensiveDamageEffectBonuses() })
            .Where(a => a.effects.Count == 1 && resists.Contains(a.effects.First().Key))
            .GroupBy(a => a.effects.First().Key, a => a.c)
            .Select(g => new { effect = g.Key, components = g.ToList() });

        // Removal targets are copied into lists before anything is removed, so the grouping
        // queries, which read the suit's components lazily, are not enumerated while the suit
        // changes.
        List<ComponentGameModel> armourToRemove = new List<ComponentGameModel>();
        List<ComponentGameModel> resistsToRemove = new List<ComponentGameModel>();
        foreach (var group in armourGroups)
        {
            // Each group loses the ceiling of its size times reductionFactor, counted from the
            // front: 3 components at 0.5 remove 2, a factor of 0 removes none and 1 removes all.
            armourToRemove.AddRange(group.components.Take(Mathf.CeilToInt(group.components.Count * reductionFactor)).ToList());
        }
        foreach (var group in resistGroups)
        {
            resistsToRemove.AddRange(group.components.Take(Mathf.CeilToInt(group.components.Count * reductionFactor)).ToList());
        }
        foreach (ComponentGameModel component in armourToRemove.Concat(resistsToRemove))
        {
            suit.RemoveComponent(component, false);
        }
    }

    /// <summary>
    /// Wrapper that builds a shield variant.
    /// </summary>
    public static ArtifactGameModel GenerateNewShield(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect, Quality qual)
    {
        return GenerateNewFieldOrShield(method, effect, qual, true);
    }

    /// <summary>
    /// Wrapper that builds a field variant.
    /// </summary>
    public static ArtifactGameModel GenerateNewField(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect, Quality qual)
    {
        return GenerateNewFieldOrShield(method, effect, qual, false);
    }

    /// <summary>
    /// Builds a shield or field from a named base artifact, adds baseline shield components and a
    /// matching number of single-bonus defensive boosts, then prices and names it.
    /// </summary>
    private static ArtifactGameModel GenerateNewFieldOrShield(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect, Quality qual, bool shield)
    {
        if (artifactManager == null)
        {
            Initialise();
        }
        // With neither filter given, a random method is chosen so the armour branch has something
        // to match.
        if (!method.HasValue && !effect.HasValue)
        {
            method = EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>();
        }
        // The coin toss decides whether boosts target a damage method (armour) or a damage effect;
        // the other argument is then ignored when boosts are picked.
        bool armourBoost = Coin.Toss();
        if (armourBoost && !method.HasValue)
        {
            method = EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>();
        }
        // Effect boosts need a real effect, so a missing or BASE effect becomes a random non-BASE
        // one.
        if (!armourBoost)
        {
            if (!effect.HasValue || effect == ArtifactTemplateManager.DamageEffects.BASE)
            {
                effect = NumericUtilities.Random(Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))
                    .Cast<ArtifactTemplateManager.DamageEffects>()
                    .Where(e => e != ArtifactTemplateManager.DamageEffects.BASE));
            }
        }

        // Base artifacts are looked up by exact name; both share one error message.
        ArtifactTemplate baseTemplate = null;
        if (shield)
        {
            baseTemplate = artifactManager.ArtifactTemplates.FirstOrDefault(a => a.name == "Base shield");
        }
        else
        {
            baseTemplate = artifactManager.ArtifactTemplates.FirstOrDefault(a => a.name == "Base field");
        }
        if (baseTemplate == null)
        {
            throw new Exception("Could not find base shield artifact of method " + method + " and/or " + effect);
        }

        ArtifactGameModel result = new ArtifactGameModel();
        result.FromTemplate(baseTemplate);

        // Baseline and boost copies both equal the quality index plus one: 1, 2 or 3 of each.
        int baseCount = 0;
        int boostCount = 0;
        if (qual == Quality.LOW)
        {
            baseCount = 1;
            boostCount = 1;
        }
        else if (qual == Quality.MED)
        {
            baseCount = 2;
            boostCount = 2;
        }
        else
        {
            baseCount = 3;
            boostCount = 3;
        }

        // First throws an InvalidOperationException if no component is named "Shield base".
        ComponentTemplate baseBoost = artifactManager.ComponentTemplates.First(c => c.name == "Shield base");
        if (baseBoost == null)
        {
            throw new Exception("Could not find baseline boost for shield/field");
        }
        for (int i = 0; i < baseCount; i++)
        {
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(baseBoost);
            result.AddComponent(component, false);
        }

        // Boosts are defense-slot components with exactly one defensive method (or effect) entry
        // whose label matches the chosen one with a positive minimum.
        List<ComponentTemplate> boosts = new List<ComponentTemplate>();
        foreach (ComponentTemplate template in artifactManager.ComponentTemplates)
        {
            if (template.attachmentPointsRequiredMinMax.ContainsKey(artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE]))
            {
                Dictionary<DamageMethod, int[]> methods = template.defensiveDamageMethodMinMax;
                if (armourBoost && methods.Keys.Count == 1)
                {
                    if (methods.Values.Sum(minmax => minmax[0]) > 0
                        && method.HasValue
                        && methods.Where(kvp => kvp.Key.label == method && kvp.Value[0] > 0).Any())
                    {
                        boosts.Add(template);
                    }
                }
                Dictionary<DamageEffect, int[]> effects = template.defensiveDamageEffectMinMax;
                if (!armourBoost && effects.Keys.Count == 1)
                {
                    if (effects.Values.Sum(minmax => minmax[0]) > 0
                        && effect.HasValue
                        && effects.Where(kvp => kvp.Key.label == effect && kvp.Value[0] > 0).Any())
                    {
                        boosts.Add(template);
                    }
                }
            }
        }
        if (!boosts.Any())
        {
            throw new Exception("Could not find secondary method components for shield of method " + method + " and/or " + effect);
        }
        // Each boost is drawn at random independently, so repeats of the same template are
        // possible.
        for (int i = 0; i < boostCount; i++)
        {
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(NumericUtilities.Random(boosts));
            result.AddComponent(component, false);
        }

        // Fields cost more than shields at every quality: 1000/1600/3000 against 700/1400/2800.
        if (qual == Quality.LOW)
        {
            result.baseCost = shield ? 700 : 1000;
        }
        else if (qual == Quality.MED)
        {
            result.baseCost = shield ? 1400 : 1600;
        }
        else if (qual == Quality.HIGH)
        {
            result.baseCost = shield ? 2800 : 3000;
        }
        // The name's last word and the PASSIVE or ACTIVE shield label depend on the finished
        // artifact's range, not on the shield flag.
        result.name = GenerateShieldName(result, qual, armourBoost);
        return result;
    }

    /// <summary>
    /// Wrapper for an active or passive sensor.
    /// </summary>
    public static ArtifactGameModel GenerateNewSensor(ArtifactTemplateManager.DetectionTypes? d1, ArtifactTemplateManager.DetectionTypes? d2, Quality qual, bool activeSensor)
    {
        return GenerateNewSensorOrCloak(d1, d2, qual, true, activeSensor);
    }

    /// <summary>
    /// Wrapper for a cloak; the active flag is not used on this path.
    /// </summary>
    public static ArtifactGameModel GenerateNewCloak(ArtifactTemplateManager.DetectionTypes? d1, ArtifactTemplateManager.DetectionTypes? d2, Quality qual)
    {
        return GenerateNewSensorOrCloak(d1, d2, qual, false, false);
    }

    /// <summary>
    /// Copies the base power recharger and adds 0, 1 or 2 extra "Small recharger" components by
    /// quality, with fixed names and costs.
    /// </summary>
    public static ArtifactGameModel GenerateNewPowerGenerator(Quality qual)
    {
        if (artifactManager == null)
        {
            Initialise();
        }
        ArtifactTemplate baseTemplate = artifactManager.ArtifactTemplates.FirstOrDefault(a => a.name == "Small power recharger");
        ArtifactGameModel generator = new ArtifactGameModel();
        generator.FromTemplate(baseTemplate);

        int extraRechargers = 0;
        if (qual == Quality.LOW)
        {
            extraRechargers = 0;
            generator.baseCost = 500f;
            generator.name = "Small power recharger";
        }
        else if (qual == Quality.MED)
        {
            extraRechargers = 1;
            generator.baseCost = 1000f;
            generator.name = "Medium power recharger";
        }
        else if (qual == Quality.HIGH)
        {
            extraRechargers = 2;
            generator.baseCost = 2000f;
            generator.name = "High power recharger";
        }

        ComponentTemplate recharger = artifactManager.ComponentTemplates.FirstOrDefault(a => a.name == "Small recharger");
        for (int i = 0; i < extraRechargers; i++)
        {
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(recharger);
            generator.AddComponent(component, false);
        }
        return generator;
    }

    /// <summary>
    /// Builds a hack tool specialised in one hack effect, filling tech slots with random components
    /// that boost that effect up to a quality-driven slot target.
    /// </summary>
    public static ArtifactGameModel GenerateNewHackTool(HackEffects? hackPower, Quality qual)
    {
        if (artifactManager == null)
        {
            Initialise();
        }
        // A null hack power is replaced by a random one; the requested power also picks the tool's
        // name.
        if (!hackPower.HasValue)
        {
            hackPower = EnumExtensions.RandomEnum<HackEffects>();
        }

        ArtifactTemplate baseTemplate = artifactManager.ArtifactTemplates.FirstOrDefault(a => a.name.ToLower() == "base hack tool");
        if (baseTemplate == null)
        {
            throw new Exception("Could not find base hack tool");
        }

        ArtifactGameModel tool = new ArtifactGameModel();
        tool.FromTemplate(baseTemplate);

        List<ComponentTemplate> options = new List<ComponentTemplate>();
        // Options are every component with a positive bonus for the chosen power; the else-if
        // chain means each template is tested only against that power.
        foreach (ComponentTemplate template in artifactManager.ComponentTemplates)
        {
            if (hackPower == HackEffects.FIREWALL_STRENGTH && template.firewallBonus > 0)
            {
                options.Add(template);
            }
            else if (hackPower == HackEffects.SCRAMBLE_POWER && template.scrambleBonus > 0)
            {
                options.Add(template);
            }
            else if (hackPower == HackEffects.TRAVEL_SPEED && template.travelBonus > 0)
            {
                options.Add(template);
            }
        }
        if (!options.Any())
        {
            throw new Exception("Can't find components with hack effect: " + hackPower);
        }

        // The base tool's own required slots are subtracted so the target counts only added
        // components.
        int baseSlots = tool.GetAttachPointsRequired().Values.Sum();
        int targetSlots = 0;
        // Ranges exclude their upper bound: LOW 4–5, MED 7–8, HIGH 9–12 total slots; for example a
        // base needing 2 slots and a MED roll of 8 gives a target of 6.
        if (qual == Quality.LOW)
        {
            targetSlots += UnityEngine.Random.Range(4, 6) - baseSlots;
        }
        else if (qual == Quality.MED)
        {
            targetSlots += UnityEngine.Random.Range(7, 9) - baseSlots;
        }
        else
        {
            targetSlots += UnityEngine.Random.Range(9, 13) - baseSlots;
        }

        int slotsUsed = 0;
        int sanity = 100;
        while (slotsUsed < targetSlots && sanity > 0)
        {
            sanity--;
            // Each pick is limited to options whose minimum TECH requirement fits the remaining
            // slots; every option is indexed by the TECH slot type, and a null pick is treated as
            // nothing fitting.
            ComponentTemplate template = NumericUtilities.Random(options.Where(c =>
                c.attachmentPointsRequiredMinMax[artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.TECH]][0] <= targetSlots - slotsUsed));
            if (template == null)
            {
                throw new Exception("Could not find a component template with slots required less than " + (targetSlots - slotsUsed));
            }
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(template);
            tool.AddComponent(component, false);
            // Slots used are recounted from the whole tool across all slot types, not only TECH,
            // so components needing other slots also advance the loop.
            slotsUsed = tool.GetAttachPointsRequired().Values.Sum() - baseSlots;
        }

        // The default name covers FIREWALL_STRENGTH.
        string toolType = "firewaller";
        if (hackPower == HackEffects.SCRAMBLE_POWER)
        {
            toolType = "scrambler";
        }
        else if (hackPower == HackEffects.TRAVEL_SPEED)
        {
            toolType = "decrypter";
        }

        if (qual == Quality.LOW)
        {
            tool.name = "Level 1 " + toolType;
            tool.baseCost = 1000f;
        }
        else if (qual == Quality.MED)
        {
            tool.name = "Level 2 " + toolType;
            tool.baseCost = 2000f;
        }
        else
        {
            tool.name = "Level 3 " + toolType;
            tool.baseCost = 3000f;
        }
        return tool;
    }

    /// <summary>
    /// Builds a sensor or cloak for one or two detection types: a named base artifact, baseline
    /// components by quality, then random single-type components, with cost and range boosters set
    /// last.
    /// </summary>
    private static ArtifactGameModel GenerateNewSensorOrCloak(ArtifactTemplateManager.DetectionTypes? d1, ArtifactTemplateManager.DetectionTypes? d2, Quality qual, bool sensor, bool activeSensor)
    {
        if (artifactManager == null)
        {
            Initialise();
        }

        List<DetectionType> detectionTypes = new List<DetectionType>();
        if (d1.HasValue)
        {
            detectionTypes.Add(artifactManager.detectionTypes[d1.Value]);
        }
        if (d2.HasValue)
        {
            detectionTypes.Add(artifactManager.detectionTypes[d2.Value]);
        }
        // With no detection type given, one is chosen at random and stored in d1 so error messages
        // can report it.
        if (!detectionTypes.Any())
        {
            d1 = EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>();
            detectionTypes.Add(artifactManager.detectionTypes[d1.Value]);
        }

        string name = string.Empty;
        if (!sensor)
        {
            name = "base cloak";
        }
        else if (activeSensor)
        {
            name = "base active sensor";
        }
        else
        {
            name = "base passive sensor";
        }

        // Base names are compared in lower case; First throws an InvalidOperationException when
        // none matches.
        ArtifactTemplate baseTemplate = artifactManager.ArtifactTemplates.First(a => a.name.ToLower() == name);
        if (baseTemplate == null)
        {
            throw new Exception("Could not find base sensor artifact of " + (sensor ? "sensor" : "cloak") + " of " + d1 + " and/or " + d2);
        }

        ArtifactGameModel result = new ArtifactGameModel();
        result.FromTemplate(baseTemplate);

        // Sensors use the "Multiphasic sensor" baseline and cloaks the "Cloak base" one; only its
        // slot requirement counts at LOW, where no copy is added.
        ComponentTemplate baseComponent = null;
        if (sensor)
        {
            baseComponent = artifactManager.ComponentTemplates.First(c => c.name == "Multiphasic sensor");
        }
        else
        {
            baseComponent = artifactManager.ComponentTemplates.First(c => c.name == "Cloak base");
        }

        List<ComponentTemplate> options = new List<ComponentTemplate>();
        foreach (ComponentTemplate template in artifactManager.ComponentTemplates)
        {
            if (template.attachmentPointsRequiredMinMax.ContainsKey(artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.SENSORS]))
            {
                if (sensor)
                {
                    if (template.detectionTypeMinMax.Count == 1)
                    {
                        foreach (KeyValuePair<DetectionType, int[]> kvp in template.detectionTypeMinMax)
                        {
                            // Sensor options must have a single detection entry for a requested
                            // type with a minimum of exactly 5.
                            if (detectionTypes.Contains(kvp.Key) && kvp.Value[0] == 5)
                            {
                                options.Add(template);
                                break;
                            }
                        }
                    }
                }
                else if (template.stealthTypeMinMax.Count == 1)
                {
                    // Cloak options must have a single stealth entry for a requested type with a
                    // negative minimum.
                    foreach (KeyValuePair<DetectionType, int[]> kvp in template.stealthTypeMinMax)
                    {
                        if (detectionTypes.Contains(kvp.Key) && kvp.Value[0] < 0)
                        {
                            options.Add(template);
                            break;
                        }
                    }
                }
            }
        }
        if (!options.Any())
        {
            throw new Exception("Could not find components for " + (sensor ? "sensor" : "cloak") + " of " + d1 + " and/or " + d2);
        }

        // LOW adds 2 random options plus the baseline's slot requirement, with no baseline copies;
        // for example a baseline needing 2 slots gives 4 options. MED and HIGH add one and two
        // baseline copies plus the dice-based extra options.
        int baseCount = 0;
        int componentCount = 2;
        if (qual == Quality.MED)
        {
            baseCount = 1;
            componentCount += 1 + Dice.Roll(2);
        }
        else if (qual == Quality.HIGH)
        {
            baseCount = 2;
            componentCount += 2 + Dice.Roll(3);
        }
        componentCount += baseComponent.attachmentPointsRequiredMinMax.Values.Sum(v => v[0]);

        for (int i = 0; i < baseCount; i++)
        {
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(baseComponent);
            result.AddComponent(component, false);
        }

        int added = 0;
        int sanity = 100;
        // Options are drawn independently, so the same template can appear several times; the cap
        // of 100 bounds the loop.
        for (; added < componentCount && sanity > 0; added++)
        {
            sanity--;
            ComponentTemplate template = NumericUtilities.Random(options);
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(template);
            result.AddComponent(component, false);
        }
        if (sanity == 0)
        {
            throw new Exception("Sanity check blew up on sensor generation");
        }

        result.name = GenerateSensorName(result, qual);
        // Passive sensors cost 500/1000/2000; active sensors and cloaks cost 1000/2000/4000 and
        // receive range boosters.
        if (sensor && !activeSensor)
        {
            if (qual == Quality.LOW)
            {
                result.baseCost = 500f;
            }
            else if (qual == Quality.MED)
            {
                result.baseCost = 1000f;
            }
            else if (qual == Quality.HIGH)
            {
                result.baseCost = 2000f;
            }
        }
        else
        {
            // The boosters are added after naming, so the name and EquipmentLabel were computed
            // from the range without them.
            ComponentTemplate rangeBooster = artifactManager.ComponentTemplates.First(t => t.name == "Short range booster");
            if (qual == Quality.LOW)
            {
                result.baseCost = 1000f;
            }
            else if (qual == Quality.MED)
            {
                result.baseCost = 2000f;
                result.AddComponent(rangeBooster, false);
            }
            else if (qual == Quality.HIGH)
            {
                result.baseCost = 4000f;
                result.AddComponent(rangeBooster, false);
                result.AddComponent(rangeBooster, false);
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a stim for one attribute: a base stim template, several copies of the main component,
    /// and copies of some other-attribute components, named and priced by quality.
    /// </summary>
    public static ArtifactGameModel GenerateNewStim(AgentTemplate.Attributes attribute, Quality qual)
    {
        if (artifactManager == null)
        {
            Initialise();
        }

        // The base template must have exactly one stimulant entry across its components, for this
        // attribute, with value 1.
        ArtifactTemplate baseTemplate = NumericUtilities.Random(
            artifactManager.templatesWithStimulantProperties()
                .Select(a => new { a, stimComponents = a.components.SelectMany(c => c.stimulants) })
                .Where(a => a.stimComponents.Count() == 1
                    && a.stimComponents.First().Key == attribute
                    && a.stimComponents.Sum(kvp => kvp.Value) == 1)
                .Select(a => a.a));
        if (baseTemplate == null)
        {
            throw new Exception("Could not find base stim for attribute: " + attribute);
        }

        ArtifactGameModel stim = new ArtifactGameModel();
        stim.FromTemplate(baseTemplate);
        // The label is set directly because stims have no naming helper.
        stim.EquipmentLabel = EquipmentLabels.STIM;

        int mainCount = 0;
        int minorTypes = 0;
        int minorCopies = 0;
        // Range excludes its upper bound, so LOW always takes 1 minor type, MED 1–2 and HIGH 2–3,
        // with HIGH also taking 1–2 copies of each.
        if (qual == Quality.LOW)
        {
            mainCount = 1;
            minorTypes = UnityEngine.Random.Range(1, 2);
            minorCopies = 1;
        }
        else if (qual == Quality.MED)
        {
            mainCount = 2;
            minorTypes = UnityEngine.Random.Range(1, 3);
            minorCopies = 1;
        }
        else if (qual == Quality.HIGH)
        {
            mainCount = 3;
            minorTypes = UnityEngine.Random.Range(2, 4);
            minorCopies = UnityEngine.Random.Range(1, 3);
        }

        // The first component with a value of exactly 1 for the attribute is used for every main
        // copy.
        ComponentTemplate mainComponent = artifactManager.ComponentTemplates
            .Where(c => c.stimulants.ContainsKey(attribute) && c.stimulants[attribute] == 1)
            .FirstOrDefault();
        if (mainComponent == null)
        {
            throw new Exception("Cannot find stim component template for " + attribute);
        }
        for (int i = 0; i < mainCount; i++)
        {
            ComponentGameModel component = new ComponentGameModel();
            component.FromTemplate(mainComponent);
            stim.AddComponent(component, false);
        }

        if (minorTypes > 0)
        {
            // Minor components are the first ones in template order that have some stimulant but
            // none for this attribute, so selection is not random.
            IEnumerable<ComponentTemplate> minorComponents = artifactManager.ComponentTemplates
                .Where(c => c.stimulants.Any() && !c.stimulants.ContainsKey(attribute))
                .Take(minorTypes);
            if (minorComponents.Count() != minorTypes)
            {
                throw new Exception("Cannot find minor stim component options, need " + minorTypes);
            }
            // Each copy pass adds one of every chosen minor template.
            for (int i = 0; i < minorCopies; i++)
            {
                foreach (ComponentTemplate template in minorComponents)
                {
                    ComponentGameModel component = new ComponentGameModel();
                    component.FromTemplate(template);
                    stim.AddComponent(component, false);
                }
            }
        }

        // The prefix is prepended to the lowercased base template name.
        if (qual == Quality.LOW)
        {
            stim.baseCost = 1000f;
            stim.name = "Extra " + stim.name.ToLower();
        }
        else if (qual == Quality.MED)
        {
            stim.baseCost = 2000f;
            stim.name = "Super " + stim.name.ToLower();
        }
        else if (qual == Quality.HIGH)
        {
            stim.baseCost = 4000f;
            stim.name = "Ultra " + stim.name.ToLower();
        }
        return stim;
    }

    /// <summary>
    /// Infers a quality from an offensive bonus total by comparing its distance to the min, mid and
    /// max of the method range, optionally widened by the effect range.
    /// </summary>
    private static Quality GetOffensiveQualityLevel(int totalBonus, bool includeEffects = true)
    {
        int min = minMaxOffensiveMethods[0];
        int max = minMaxOffensiveMethods[1];
        // The mid of the method-only range is the truncated average of min and max; with effects,
        // it is recomputed from the widened bounds.
        int mid = (int)minMaxOffensiveMethods.Average();
        if (includeEffects)
        {
            min += minMaxOffensiveEffects[0];
            max += minMaxOffensiveEffects[1];
            mid = (int)((min + max) / 2f);
        }
        Quality quality = Quality.LOW;
        // Ties keep the lower level; for example methods [2, 10] plus effects [1, 5] give min 3,
        // mid 9, max 15, so a total of 12 is MED and 13 is HIGH.
        if (Mathf.Abs(totalBonus - mid) < Mathf.Abs(totalBonus - min))
        {
            quality = Quality.MED;
        }
        if (Mathf.Abs(totalBonus - max) < Mathf.Abs(totalBonus - mid))
        {
            quality = Quality.HIGH;
        }
        return quality;
    }

    /// <summary>
    /// Same three-way distance test on a plain range; for a range [1, 7] with mid 4, a total of 3
    /// is MED and a total of 6 is HIGH.
    /// </summary>
    private static Quality GetQualityLevel(int[] minMaxes, int totalBonus)
    {
        int min = minMaxes[0];
        int max = minMaxes[1];
        int mid = (int)minMaxes.Average();
        Quality quality = Quality.LOW;
        if (Mathf.Abs(totalBonus - mid) < Mathf.Abs(totalBonus - min))
        {
            quality = Quality.MED;
        }
        if (Mathf.Abs(totalBonus - max) < Mathf.Abs(totalBonus - mid))
        {
            quality = Quality.HIGH;
        }
        return quality;
    }

    /// <summary>
    /// Turns every artifact template into a model when its positive offensive effects contain the
    /// effect and its positive methods contain the method; a null filter matches anything.
    /// </summary>
    private static List<ArtifactGameModel> GetMatchingArtifacts(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect)
    {
        IEnumerable<ArtifactTemplate> templates =
            from t in artifactManager.ArtifactTemplates
            let damageEffects = t.components.SelectMany(c => c.offensiveDamageEffectMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key.label))
            let damageMethods = t.components.SelectMany(c => c.offensiveDamageMethodMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key.label))
            where (!effect.HasValue || damageEffects.Contains(effect.Value)) && (!method.HasValue || damageMethods.Contains(method.Value))
            select t;

        List<ArtifactGameModel> result = new List<ArtifactGameModel>();
        foreach (ArtifactTemplate template in templates)
        {
            ArtifactGameModel model = new ArtifactGameModel();
            model.FromTemplate(template);
            result.Add(model);
        }
        return result;
    }

    /// <summary>
    /// True when the template's positive offensive methods equal the methods set exactly and its
    /// positive effects equal the effects set exactly.
    /// </summary>
    private static bool HasThisAndOnlyThis(ArtifactTemplate template, HashSet<ArtifactTemplateManager.DamageMethods> methods, HashSet<ArtifactTemplateManager.DamageEffects> effects, bool alwaysIncludeBaseEffect = true)
    {
        HashSet<ArtifactTemplateManager.DamageMethods> foundMethods = new HashSet<ArtifactTemplateManager.DamageMethods>();
        HashSet<ArtifactTemplateManager.DamageEffects> foundEffects = new HashSet<ArtifactTemplateManager.DamageEffects>();
        // This adds BASE to the caller's effects set itself, so the caller's set is changed after
        // the call.
        if (alwaysIncludeBaseEffect && !effects.Contains(ArtifactTemplateManager.DamageEffects.BASE))
        {
            effects.Add(ArtifactTemplateManager.DamageEffects.BASE);
        }
        foreach (ComponentTemplate component in template.components)
        {
            foreach (KeyValuePair<DamageMethod, int[]> kvp in component.offensiveDamageMethodMinMax.Where(kvp => kvp.Value[0] > 0))
            {
                foundMethods.Add(kvp.Key.label);
            }
            foreach (KeyValuePair<DamageEffect, int[]> kvp in component.offensiveDamageEffectMinMax.Where(kvp => kvp.Value[0] > 0))
            {
                foundEffects.Add(kvp.Key.label);
            }
        }
        // Set equality rules out extras in both directions: with methods {BEAM} and effects
        // {BASE}, a beam template that also carries another positive effect fails.
        return foundMethods.SetEquals(methods) && foundEffects.SetEquals(effects);
    }

    public static List<ArtifactGameModel> GetArtifactWithThisAndOnlyThisTemplate(HashSet<ArtifactTemplateManager.DamageMethods> methods, HashSet<ArtifactTemplateManager.DamageEffects> effects, bool alwaysIncludeBaseEffect = true)
    {
        List<ArtifactGameModel> result = new List<ArtifactGameModel>();
        foreach (ArtifactTemplate template in artifactManager.ArtifactTemplates)
        {
            // Templates with a body part category are skipped.
            if (template.bodyPartCategory == null && HasThisAndOnlyThis(template, methods, effects, alwaysIncludeBaseEffect))
            {
                ArtifactGameModel model = new ArtifactGameModel();
                model.FromTemplate(template);
                result.Add(model);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns fresh component models for every template with a positive minimum for the effect,
    /// strongest first.
    /// </summary>
    public static List<ComponentGameModel> GetOffensiveComponents(ArtifactTemplateManager.DamageEffects effect)
    {
        return ConvertComponentTemplatesToModels(artifactManager.ComponentTemplates
            .Select(c => new { c, totalDamage = c.offensiveDamageEffectMinMax.Where(kvp => kvp.Key.label == effect).Sum(kvp => kvp.Value[0]) })
            .Where(a => a.totalDamage > 0)
            .OrderByDescending(a => a.totalDamage)
            .Select(a => a.c)
            .ToList());
    }

    /// <summary>
    /// Providers of the given slot type, sorted so the one giving the most slots of that type comes
    /// first.
    /// </summary>
    private static List<ComponentTemplate> GetAttachPointProviders(ArtifactTemplateManager.AttachmentTypes attachType)
    {
        return artifactManager.ComponentTemplates
            .Select(c => new { c, slotsOfType = c.attachmentPointsProvidedMinMax.Where(kvp => kvp.Key.label == attachType).Sum(kvp => kvp.Value[0]) })
            .Where(a => a.slotsOfType > 0)
            .OrderByDescending(a => a.slotsOfType)
            .Select(a => a.c)
            .ToList();
    }

    /// <summary>
    /// Providers that give none of the excluded slot types but some slots in total, largest total
    /// first.
    /// </summary>
    private static List<ComponentTemplate> GetAttachPointProvidersExcluding(ArtifactTemplateManager.AttachmentTypes[] excludedAttachPoint)
    {
        List<AttachmentType> excluded = excludedAttachPoint.Select(e => artifactManager.slotTypes[e]).ToList();
        return artifactManager.ComponentTemplates
            .Where(c => !c.attachmentPointsProvidedMinMax.Keys.Intersect(excluded).Any())
            .Select(c => new { c, slotsOfType = c.attachmentPointsProvidedMinMax.Sum(kvp => kvp.Value[0]) })
            .Where(a => a.slotsOfType > 0)
            .OrderByDescending(a => a.slotsOfType)
            .Select(a => a.c)
            .ToList();
    }

    /// <summary>
    /// Declared as an extension method but also called in plain static form; each template gets a
    /// new model.
    /// </summary>
    private static List<ComponentGameModel> ConvertComponentTemplatesToModels(this List<ComponentTemplate> templates)
    {
        List<ComponentGameModel> result = new List<ComponentGameModel>();
        foreach (ComponentTemplate template in templates)
        {
            ComponentGameModel model = new ComponentGameModel();
            model.FromTemplate(template);
            result.Add(model);
        }
        return result;
    }

    /// <summary>
    /// Method counterpart of the effect overload above, with the same strongest-first order.
    /// </summary>
    public static List<ComponentGameModel> GetOffensiveComponents(ArtifactTemplateManager.DamageMethods method)
    {
        return ConvertComponentTemplatesToModels(artifactManager.ComponentTemplates
            .Select(c => new { c, totalDamage = c.offensiveDamageMethodMinMax.Where(kvp => kvp.Key.label == method).Sum(kvp => kvp.Value[0]) })
            .Where(a => a.totalDamage > 0)
            .OrderByDescending(a => a.totalDamage)
            .Select(a => a.c)
            .ToList());
    }

    /// <summary>
    /// Builds a weapon name from its dominant damage method, its non-base effects, scatter and
    /// equip type, and sets EquipmentLabel while doing so; later label assignments override earlier
    /// ones.
    /// </summary>
    public static string GenerateWeaponName(ArtifactGameModel weapon, Quality? qual = null)
    {
        IOrderedEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> methodBonuses = weapon.GetOffensiveDamageMethodBonuses().OrderByDescending(kvp => kvp.Value);
        // The method with the highest bonus is the main method; a weapon with no method bonuses
        // makes First throw.
        ArtifactTemplateManager.DamageMethods mainMethod = methodBonuses.First().Key;
        int methodTotal = methodBonuses.Select(kvp => kvp.Value).Sum();

        List<KeyValuePair<ArtifactTemplateManager.DamageEffects, int>> effectBonuses = weapon.GetOffensiveDamageEffectBonuses().OrderByDescending(kvp => kvp.Value).ToList();
        // The effect total includes BASE, though BASE is left out of the listed effect words.
        int effectTotal = effectBonuses.Sum(kvp => kvp.Value);
        List<ArtifactTemplateManager.DamageEffects> effects = effectBonuses
            .Where(kvp => kvp.Key != ArtifactTemplateManager.DamageEffects.BASE)
            .Select(kvp => kvp.Key)
            .ToList();

        StringBuilder name = new StringBuilder();
        int totalBonus = methodTotal + effectTotal;
        Quality quality = Quality.LOW;
        if (qual.HasValue)
        {
            quality = qual.Value;
        }
        else
        {
            quality = GetOffensiveQualityLevel(totalBonus, true);
        }

        // A ballistic side arm uses the pistol prefixes; everything else uses the main method's
        // table.
        if (mainMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM))
        {
            name.Append(PistolPrefixes[(int)quality]);
        }
        else
        {
            name.Append(WeaponPrefixesByMagnitude[mainMethod][(int)quality]);
        }

        if (effects.Any())
        {
            name.Append(" " + StringUtilities.JoinAsString(effects, ",", "and", true, true).ToString().ToLower());
        }
        // An average scatter above 1 adds " scatter" before the suffix.
        if (weapon.GetScatter().Values.Average() > 1d)
        {
            name.Append(" scatter");
        }

        // Suffix precedence runs ballistic side arm, primary melee, side-arm melee, then a random
        // suffix; a melee weapon with neither equip type can draw "axe" or "blade".
        if (mainMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM))
        {
            weapon.EquipmentLabel = EquipmentLabels.PISTOL;
            name.Append(" pistol");
        }
        else if (mainMethod == ArtifactTemplateManager.DamageMethods.MELEE && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY))
        {
            weapon.EquipmentLabel = EquipmentLabels.AXE;
            name.Append(" axe");
        }
        else if (mainMethod == ArtifactTemplateManager.DamageMethods.MELEE && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM))
        {
            weapon.EquipmentLabel = EquipmentLabels.KNIFE;
            name.Append(" blade");
        }
        else
        {
            name.Append(" " + NumericUtilities.Random(WeaponSuffixes[mainMethod]));
        }

        // Scatter wins the label unless the final side-arm check replaces it; melee labels depend
        // on the name containing "axe" or primary use, and only HIGH quality gets the large ranged
        // labels.
        if (weapon.GetScatter().Values.Average() > 1d)
        {
            weapon.EquipmentLabel = EquipmentLabels.SCATTER;
        }
        else if (mainMethod == ArtifactTemplateManager.DamageMethods.MELEE)
        {
            if (name.ToString().ToLower().Contains("axe") || weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY))
            {
                weapon.EquipmentLabel = EquipmentLabels.AXE;
            }
            else
            {
                weapon.EquipmentLabel = EquipmentLabels.KNIFE;
            }
        }
        else if (quality == Quality.HIGH)
        {
            if (mainMethod == ArtifactTemplateManager.DamageMethods.BEAM)
            {
                weapon.EquipmentLabel = EquipmentLabels.LG_BEAM;
            }
            else if (mainMethod == ArtifactTemplateManager.DamageMethods.BLAST)
            {
                weapon.EquipmentLabel = EquipmentLabels.LG_BLASTER;
            }
            else if (mainMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC)
            {
                weapon.EquipmentLabel = EquipmentLabels.LG_RIFLE;
            }
        }
        else if (mainMethod == ArtifactTemplateManager.DamageMethods.BEAM)
        {
            weapon.EquipmentLabel = EquipmentLabels.SMALL_BEAM;
        }
        else if (mainMethod == ArtifactTemplateManager.DamageMethods.BLAST)
        {
            weapon.EquipmentLabel = EquipmentLabels.SMALL_BLASTER;
        }
        else if (mainMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC)
        {
            weapon.EquipmentLabel = EquipmentLabels.SMALL_RIFLE;
        }

        // Any non-melee side arm ends up labelled PISTOL, even a scatter or high-quality weapon;
        // for example a MED beam side arm is named "Medium beam" and labelled PISTOL.
        if (mainMethod != ArtifactTemplateManager.DamageMethods.MELEE && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM))
        {
            weapon.EquipmentLabel = EquipmentLabels.PISTOL;
        }
        return name.ToString();
    }

    /// <summary>
    /// Names a suit from its dominant provided slot type and its quality; slotBump is added to the
    /// slot total only when quality has to be inferred.
    /// </summary>
    public static string GenerateSuitName(ArtifactGameModel suit, int slotBump, Quality? qual)
    {
        Dictionary<ArtifactTemplateManager.AttachmentTypes, int> slots = suit.GetAttachPointsProvided();
        int totalSlots = slots.Values.Sum() + slotBump;
        if (!qual.HasValue)
        {
            qual = GetQualityLevel(minMaxSlotsProvided, totalSlots);
        }

        int maxSlot = slots.Values.Max();
        // On a tie for most slots, the first matching type in the dictionary's enumeration order
        // wins.
        ArtifactTemplateManager.AttachmentTypes mainType = slots.First(kvp => kvp.Value == maxSlot).Key;
        if (mainType == ArtifactTemplateManager.AttachmentTypes.WEAPONS)
        {
            suit.EquipmentLabel = EquipmentLabels.WPN_SUIT;
        }
        else if (mainType == ArtifactTemplateManager.AttachmentTypes.DEFENSE)
        {
            suit.EquipmentLabel = EquipmentLabels.SHIELD_SUIT;
        }
        else if (mainType == ArtifactTemplateManager.AttachmentTypes.SENSORS)
        {
            suit.EquipmentLabel = EquipmentLabels.SENS_SUIT;
        }
        else if (mainType == ArtifactTemplateManager.AttachmentTypes.TECH)
        {
            suit.EquipmentLabel = EquipmentLabels.TECH_SUIT;
        }
        // For example a DEFENSE-dominant suit at MED becomes "Medium shield suit".
        return SuitPrefixes[mainType][(int)qual.Value] + " " + NumericUtilities.Random(SuitSuffixes[mainType]).ToLower() + " suit";
    }

    /// <summary>
    /// Names a shield or field from its quality, its strongest armour method or non-base effect,
    /// and its range, and sets the passive or active shield label.
    /// </summary>
    public static string GenerateShieldName(ArtifactGameModel shield, Quality? quality, bool isArmourBoost)
    {
        // The artifact's required-slot dictionary is indexed by DEFENSE here.
        int slots = shield.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.DEFENSE];
        int level = 0;
        if (quality.HasValue)
        {
            level = (int)quality.Value;
        }
        else
        {
            level = (int)GetQualityLevel(minMaxShieldSlots, slots);
        }

        string name = ShieldPrefixes[level];
        // When no bonus of the chosen kind exists, the name has only the prefix and the final
        // word.
        if (isArmourBoost)
        {
            IOrderedEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> methods = shield.GetDefensiveDamageMethodBonuses().OrderByDescending(kvp => kvp.Value);
            if (methods.Any())
            {
                name = name + " " + methods.First().Key.ToString().ToLower();
            }
        }
        else
        {
            IOrderedEnumerable<KeyValuePair<ArtifactTemplateManager.DamageEffects, int>> effects = shield.GetDefensiveDamageEffectBonuses()
                .Where(kvp => kvp.Key != ArtifactTemplateManager.DamageEffects.BASE)
                .OrderByDescending(kvp => kvp.Value);
            if (effects.Any())
            {
                name = name + " " + effects.First().Key.ToString().ToLower();
            }
        }

        // A range above 1 gives "field" and the active label; 1 or less gives "shield" and the
        // passive label.
        name = name + " " + (shield.GetRange(true) > 1 ? "field" : "shield");
        if (shield.GetRange(true) > 1)
        {
            shield.EquipmentLabel = EquipmentLabels.ACTIVE_SHIELD;
        }
        else
        {
            shield.EquipmentLabel = EquipmentLabels.PASSIVE_SHIELD;
        }
        return name;
    }

    /// <summary>
    /// Names a sensor or cloak; any detection threshold marks it as a sensor, otherwise it is
    /// treated as a cloak.
    /// </summary>
    public static string GenerateSensorName(ArtifactGameModel sensorOrCloak, Quality? quality)
    {
        int slots = sensorOrCloak.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.SENSORS];
        int level = 0;
        if (quality.HasValue)
        {
            level = (int)quality.Value;
        }
        else
        {
            level = (int)GetQualityLevel(minMaxSensorSlots, slots);
        }

        string name = SensorPrefixes[level];
        // Sensor names use the type with the highest threshold above 5 and throw if none exceeds
        // 5.
        if (sensorOrCloak.GetDetectionThresholds().Any())
        {
            IOrderedEnumerable<KeyValuePair<ArtifactTemplateManager.DetectionTypes, int>> thresholds = sensorOrCloak.GetDetectionThresholds()
                .Where(kvp => kvp.Value > 5)
                .OrderByDescending(kvp => kvp.Value);
            if (thresholds.Any())
            {
                name = name + " " + thresholds.First().Key.ToString().ToLower();
            }
            else
            {
                throw new Exception("Could not generate name for new sensor - no sensor boosts found. ");
            }
            // A range above 2 makes it a scanner, the same test that picks the active label below.
            if (sensorOrCloak.GetRange(true) > 2)
            {
                name += " scanner";
            }
            else
            {
                name += " sensor";
            }
        }
        else
        {
            // Cloaks are named after the type with the most negative stealth value and throw if
            // none is negative.
            IOrderedEnumerable<KeyValuePair<ArtifactTemplateManager.DetectionTypes, int>> stealth = sensorOrCloak.GetStealthProfile()
                .Where(kvp => kvp.Value < 0)
                .OrderBy(kvp => kvp.Value);
            if (stealth.Any())
            {
                name = name + " " + stealth.First().Key.ToString().ToLower();
            }
            else
            {
                throw new Exception("Could not generate name for new cloak - no cloak bonuses found. ");
            }
            name += " cloak";
        }

        if (sensorOrCloak.GetRange(true) > 2)
        {
            sensorOrCloak.EquipmentLabel = EquipmentLabels.ACTIVE_SENSOR;
        }
        else
        {
            sensorOrCloak.EquipmentLabel = EquipmentLabels.PASSIVE_SENSOR;
        }
        return name;
    }
}
