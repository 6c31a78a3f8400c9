/*
 * Keeps a catalogue of artifact, component and consumable templates, along with enum-keyed
 * registries of damage, detection, attachment, body-part and composition definitions. It answers
 * queries that pick artifact templates by what their components offer. Register methods put each
 * template into a set and an id lookup. Most queries walk from each artifact template to its
 * components, then to a per-component map, and keep the artifact when an entry's first value
 * element is positive. Overloads that take an enum look up its definition object in the matching
 * registry, so that registry must be filled before they are called. The Narrow methods draw
 * weighted random picks without repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class ArtifactTemplateManager {
    public enum DamageMethods {
        BALLISTIC, BLAST, BEAM, MELEE
    };

    /// <summary>
    /// The enum-to-definition registries are filled by outside code. Filtered queries index them
    /// with [], so an enum value that has no entry throws KeyNotFoundException. This one is built
    /// with EnumComparer&lt;DamageMethods&gt;.Comparer, while the others use the default comparer.
    /// </summary>
    public Dictionary<DamageMethods, DamageMethod> damageMethods = new Dictionary<DamageMethods, DamageMethod>(EnumComparer<DamageMethods>.Comparer);

    public enum DamageEffects {
        BASE, COLD, HEAT, CYBER, NEURAL, SHOCK, CHEMICAL, SONIC, SPECTRAL
    };

    public Dictionary<DamageEffects, DamageEffect> damageEffects = new Dictionary<DamageEffects, DamageEffect>();

    public enum DamageCriticals {
        SLOW, FLAMING, CONFUSION, STUN, CHAIN, PANIC, PENETRATION, DISSOLVE, KNOCKBACK
    };

    public Dictionary<DamageCriticals, DamageCritical> damageCriticals = new Dictionary<DamageCriticals, DamageCritical>();

    public enum DetectionTypes {
        OPTICAL, THERMAL, SOUND, SCENT, RADIO, SPECTRAL
    };

    public Dictionary<DetectionTypes, DetectionType> detectionTypes = new Dictionary<DetectionTypes, DetectionType>();

    public enum AttachmentTypes {
        WEAPONS, DEFENSE, SENSORS, TECH, NONE
    };

    public Dictionary<AttachmentTypes, AttachmentType> slotTypes = new Dictionary<AttachmentTypes, AttachmentType>();

    public enum BodyParts {
        BODY, ARM, LEG, HAND, FOOT, HEAD, EYE, EAR, WING, SKIN, NOSE, AUGMENT
    }

    public Dictionary<BodyParts, BodyPart> bodyPartTypes = new Dictionary<BodyParts, BodyPart>();
    /// <summary>
    /// This is the second index over the same BodyPart objects as bodyPartTypes, keyed by id
    /// instead of label. RegisterBodyPartType keeps the two indexes in step. The property returns
    /// the live dictionary, so callers can change it directly.
    /// </summary>
    private readonly Dictionary<int, BodyPart> _bodyPartIDLookup = new Dictionary<int, BodyPart>();
    public Dictionary<int, BodyPart> BodyPartIDLookup {
        get { return _bodyPartIDLookup; }
    }

    public enum CompositionTypes { ENDOSKELETAL, EXOSKELETAL, HYDRASTATIC, INVISIBLE, ETHEREAL }
    public Dictionary<CompositionTypes, BodyComposition> bodyCompositionTypes = new Dictionary<CompositionTypes, BodyComposition>();
    private readonly Dictionary<int, BodyComposition> _bodyCompositionIDLookup = new Dictionary<int, BodyComposition>();
    public Dictionary<int, BodyComposition> BodyCompositionIDLookup {
        get { return _bodyCompositionIDLookup; }
    }

    /// <summary>
    /// The set and the id lookup are filled together by RegisterArtifactTemplate. Every query in
    /// this class enumerates the set, not the lookup.
    /// </summary>
    private readonly HashSet<ArtifactTemplate> _artifactTemplates = new HashSet<ArtifactTemplate>();
    public HashSet<ArtifactTemplate> ArtifactTemplates {
        get { return _artifactTemplates; }
    }
    private readonly Dictionary<int, ArtifactTemplate> _artifactTemplateIDLookup = new Dictionary<int, ArtifactTemplate>();
    public Dictionary<int, ArtifactTemplate> ArtifactTemplateIDLookup {
        get { return _artifactTemplateIDLookup; }
    }

    private readonly HashSet<ComponentTemplate> _componentTemplates = new HashSet<ComponentTemplate>();
    public HashSet<ComponentTemplate> ComponentTemplates {
        get { return _componentTemplates; }
    }
    private readonly Dictionary<int, ComponentTemplate> _componentTemplateIDLookup = new Dictionary<int, ComponentTemplate>();
    public Dictionary<int, ComponentTemplate> ComponentTemplateIDLookup {
        get { return _componentTemplateIDLookup; }
    }

    private readonly HashSet<ConsumableTemplate> _consumableTemplates = new HashSet<ConsumableTemplate>();
    public HashSet<ConsumableTemplate> ConsumableTemplates {
        get { return _consumableTemplates; }
    }
    private readonly Dictionary<int, ConsumableTemplate> _consumableTemplateIDLookup = new Dictionary<int, ConsumableTemplate>();
    public Dictionary<int, ConsumableTemplate> ConsumableTemplatesIDLookup {
        get { return _consumableTemplateIDLookup; }
    }

    public void RegisterComponentTemplate(ComponentTemplate template) {
        // Adding a null entry and then assigning means a repeated id overwrites the lookup entry
        // instead of throwing. The lookup holds only the latest template for each id. Nothing here
        // removes an earlier template from the set.
        if(!_componentTemplateIDLookup.ContainsKey(template.id)) _componentTemplateIDLookup.Add(template.id, null);
        _componentTemplateIDLookup[template.id] = template;
        ComponentTemplates.Add(template);
    }

    public void RegisterArtifactTemplate(ArtifactTemplate template) {
        if(!_artifactTemplateIDLookup.ContainsKey(template.id)) _artifactTemplateIDLookup.Add(template.id, null);
        _artifactTemplateIDLookup[template.id] = template;
        ArtifactTemplates.Add(template);
    }

    public void RegisterConsumableType(ConsumableTemplate consumableTemplate) {
        if(!_consumableTemplateIDLookup.ContainsKey(consumableTemplate.id)) _consumableTemplateIDLookup.Add(consumableTemplate.id, null);
        _consumableTemplateIDLookup[consumableTemplate.id] = consumableTemplate;
        ConsumableTemplates.Add(consumableTemplate);
    }

    /// <summary>
    /// Unlike the template registers, these use Add, so a repeated label or id throws
    /// ArgumentException. If the label is new but the id repeats, the label entry is already added
    /// when the throw happens.
    /// </summary>
    public void RegisterBodyPartType(BodyPart bodyPart) {
        bodyPartTypes.Add(bodyPart.label, bodyPart);
        BodyPartIDLookup.Add(bodyPart.id, bodyPart);
    }

    public void RegisterBodyCompositionType(BodyComposition composition) {
        bodyCompositionTypes.Add(composition.type, composition);
        BodyCompositionIDLookup.Add(composition.id, composition);
    }

    /// <summary>
    /// Matches the slot's registered AttachmentType object against each component's provided
    /// attachment points. The artifact is kept when any component lists that type with a positive
    /// first value. Components that list it with 0 do not count.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithSlotProvision(ArtifactTemplateManager.AttachmentTypes slot) {
        return
            (from ArtifactTemplate a in ArtifactTemplates
             from ComponentTemplate c in a.components
             from slots in c.attachmentPointsProvidedMinMax
             where slots.Key == slotTypes[slot] && slots.Value[0] > 0
             select a).ToHashSet();
    }

    /// <summary>
    /// Mirrors templatesWithSlotProvision, but reads attachmentPointsRequiredMinMax, giving
    /// templates whose components need that slot rather than supply it.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithSlotRequirement(ArtifactTemplateManager.AttachmentTypes slot) {
        return
            (from ArtifactTemplate a in ArtifactTemplates
             from ComponentTemplate c in a.components
             from slots in c.attachmentPointsRequiredMinMax
             where slots.Key == slotTypes[slot] && slots.Value[0] > 0
             select a).ToHashSet();
    }

    public List<ArtifactTemplate> templatesOrderedBySlotProvision(ArtifactTemplateManager.AttachmentTypes slot) {
        return templatesOrderedBySlotProvision(ArtifactTemplates, slot);
    }

    /// <summary>
    /// Matches on the key's label instead of the slotTypes registry, so it works without a
    /// registered AttachmentType. This also lets it rank any subset of templates passed in.
    /// </summary>
    public static List<ArtifactTemplate> templatesOrderedBySlotProvision(IEnumerable<ArtifactTemplate> templates, ArtifactTemplateManager.AttachmentTypes slot) {
        var dict = new Dictionary<ArtifactTemplate, int>();
        foreach(var t in templates) {
            // Sums the first value over every component. Example: two components providing WEAPONS
            // with first values 2 and 1 give slotCount 3.
            var slotCount = 0;
            foreach(var c in t.components) {
                foreach(var slots in c.attachmentPointsProvidedMinMax) {
                    if(slots.Key.label == slot) slotCount += slots.Value[0];
                }
            }
            // Templates that total 0 are dropped rather than ranked last.
            if(slotCount > 0) dict.Add(t, slotCount);
        }
        // The ranking runs from highest count to lowest. OrderByDescending is stable, so equal
        // counts keep the dictionary's enumeration order.
        return dict.OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).ToList();
    }

    public enum EquipTypes {
        PRIMARY, SIDE_ARM, PASSIVE, SUIT, STIM
    }

    /// <summary>
    /// A template with several equip types is returned for each type it lists.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithEquipType(ArtifactTemplateManager.EquipTypes eType) {
        return ArtifactTemplates.Where(a => a.equipTypes.Contains(eType)).ToHashSet();

    }

    public Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactTemplate>> templatesSplitByEquipType() {
        // Reads the templates held by the RootTemplateManager singleton's artifacts manager, not
        // this instance's own set. Each template is paired with each of its equip types and then
        // grouped, so one template can appear under several keys. Equip types that no template
        // uses get no key at all.
        return (from ArtifactTemplate t in Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates where t.equipTypes.Count > 0
            from ArtifactTemplateManager.EquipTypes equipType in t.equipTypes
            select new {t, equipType}
            ).GroupBy(a => a.equipType, a => a.t).Select(g => g).ToDictionary(g => g.Key, g => g.ToHashSet());
    }

    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageBonus() {
        // Concat followed by ToHashSet gives the union, so a template with both kinds of bonus
        // appears once.
        return templatesWithOffensiveDamageEffect().Concat(templatesWithOffensiveDamageMethod()).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageEffect() {
        // Any damage effect counts here. The overload below narrows the check to one registered
        // effect.
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.offensiveDamageEffectMinMax
                where bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageEffect(ArtifactTemplateManager.DamageEffects dEffect) {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.offensiveDamageEffectMinMax
                where bonus.Key == damageEffects[dEffect] && bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageMethod() {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.offensiveDamageMethodMinMax
                where bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageMethod(ArtifactTemplateManager.DamageMethods dMethod) {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.offensiveDamageMethodMinMax
                where bonus.Key == damageMethods[dMethod] && bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageBonus() {
        // Defensive counterpart of templatesWithOffensiveDamageBonus: the union of templates with
        // a positive defensive effect or a positive defensive method.
        return templatesWithDefensiveDamageEffect().Concat(templatesWithDefensiveDamageMethod()).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageEffect() {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.defensiveDamageEffectMinMax
                where bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageEffect(ArtifactTemplateManager.DamageEffects dEffect) {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.defensiveDamageEffectMinMax
                where bonus.Key == damageEffects[dEffect] && bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageMethod() {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.defensiveDamageMethodMinMax
                where bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageMethod(ArtifactTemplateManager.DamageMethods dMethod) {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.defensiveDamageMethodMinMax
                where bonus.Key == damageMethods[dMethod] && bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDetectionBonus() {
        // Any detection type with a positive first value qualifies. Stealth uses the same
        // DetectionTypes registry further down.
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.detectionTypeMinMax
                where bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDetectionBonus(ArtifactTemplateManager.DetectionTypes dType) {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.detectionTypeMinMax
                where bonus.Key == detectionTypes[dType] && bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithStealthBonus() {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.stealthTypeMinMax
                where bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithStealthBonus(ArtifactTemplateManager.DetectionTypes dType) {
        // Stealth entries are keyed by DetectionType objects, so the detectionTypes registry must
        // hold dType or this throws.
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.stealthTypeMinMax
                where bonus.Key == detectionTypes[dType] && bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public enum FurnitureProfiles {
        FULL, HALF_CENTRE, QUARTER_CENTRE, HALF_SIDE, QUARTER_SIDE, DOOR, NONE, UNASSIGNED
    }

    public HashSet<ArtifactTemplate> templatesWithFurnitureProperties() {
        // A positive furnitureHeight on any component marks the whole artifact as furniture. The
        // furniture-based queries below start from this set.
        return (from ArtifactTemplate a in ArtifactTemplates
            from c in a.components
            where c.furnitureHeight > 0
            select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithStartMarkerProperties() {
        return (from ArtifactTemplate a in ArtifactTemplates
                from c in a.components
                where c.isStartMarker
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithFurnitureAndCombatProperties() {
        // Keeps furniture templates that also carry a positive offensive damage method. A positive
        // offensive damage effect alone does not qualify.
        return templatesWithFurnitureProperties().Intersect(templatesWithOffensiveDamageMethod()).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithDoorProperties() {
        return (from ArtifactTemplate a in ArtifactTemplates
            from c in a.components
            where c.furnitureProfile == ArtifactTemplateManager.FurnitureProfiles.DOOR
            select a).ToHashSet();
    }
    public HashSet<ArtifactTemplate> templatesWithPowerControlProperties() {
        // Filters only furniture templates. The BOOST_POWER component does not have to be the same
        // component that has the furniture height.
        return (from ArtifactTemplate a in templatesWithFurnitureProperties()
                from c in a.components
                where c.hackableOptions.Contains(HackableStates.BOOST_POWER)
                select a).ToHashSet();
    }
    public HashSet<ArtifactTemplate> templatesWithControllerProperties() {
        return (from ArtifactTemplate a in templatesWithFurnitureProperties()
                from c in a.components
                where c.controllerPower > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithSpawnerProperties() {
        return (from ArtifactTemplate a in templatesWithFurnitureProperties()
                from c in a.components
                where c.spawnPower > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithLayoutZone(PlacesTemplateManager.PartitionZones zone) {
        // Unlike the component-based queries, this checks the artifact template's own zones list.
        // Templates that are not furniture are excluded first.
        return templatesWithFurnitureProperties().Where(t => t.zones.Any(z => zone == z.zoneType)).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithContainerProperties() {
        return (from ArtifactTemplate a in ArtifactTemplates
             from c in a.components
             where c.storageProvided > 0
             select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithStimulantProperties() {
        return (from ArtifactTemplate a in ArtifactTemplates
                from c in a.components
                where c.stimulants.Count > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesWithActionBonus(Action action) {
        return (from ArtifactTemplate a in ArtifactTemplates
                from ComponentTemplate c in a.components
                from bonus in c.actionMinMax
                where bonus.Key == action && bonus.Value[0] > 0
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesOfBodyPart(BodyParts part) {
        // Templates with no body-part category are skipped, so the label is never read from a
        // null.
        return ArtifactTemplates.Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == part).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesOfBodyComposition(CompositionTypes composition) {
        return (from ArtifactTemplate a in ArtifactTemplates
                from BodyComposition c in a.bodyCompositionCategory
                where c.type == composition
                select a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesOfAllBodyParts() {
        return ArtifactTemplates.Where(a => a.bodyPartCategory != null).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesOfCorpses() {
        // Count(...) > 0 is true when at least one component is flagged, so one corpse component
        // is enough.
        return ArtifactTemplates.Where(a => a.components.Count(c => c.isCorpse) > 0).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesOfCrewLogs() {
        return ArtifactTemplates.Where(a => a.components.Count(c => c.isCrewLog) > 0).ToHashSet();
    }

    public List<ArtifactTemplate> templatesSortedByMaxSlot(ArtifactTemplateManager.AttachmentTypes slotType, int minSlots, int maxSlots) {
        List<Tuple<ArtifactTemplate, int>> sortedTemplates = new List<Tuple<ArtifactTemplate, int>>();
        // Every candidate already provides the slot, so the per-type totals below are never empty
        // and First() always has an element. Shuffling first randomises the final order among
        // templates with equal counts, because the later sort is stable.
        foreach(var t in templatesWithSlotProvision(slotType).Shuffle()) {
            // Sums the first value per attachment type across all components, then takes the type
            // with the largest total. Example: WEAPONS 3 and SENSORS 4 give SENSORS 4.
            var maxSlot = 
                t.components.SelectMany(c => c.attachmentPointsProvidedMinMax)
                .GroupBy(kvp => kvp.Key, kvp => kvp)
                .Select(g => new KeyValuePair<ArtifactTemplateManager.AttachmentTypes, int>(g.Key.label,g.Sum(v => v.Value[0])))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                .OrderByDescending(kvp => kvp.Value)
                .ToList().First();
            // A template is kept only when the requested slot is its dominant type and its total
            // lies within minSlots..maxSlots inclusive. In the example above the template is
            // rejected for WEAPONS even though it provides 3.
            if(maxSlot.Key == slotType && maxSlot.Value >= minSlots && maxSlot.Value <= maxSlots) sortedTemplates.Add(Tuple.New(t, maxSlot.Value));
        }
        return sortedTemplates.OrderByDescending(s => s.Second).Select(s => s.First).ToList();
    }

    /// <summary>
    /// Builds one line per template from its name, id, equip types and component names, then writes
    /// the whole block in a single Debug.Log call.
    /// </summary>
    public void OutputStatus() {
        var sb = new StringBuilder();
        sb.AppendLine("== ArtifactTemplateManager ==");
        foreach(var a in ArtifactTemplates) {
            sb.AppendLine(a.name+" "+a.id+" ("+StringUtilities.JoinAsString(a.equipTypes, ", ", true)+") : " + StringUtilities.JoinAsString(a.components.Select(c => c.name), " +", true));
        }
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Draws up to max distinct templates, each by weight from those not yet chosen. The result
    /// maps each pick to its original weight. A max of 0 or less returns an empty dictionary.
    /// </summary>
    public Dictionary<ArtifactTemplate, int> NarrowArtifactTemplates(Dictionary<ArtifactTemplate, int> artifactsAndWeights, int max = 1) {
        var narrowedArtifacts = new Dictionary<ArtifactTemplate, int>();
        for(int i = 0; i < max; i++) {
            // This is re-evaluated on each pass, so earlier picks are excluded. Example: three
            // entries with max 5 return all three, and the loop ends on the fourth pass.
            var remainingArtifacts = artifactsAndWeights.Where(kvp => !narrowedArtifacts.ContainsKey(kvp.Key));
            if(remainingArtifacts.Count() == 0) break;
            var artifact = remainingArtifacts.RandomElementByWeight(kvp => kvp.Value);
            narrowedArtifacts[artifact.Key] = artifact.Value;
        }
        return narrowedArtifacts;
    }

    /// <summary>
    /// Keeps only entries whose bodyPartCategory equals bodyPart, then draws up to maxPerCategory
    /// of them. A null bodyPart selects templates that have no category.
    /// </summary>
    public Dictionary<ArtifactTemplate, int> NarrowArtifactTemplates(Dictionary<ArtifactTemplate, int> artifactsAndWeights, BodyPart bodyPart, int maxPerCategory = 1) {
        return NarrowArtifactTemplates(
            artifactsAndWeights.Where(kvp => kvp.Key.bodyPartCategory == bodyPart).ToDictionary(key => key.Key, val => val.Value),
            maxPerCategory
            );
    }

    /// <summary>
    /// Same weighted draw without repeats as NarrowArtifactTemplates, but for any key type. toCount
    /// caps the result size, and the draw stops early once every key is taken.
    /// </summary>
    public Dictionary<T, int> NarrowPreferences<T>(Dictionary<T, int> preferences, int toCount) {
        var narrowedPrefs = new Dictionary<T, int>();
        for(int i = 0; i < toCount; i++) {
            var remainingPrefs = preferences.Where(kvp => !narrowedPrefs.ContainsKey(kvp.Key));
            if(remainingPrefs.Count() == 0) break;
            var artifact = remainingPrefs.RandomElementByWeight(kvp => kvp.Value);
            narrowedPrefs[artifact.Key] = artifact.Value;
        }
        return narrowedPrefs;
    }
}
