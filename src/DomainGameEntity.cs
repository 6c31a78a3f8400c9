/*
 * Builds and holds the game's single domain. On a new game it picks a domain template, evolves the
 * deadnaut, host and enemy agent templates, and derives extra enemy morphologies from the evolved
 * enemy. It then creates one sector with its locations and hands off to the campaign manager. On
 * load it rebuilds sector and location entities from a saved model after checking their counts. A
 * static current-domain reference, set in OnAwake, backs a string key/value store of session state
 * that the static accessors read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Only one instance may exist: OnAwake throws if the static reference is already set, and
/// UnloadDomain clears it so another domain can wake. GenerateDomain and LoadDomain both attach a
/// DomainGameModel through AssignModel, and the getters below read it back through GetGameModel.
/// </summary>
public class DomainGameEntity : GameEntity
{
    /// <summary>
    /// Static handle to the live domain. OnAwake sets it, or CurrentDomain fills it lazily, and
    /// UnloadDomain clears it to null. Every static game-state accessor goes through it and quietly
    /// does nothing useful when it is null.
    /// </summary>
    private static DomainGameEntity currentDomain;
    /// <summary>
    /// Built lazily by the Sectors getter on first read. Nothing in this class resets it, so the
    /// array reflects the sector entities that existed at that first read.
    /// </summary>
    private SectorGameEntity[] cachedSectors = null;
    /// <summary>
    /// The ordinal comparer matches keys by exact characters, so "Key" and "key" are separate
    /// entries. On load it is filled from the saved misc session data, and outside this class it is
    /// reached only through the static accessors.
    /// </summary>
    private Dictionary<string, string> gameStateData = new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>
    /// Feature changes a morphology can receive. TryMatchFeatureChange marks which ones apply to a
    /// template, and DoFeatureChange maps each to a mutator; NONE and RANGE_ATTACK map to no change
    /// at all.
    /// </summary>
    enum FeatureChange
    {
        NONE,
        STEALTH,
        DETECTION,
        MOTILITY,
        ARMOUR,
        RESISTANCE,
        MELEE_ATTACK,
        RANGE_ATTACK,
        GROW,
        SHRINK
    }

    /// <summary>
    /// Both properties read through the attached model, so they need GenerateDomain or LoadDomain
    /// to have assigned a DomainGameModel first.
    /// </summary>
    public Campaign CurrentCampaign
    {
        get
        {
            return GetGameModel<DomainGameModel>().CurrentCampaign;
        }
    }

    public KnowledgeManager KnowledgeManager
    {
        get
        {
            return GetGameModel<DomainGameModel>().KnowledgeManager;
        }
    }

    /// <summary>
    /// Order matters. The model is assigned before EvolveAgentsForThisDomain and
    /// GenerateCampaignTemplate, which read it through GetGameModel. Sectors and locations are
    /// created before FinaliseCampaignGeneration, which places loot in those locations.
    /// </summary>
    public void GenerateDomain()
	{
        DomainTemplate template = NumericUtilities.Random(RootTemplateManager.Instance.places.Domains);
        DomainGameModel domainModel = new DomainGameModel();
        domainModel.FromTemplate(template);
        AssignModel(domainModel);
        EvolveAgentsForThisDomain();
        CampaignTemplate selectedCampaign;
        GenerateCampaignTemplate(domainModel, out selectedCampaign);
        DebugManager.LevelStart levelStart = DebugManager.Instance.MiscDebugOptions.LevelStart;
        
        // A FULL debug start builds two locations and passes no single-level start to the campaign
        // manager. Any other setting builds one location and passes that enum value, cast to int,
        // as singleLevelStart.
        if (levelStart == DebugManager.LevelStart.FULL)
        {
            GenerateSectors(2, domainModel, template, selectedCampaign);
            FinaliseCampaignGeneration(domainModel, selectedCampaign);
        }
        else
        {
            GenerateSectors(1, domainModel, template, selectedCampaign);
            FinaliseCampaignGeneration(domainModel, selectedCampaign, (int)levelStart);
        }
	}

    /// <summary>
    /// Takes the saved model from RootTemplateManager and checks its shape before creating any
    /// entities. It needs a campaign, exactly four non-null missions, a knowledge manager, exactly
    /// one sector, four locations and five distinct deadnauts, and each failure throws with its own
    /// message. Only after every check passes are sector and location entities spawned, and then
    /// session data and location hull snapshots are restored. The model is already attached when a
    /// check throws.
    /// </summary>
    public void LoadDomain()
    {
        DomainGameModel domainModel = RootTemplateManager.Instance.Load();
        AssignModel(domainModel);

        Campaign campaign = domainModel.CurrentCampaign;

        if (campaign == null)
        {
            throw new Exception("Could not load campaign");
        }

        // The Any test means a list of exactly four that contains a null still fails.
        if (campaign.Missions.Count != 4 || campaign.Missions.Any(m => m == null))
        {
            throw new Exception("Could not load four missions");
        }

        if (domainModel.KnowledgeManager == null)
        {
            throw new Exception("Could not load knowledge manager");
        }

        if (domainModel.sectors.Count != 1)
        {
            throw new Exception("Could not load the sector");
        }

        // Counts locations across all sectors; combined with the one-sector check above, that
        // single sector must hold four.
        if (domainModel.sectors.SelectMany(s => s.locations).Count() != 4)
        {
            throw new Exception("Could not load 4 locations");
        }

        // Deadnauts are collected into a HashSet, so a model listed more than once counts once.
        // For example, five entries with one repeated give a count of four and throw.
        HashSet<AgentGameModel> deadnauts = domainModel.sectors.SelectMany(s => s.AllDeadnauts).ToHashSet();

        if (deadnauts.Count != 5)
        {
            throw new Exception("Could not load 5 living or dead deadnauts");
        }

        foreach (SectorGameModel sectorModel in domainModel.sectors)
        {
            // Each saved sector and location model is wrapped in a new entity at the origin under
            // this transform. Each location is linked to its sector entity and flagged with
            // locationGenerated instead of having content created here.
            SectorGameEntity sectorEntity = EntityManager.GetNewGameEntityForWorld<SectorGameEntity>(transform, Vector3.zero, sectorModel);

            foreach (LocationGameModel locationModel in sectorModel.locations)
            {
                LocationGameEntity locationEntity = EntityManager.GetNewGameEntityForWorld<LocationGameEntity>(transform, Vector3.zero, locationModel);
                locationEntity.SetParentSector(sectorEntity);
                locationEntity.locationGenerated = true;
            }
        }

        // SetAllGameStateData works through CurrentDomain; if that resolves to null, the loaded
        // session data is dropped without an error.
        SetAllGameStateData(RootTemplateManager.Instance.LoadMiscSessionData());
        LocationUserInterfaceObject.LoadLocationHullSnapshotsFromDomain();
    }

    /// <summary>
    /// Maps each debug campaign config to one named campaign template and selects one of them. It
    /// then draws a base enemy by weight from that campaign and evolves it. The evolved enemy
    /// becomes both FinalEnemyTemplate and the TYPE_A entry of EnemyTypes. GenerateMorphologies
    /// then supplies the remaining variants, each stored under its own Morphology.
    /// </summary>
    private void GenerateCampaignTemplate(DomainGameModel model, out CampaignTemplate campaignTemplate)
    {
        CampaignTemplateManager CampaignManager = RootTemplateManager.Instance.campaigns;

        Dictionary<DebugManager.CampaignConfigs, CampaignTemplate> campaignConfigs = new Dictionary<DebugManager.CampaignConfigs, CampaignTemplate>();
        campaignConfigs.Add(DebugManager.CampaignConfigs.DISEASED, CampaignManager.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.TRANSCENDENCE, "eugenics"));
        campaignConfigs.Add(DebugManager.CampaignConfigs.ENHANCED, CampaignManager.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.TRANSCENDENCE, "genetic"));
        campaignConfigs.Add(DebugManager.CampaignConfigs.HORROR, CampaignManager.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.MANHATTAN, "harness"));
        campaignConfigs.Add(DebugManager.CampaignConfigs.PORTAL, CampaignManager.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.PORTAL, "wormhole"));
        campaignConfigs.Add(DebugManager.CampaignConfigs.SPECTRE, CampaignManager.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.KILLEDTHECAT, "graverobbers"));

        // Only RANDOM, or a missing DebugManager, gives a uniform pick over the five templates.
        // Any other config must be one of the five keys added above, or the dictionary indexer
        // throws KeyNotFoundException.
        if (DebugManager.Instance == null || DebugManager.Instance.MiscDebugOptions.CampaignConfig == DebugManager.CampaignConfigs.RANDOM)

        {
            campaignTemplate = NumericUtilities.Random(campaignConfigs.Values);
        }
        else
        {
            campaignTemplate = campaignConfigs[DebugManager.Instance.MiscDebugOptions.CampaignConfig];
        }

        AgentTemplate baseEnemy = NumericUtilities.RandomElementByWeight(campaignTemplate.enemyTypesByWeight, kvp => kvp.Value).Key;

        if (campaignTemplate.enemyTypesByWeight.Count == 0)
        {
            throw new Exception("Could not any enemy templates for campaign: " + campaignTemplate.CampaignTemplateName);
        }

        // EvolveEnemy rejects HOST and DEADNAUT base types, so a campaign whose weighted list
        // yields one of those throws here.
        model.FinalEnemyTemplate = EvolveEnemy(baseEnemy);
        model.EnemyTypes.Add(AgentTemplate.Morphologies.TYPE_A, model.FinalEnemyTemplate);

        // Variants are derived from the TYPE_A entry just added and keyed by their own Morphology
        // value, so each returned template needs a morphology other than TYPE_A.
        List<AgentTemplate> enemyVariants = GenerateMorphologies(model.EnemyTypes[AgentTemplate.Morphologies.TYPE_A]);
        foreach (AgentTemplate mTemplate in enemyVariants)
        {
            model.EnemyTypes.Add(mTemplate.Morphology, mTemplate);
        }
    }

    /// <summary>
    /// Creates exactly one sector entity regardless of the domain template. Its sector template is
    /// drawn by weight from the domain's sector weights and generated for the chosen campaign. The
    /// sector's model is registered on the domain model before the sector is asked to create
    /// locationsToCreate locations, indexed from 0.
    /// </summary>
    private void GenerateSectors(int locationsToCreate, DomainGameModel model, DomainTemplate domainTemplate, CampaignTemplate campaignTemplate)
    {
        // By default, there will be only a single sector.
        SectorGameEntity finalParentSector = EntityManager.GetNewGameEntityForWorld<SectorGameEntity>(transform, Vector3.zero);

        SectorTemplate templateForThisSector = NumericUtilities.RandomElementByWeight(domainTemplate.DomainSectorWeights, kvp => kvp.Value).Key;
        finalParentSector.GenerateSector(templateForThisSector, campaignTemplate);

        model.sectors.Add(finalParentSector.GetGameModel<SectorGameModel>());

        for (int i = 0; i < locationsToCreate; i++)
        {
            finalParentSector.CreateLocationInSector(i);
        }
    }

    /// <summary>
    /// Runs only after sectors and locations exist. The campaign manager builds the campaign from
    /// the whole model, then loot is placed in every location of every sector. singleLevelStart
    /// stays null for a full run.
    /// </summary>
    private void FinaliseCampaignGeneration(DomainGameModel model, CampaignTemplate campaignTemplate, int? singleLevelStart = null)
    {
        CampaignTemplateManager CampaignManager = RootTemplateManager.Instance.campaigns;
        model.CurrentCampaign = CampaignManager.GenerateNewCampaign(model, campaignTemplate, singleLevelStart);

        foreach (LocationGameModel location in model.sectors.SelectMany(s => s.locations))
        {
            LocationBuilder.FurnitureGenerator.PlaceLoot(location);
        }
    }

    public AgentTemplate GetDeadnautTemplate()
    {
        DomainGameModel model = GetGameModel<DomainGameModel>();
        return model.FinalDeadnautTemplate;
    }

    /// <summary>
    /// Returns null rather than throwing when no enemy of that morphology has been stored, for
    /// example before GenerateCampaignTemplate has run.
    /// </summary>
    public AgentTemplate GetEnemyTemplate(AgentTemplate.Morphologies morphology)
    {
        DomainGameModel model = GetGameModel<DomainGameModel>();

        if (!model.EnemyTypes.TryGetValue(morphology, out var enemyTemplate))
        {
            return null;
        }

        return enemyTemplate;
    }

    public AgentTemplate GetHostTemplate()
    {
        DomainGameModel model = GetGameModel<DomainGameModel>();
        return model.FinalHostTemplate;
    }

    /// <summary>
    /// Evolves the global deadnaut template and one HOST base template and stores both on the
    /// model. EvolveAgent also registers each with the model by default. A DomainGameModel must
    /// already be attached.
    /// </summary>
    public void EvolveAgentsForThisDomain()
	{
		DomainGameModel model = GetGameModel<DomainGameModel> ();
		AgentTemplate deadnautTemplate = RootTemplateManager.Instance.agents.DeadnautTemplate;
		model.FinalDeadnautTemplate = EvolveAgent(deadnautTemplate);

		// The host base is drawn uniformly from every base template of the HOST class, so
		// EvolveHost's class check passes for it.
		AgentTemplate hostTemplate = NumericUtilities.Random(RootTemplateManager.Instance.agents.GetBaseAgentTemplatesOfClass(AgentTemplate.AgentClasses.HOST));
		AgentTemplate finalCallisto = EvolveHost(hostTemplate);
		model.FinalHostTemplate = finalCallisto;
	}

    /// <summary>
    /// Evolve a standard agent template, for the sake of a campaign only, and for use as a boss agent
    /// </summary>
    public void EvolveAndRegisterEnemy(AgentTemplate baseTemplate)
    {
        // Replaces only FinalEnemyTemplate; EnemyTypes and its morphology entries stay as they
        // were.
        GetGameModel<DomainGameModel>().FinalEnemyTemplate = EvolveEnemy(baseTemplate);
    }

    private AgentTemplate EvolveHost(AgentTemplate baseTemplate)
    {
        // Only HOST base types pass. EvolveAgent then takes its host branch, which builds a name
        // and history text from culture aspects.
        if (baseTemplate.baseAgentType != AgentTemplate.AgentClasses.HOST)
        {
            throw new Exception("Cannot create host variant; base template is not a HOST class");
        }

        return EvolveAgent(baseTemplate);
    }

    private AgentTemplate EvolveEnemy(AgentTemplate baseTemplate)
    {
        // Rejects exactly the HOST and DEADNAUT classes; every other base class, MUTANT included,
        // is accepted.
        if (baseTemplate.baseAgentType == AgentTemplate.AgentClasses.HOST || baseTemplate.baseAgentType == AgentTemplate.AgentClasses.DEADNAUT)
        {
            throw new Exception("Cannot create enemy variant; base template is not an ENEMY class");
        }
            
        return EvolveAgent(baseTemplate);
    }

    /// <summary>
    /// Builds a new template from baseTemplate in stages. It copies shared fields, resolves
    /// attribute, culture and characteristic biases, and picks one entry each from the damage,
    /// motility, body composition and size weight tables. It then fixes body part counts, narrows
    /// body-part artifacts to the chosen composition, generates names when the base has none, and
    /// writes a name and description by class. It throws when motility, composition, size or the
    /// narrowed body parts come back empty. Registration on the model happens only at the end.
    /// </summary>
    public AgentTemplate EvolveAgent(AgentTemplate baseTemplate, bool registerTemplate = true, AgentTemplate.Morphologies? morphologyToAssign = null)
    {
        //Populate an agent template with traits and skin;
		
        AgentTemplate newAgentTemplate = new AgentTemplate();

        // ParentTemplate always points at the root base. Evolving an already evolved template, as
        // GenerateMorphologies does for types B to D, keeps the original parent instead of
        // chaining.
        newAgentTemplate.ParentTemplate = baseTemplate.ParentTemplate ?? baseTemplate;
        newAgentTemplate.baseAgentType = baseTemplate.baseAgentType;
        newAgentTemplate.baseVariantType = baseTemplate.baseVariantType;
        // These fields are plain assignments from the base, while AltDisplayNames alone is copied
        // into a new list with ToList.
        newAgentTemplate.genderWeights = baseTemplate.genderWeights;
        newAgentTemplate.id = baseTemplate.id;
        newAgentTemplate.maxVAWGAllocation = baseTemplate.maxVAWGAllocation;
        newAgentTemplate.MinMaxAttributes = baseTemplate.MinMaxAttributes;
        newAgentTemplate.activeActions = baseTemplate.activeActions;
        newAgentTemplate.passiveActions = baseTemplate.passiveActions;
        newAgentTemplate.canWieldArtifacts = baseTemplate.canWieldArtifacts;
        newAgentTemplate.canWearSuit = baseTemplate.canWearSuit;
        // Defaults to TYPE_A when no morphology is passed, which is how the base enemy, host and
        // deadnaut are created.
        newAgentTemplate.Morphology = morphologyToAssign.HasValue ? morphologyToAssign.Value : AgentTemplate.Morphologies.TYPE_A;
        newAgentTemplate.AltDisplayNames = baseTemplate.AltDisplayNames.ToList();
        newAgentTemplate.SetDisplayName(baseTemplate.DisplayName);

        // Attribute template weights randomly adjust as a bonus or penalty, or not at all
        foreach (var attributeBias in baseTemplate.AttributeBiases)
        {
            // For attributes, GENERATE resolves to HIGH or LOW on a coin flip; the integer
            // Range(0, 2) excludes its upper bound, so it yields 0 or 1. ANY, HIGH and LOW are
            // copied unchanged. Any other value, NONE included, is written as NONE.
            if (attributeBias.Value == AgentTemplate.Biases.GENERATE)
            {
                //50/50 chance of trade-off
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    newAgentTemplate.AttributeBiases[attributeBias.Key] = AgentTemplate.Biases.HIGH;
                }
                else
                {
                    newAgentTemplate.AttributeBiases[attributeBias.Key] = AgentTemplate.Biases.LOW;
                }
            }
            else if (attributeBias.Value == AgentTemplate.Biases.ANY)
            {
                newAgentTemplate.AttributeBiases[attributeBias.Key] = attributeBias.Value;
            }
            else if (attributeBias.Value == AgentTemplate.Biases.HIGH) //nochange
            {
                newAgentTemplate.AttributeBiases[attributeBias.Key] = attributeBias.Value;
            }
            else if (attributeBias.Value == AgentTemplate.Biases.LOW) //nochange
            {
                newAgentTemplate.AttributeBiases[attributeBias.Key] = attributeBias.Value;
            }
            else //removal
            {
                newAgentTemplate.AttributeBiases[attributeBias.Key] = AgentTemplate.Biases.NONE;
            }
        }

        // Culture dimension biases randomly adjust as a bonus or penalty, or not at all
        foreach (var cultureBias in baseTemplate.cultureBiases)
        {
            // Unlike attributes, culture biases have no HIGH or LOW branch. A base HIGH or LOW
            // falls to the final else and becomes NONE, so only GENERATE results and ANY survive
            // into the new template.
            if (cultureBias.Value == AgentTemplate.Biases.GENERATE)
            {
                //50/50 chance of trade-off
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    newAgentTemplate.cultureBiases[cultureBias.Key] = AgentTemplate.Biases.HIGH;
                }
                else
                {
                    newAgentTemplate.cultureBiases[cultureBias.Key] = AgentTemplate.Biases.LOW;
                }
            }
            else if (cultureBias.Value == AgentTemplate.Biases.ANY)
            {
                newAgentTemplate.cultureBiases[cultureBias.Key] = cultureBias.Value;
            }
            else //removal
            {
                newAgentTemplate.cultureBiases[cultureBias.Key] = AgentTemplate.Biases.NONE;
            }
        }

        //Check if any culture dimensions are specified and go to shuffle first 2
        //IE - If this template contains one or more high biases towards specific culture dimensions like Empathic or Fearful,
        //distill these down to the first two other dimensions that match that bias and then generate a chatterbox based off those items.
        //Could be any combination, but only the first two items will be used for now.

        IEnumerable<KeyValuePair<CultureDimension, AgentTemplate.Biases>> diBiases = newAgentTemplate.cultureBiases.Shuffle().Where(kvp => kvp.Value == AgentTemplate.Biases.HIGH || kvp.Value == AgentTemplate.Biases.LOW);
        // The shuffled HIGH or LOW culture biases are joined with the global culture dimension
        // list, and each matching dimension contributes its highAspect or lowAspect. The list
        // therefore follows the shuffled order. With fewer than two resolved dimensions, both
        // defining aspects stay unset.
        List<CultureAspect> definingAspects = diBiases.SelectMany(kvp => RootTemplateManager.Instance.cultures.dimensions, (kvp, dim) => new { kvp, dim }).Where(a => a.dim == a.kvp.Key).Select(a => a.kvp.Value == AgentTemplate.Biases.HIGH ? a.dim.highAspect : a.dim.lowAspect).ToList();

        // Primary and secondary are the first two shuffled aspects. For example, HIGH on one
        // dimension and LOW on another gives the first dimension's highAspect and the second's
        // lowAspect, in random order.
        if(definingAspects.Count() >= 2){
            newAgentTemplate.DefiningCultureAspectPrimary = definingAspects.ElementAt(0);
            newAgentTemplate.DefiningCultureAspectSecondary = definingAspects.ElementAt(1);
        }

        // Characteristic dimensions randomly adjust as a bonus or penalty, or not at all
        foreach (var characteristicBias in baseTemplate.characteristicBiases)
        {
            // Characteristics follow the attribute rules: GENERATE becomes HIGH or LOW on a coin
            // flip, HIGH, LOW and ANY are kept, and anything else becomes NONE.
            if (characteristicBias.Value == AgentTemplate.Biases.GENERATE)
            {
                //50/50 chance of trade-off
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    newAgentTemplate.characteristicBiases[characteristicBias.Key] = AgentTemplate.Biases.HIGH;
                }
                else
                {
                    newAgentTemplate.characteristicBiases[characteristicBias.Key] = AgentTemplate.Biases.LOW;
                }
            }
            else if (characteristicBias.Value == AgentTemplate.Biases.HIGH) //nochange
            {
                newAgentTemplate.characteristicBiases[characteristicBias.Key] = characteristicBias.Value;
            }
            else if (characteristicBias.Value == AgentTemplate.Biases.LOW) //nochange
            {
                newAgentTemplate.characteristicBiases[characteristicBias.Key] = characteristicBias.Value;
            }
            else if (characteristicBias.Value == AgentTemplate.Biases.ANY) 
            {
                newAgentTemplate.characteristicBiases[characteristicBias.Key] = characteristicBias.Value;
            }
            else //removal
            {
                newAgentTemplate.characteristicBiases[characteristicBias.Key] = AgentTemplate.Biases.NONE;
            }
        }

        // Each of the four damage weight tables contributes one entry picked by weight, and a pick
        // with a null key is skipped instead of throwing.
        var effect = NumericUtilities.RandomElementByWeight(baseTemplate.damageEffectOffenseWeights, kvp => kvp.Value);
        if (effect.Key != null)
        {
            newAgentTemplate.damageEffectOffenseWeights[effect.Key] = effect.Value;
        }

        var defenseEffect = NumericUtilities.RandomElementByWeight(baseTemplate.damageEffectDefenseWeights, kvp => kvp.Value);
        if (defenseEffect.Key != null)
        {
            newAgentTemplate.damageEffectDefenseWeights[defenseEffect.Key] = defenseEffect.Value;
        }

        var method = NumericUtilities.RandomElementByWeight(baseTemplate.damageMethodOffenseWeights, kvp => kvp.Value);
        if (method.Key != null)
        {
            newAgentTemplate.damageMethodOffenseWeights[method.Key] = method.Value;
        }

        var defenseMethod = NumericUtilities.RandomElementByWeight(baseTemplate.damageMethodDefenseWeights, kvp => kvp.Value);
        if (defenseMethod.Key != null)
        {
            newAgentTemplate.damageMethodDefenseWeights[defenseMethod.Key] = defenseMethod.Value;
        }

        // Unlike the damage tables, motility, body composition and body size are mandatory: a null
        // key throws. The messages for the first two name the base template.
        var motility = NumericUtilities.RandomElementByWeight(baseTemplate.motilityWeights, kvp => kvp.Value);
        if (motility.Key == null)
        {
            throw new Exception("Cannot create agent template without motility: " + baseTemplate.name);
        }
        else
        {
            newAgentTemplate.motilityWeights[motility.Key] = motility.Value;
        }

        var bodyComposition = NumericUtilities.RandomElementByWeight(baseTemplate.bodyCompositionWeights, comp => comp.Value);
        if (bodyComposition.Key == null)
        {
            throw new Exception("Cannot create agent template without body composition: " + baseTemplate.name);
        }
        else
        {
            newAgentTemplate.bodyCompositionWeights[bodyComposition.Key] = bodyComposition.Value;
        }

        var bodySize = NumericUtilities.RandomElementByWeight(baseTemplate.bodySizeWeights, size => size.Value);
        if (bodySize.Key == null)
        {
            throw new Exception("Cannot create agent template without body size");
        }
        else
        {
            newAgentTemplate.bodySizeWeights[bodySize.Key] = bodySize.Value;
        }

        // Parts split into main parts and HAND/FOOT extension parts. Extensions are resolved
        // afterwards from their primaryAttachment, so that attachment must already have a count in
        // the new template, which it gets by being a main part.
        var mainParts = baseTemplate.bodyPartsMinMax.Where(kvp => kvp.Key.label != ArtifactTemplateManager.BodyParts.HAND && kvp.Key.label != ArtifactTemplateManager.BodyParts.FOOT);
        var extParts = baseTemplate.bodyPartsMinMax.Where(kvp => !mainParts.Contains(kvp));

        foreach (var part in mainParts)
        {
            int min = part.Value[0];
            int max = part.Value[1];
            // Integer Range excludes its upper bound, hence max + 1 so that max itself can be
            // rolled.
            int q = UnityEngine.Random.Range(min, max + 1);
            // A symmetric part gets an even count: an odd roll is bumped up by one, then dropped
            // by two if that passes max. For example, with min 1 and max 3, a roll of 1 becomes 2,
            // and a roll of 3 becomes 4 and then 2. A zero roll stays zero.
            if (baseTemplate.bodyPartSymmetry[part.Key] && q > 0 && (q % 2 != 0)) //if it's divisible by two, it must always have a certain number - we never have odd-numbered pairs of part types
            {
                q += 1;
                if (q > max)
                {
                    q -= 2;
                }
            }

            // The rolled count is stored as both min and max, collapsing the range to a single
            // value.
            newAgentTemplate.bodyPartsMinMax[part.Key] = new int[] { q, q };
            newAgentTemplate.bodyPartSymmetry[part.Key] = baseTemplate.bodyPartSymmetry[part.Key];
        }

        foreach (var hP in extParts)
        {
            // Hands and feet take the count array and symmetry flag already chosen for their
            // primary attachment.
            newAgentTemplate.bodyPartsMinMax[hP.Key] = newAgentTemplate.bodyPartsMinMax[hP.Key.primaryAttachment];
            newAgentTemplate.bodyPartSymmetry[hP.Key] = newAgentTemplate.bodyPartSymmetry[hP.Key.primaryAttachment];
        }

        //Note using a key/val dict because i need to store the weight/value vs the total weighting
        Dictionary<ArtifactTemplate, int> chosenArtTemps = new Dictionary<ArtifactTemplate, int>();

        // Only body-part preferences whose composition categories include the chosen body
        // composition are kept. NarrowArtifactTemplates is then called for each part key with a
        // count of 1, and the results are merged.
        var bodyPreference = baseTemplate.bodyPartTemplatePreferences.Where(kvp => kvp.Key.bodyCompositionCategory.Contains(bodyComposition.Key));
        Dictionary<ArtifactTemplate, int> bodyPrefs = bodyPreference.ToDictionary(key => key.Key, val => val.Value);

        foreach (var hP in newAgentTemplate.bodyPartsMinMax.Keys)
        {
            Dictionary<ArtifactTemplate, int> nArtT = RootTemplateManager.Instance.artifacts.NarrowArtifactTemplates(bodyPrefs, hP, 1);

            foreach (var art in nArtT)
            {
                if (!chosenArtTemps.ContainsKey(art.Key))
                {
                    chosenArtTemps.Add(art.Key, 0);
                }

                // When two parts narrow to the same artifact, the later part's weight wins; the 0
                // inserted above is always overwritten.
                chosenArtTemps[art.Key] = art.Value;
            }
        }

        newAgentTemplate.bodyPartTemplatePreferences = chosenArtTemps.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        // The check runs after the preferences are assigned, so a throw here leaves the template
        // unregistered and unreturned. The message includes the requested morphology.
        if (!chosenArtTemps.Any())
        {
            throw new Exception("Could not narrow body parts..." + baseTemplate.name + " " + morphologyToAssign);
        }

        //This function returns what is left of the weightings that doesn't get narrowed
        newAgentTemplate.damageEffectDefenseWeights = RootTemplateManager.Instance.artifacts.NarrowPreferences(baseTemplate.damageEffectDefenseWeights, 1);
        newAgentTemplate.damageEffectOffenseWeights = RootTemplateManager.Instance.artifacts.NarrowPreferences(baseTemplate.damageEffectOffenseWeights, 1);
        newAgentTemplate.damageMethodOffenseWeights = RootTemplateManager.Instance.artifacts.NarrowPreferences(baseTemplate.damageMethodOffenseWeights, 1);
        newAgentTemplate.damageMethodDefenseWeights = RootTemplateManager.Instance.artifacts.NarrowPreferences(baseTemplate.damageMethodDefenseWeights, 1);

        newAgentTemplate.firstNamesByGender = baseTemplate.firstNamesByGender;
        newAgentTemplate.secondNames = baseTemplate.secondNames;

        // Runs only when the base supplies no first names. Each gender in genderWeights gets up to
        // 20 title-cased names at weight 100. Names come from the primary culture aspect's word
        // generator with GenerateWord(4, 10) when one is set, and otherwise from AlmostEnglish
        // with GenerateWord(2, 3). A duplicate name makes the dictionary Add throw, and the empty
        // catch swallows it, so a gender can end with fewer than 20.
        if (newAgentTemplate.firstNamesByGender.Count == 0)
        {
            foreach (var gender in newAgentTemplate.genderWeights.Keys)
            {
                newAgentTemplate.firstNamesByGender.Add(gender, new Dictionary<string, int>());
                for (int n = 0; n < 20; n++)
                {
                    try
                    {
                        string nameGen;
                        if (newAgentTemplate.DefiningCultureAspectPrimary != null)
                        {
                            nameGen = newAgentTemplate.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10);
                        }
                        else
                        {
                            nameGen = TextGenerator.AlmostEnglish.GenerateWord(2, 3);
                        }
                        newAgentTemplate.firstNamesByGender[gender].Add(nameGen.StringToTitleCase(), 100);
                    }
                    catch { }
                }
            }
        }

        // Second names follow the same generators and fallback, producing up to 20 title-cased
        // entries at weight 100 when the base has none; any failed attempt is skipped.
        if (newAgentTemplate.secondNames.Count == 0)
        {
            for (int n = 0; n < 20; n++)
            {
                try
                {
                    string nameGen;
                    if (newAgentTemplate.DefiningCultureAspectPrimary != null)
                    {
                        nameGen = newAgentTemplate.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10);
                    }
                    else
                    {
                        nameGen = TextGenerator.AlmostEnglish.GenerateWord(2, 3);
                    }
                    newAgentTemplate.secondNames.Add(nameGen.StringToTitleCase(), 100);
                }
                catch { }
            }
        }

        // A host's name reads DefiningCultureAspectPrimary directly, so a host needs at least two
        // resolved HIGH or LOW culture dimensions. The EXPANSIONIST lookup below uses First, so
        // its culture biases must include that dimension.
        if (baseTemplate.baseAgentType == AgentTemplate.AgentClasses.HOST)
        {
            newAgentTemplate.name = "The " + newAgentTemplate.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4,10);
            var dict = newAgentTemplate.cultureBiases;
            ChatterBox cb = RootTemplateManager.Instance.agents.ChatterBox;
            StringBuilder sb = new StringBuilder();

            // Age is Dice.Roll(10) times 10 to the power 3, 4 or 5, since the integer Range
            // excludes 6. For example, a roll of 7 with exponent 4 gives 70000 years.
            int age = Dice.Roll(10) * (int)Mathf.Pow(10, UnityEngine.Random.Range(3, 6));
            // On a coin toss, the homeworld reads as a sector from 1 to 9 followed by the
            // upper-cased result of GenerateRandomString(1); otherwise it reads unknown.
            string loc = Coin.Toss() ? "located in sector " + UnityEngine.Random.Range(1,10) + StringUtilities.GenerateRandomString(1).ToUpper() : "unknown";
            // Territory scales with age: a LOW EXPANSIONIST bias gives 1 to 2 percent of the age,
            // anything else 10 to 20 percent, rounded up. For example, age 70000 gives 700 to 1400
            // or 7000 to 14000 systems.
            int stars = dict.Where(kvp => kvp.Key.dimensionType == CultureManager.AgentCultureDimensions.EXPANSIONIST).First().Value == AgentTemplate.Biases.LOW ? Mathf.CeilToInt(age * UnityEngine.Random.Range(0.01f, 0.02f)) : Mathf.CeilToInt(age * UnityEngine.Random.Range(0.1f, 0.2f));
            sb.AppendFormat("Interstellar expansion began approximately {0} years ago. Homeworld {1}. Estimated territory size: {2} systems.\n\n", age, loc, stars);

            // Each HIGH or LOW culture dimension appends one LIBRARY-format description, positive
            // for HIGH and negative for LOW. At this point those values can come only from
            // resolved GENERATE entries.
            foreach (var kvp in dict)
            {   
                if (kvp.Value == AgentTemplate.Biases.HIGH || kvp.Value == AgentTemplate.Biases.LOW)
                {
                    RelativeDescriptionQualifiers qual = kvp.Value == AgentTemplate.Biases.HIGH ? RelativeDescriptionQualifiers.POS : RelativeDescriptionQualifiers.NEG;
                    sb.Append(cb.GetCultureDescription(ChatFormat.LIBRARY, qual, kvp.Key.dimensionType) + ". ");
                }
            }

            newAgentTemplate.desc = sb.ToString();
        }
        else if (baseTemplate.baseAgentType != AgentTemplate.AgentClasses.DEADNAUT)
        {
            newAgentTemplate.name = baseTemplate.name ?? "Species " + UnityEngine.Random.Range(10000, 99999);
            newAgentTemplate.desc = "A description will be generated based on culture and vawg biases";
        }
        
        // The morph code below also passes true, so every morphology variant is registered on the
        // domain model as well.
        if(registerTemplate)
		    GetGameModel<DomainGameModel>().RegisterGeneratedTemplate(newAgentTemplate);

        return newAgentTemplate;
    }

    /// <summary>
    /// Returns TYPE_B, TYPE_C and TYPE_D built from the evolved TYPE_A, and POSSESSED enemies go to
    /// MorphHorror instead. Otherwise B is evolved from A with one offensive effect swapped for a
    /// parent effect, C merges A's and B's effect weights, and D keeps two picked effects. A
    /// variant-specific routine then layers feature changes on top. MarketManager is initialised
    /// before any of its generators are called.
    /// </summary>
    public List<AgentTemplate> GenerateMorphologies(AgentTemplate typeA)
    {
        MarketManager.Initialise();

        if (typeA.baseVariantType == AgentTemplate.AgentVariants.POSSESSED)
        {
            return MorphHorror(typeA);
        }

        // Take(3) on a dictionary follows enumeration order, so these are the first three of the
        // parent's offensive effect entries, not the three heaviest.
        Dictionary<DamageEffect, int> baseEffectPref = typeA.ParentTemplate.damageEffectOffenseWeights.Take(3).ToDictionary(k => k.Key, v => v.Value);

        AgentTemplate typeB = EvolveAgent(typeA, true, AgentTemplate.Morphologies.TYPE_B);
        ArtifactTemplateManager.DamageEffects? changedByB = TryChangeEffectPreference(typeB, true, baseEffectPref);

        AgentTemplate typeC = EvolveAgent(typeA, true, AgentTemplate.Morphologies.TYPE_C);

        // For each effect in A and then in B, C adds the key at 100 if it is missing and then adds
        // the effect's weight. For example, an effect absent from C with weight 30 in A and 50 in
        // B ends at 100 + 30 + 50 = 180.
        foreach (var effect in typeA.damageEffectOffenseWeights.Concat(typeB.damageEffectOffenseWeights))
        {
            if (!typeC.damageEffectOffenseWeights.ContainsKey(effect.Key))
            {
                typeC.damageEffectOffenseWeights.Add(effect.Key, 100);
            }
            typeC.damageEffectOffenseWeights[effect.Key] += effect.Value;
        }

        // Then at most one parent effect that C still lacks is added at weight 100, taken in
        // shuffled order; the break stops after the first addition.
        foreach (var baseEffect in baseEffectPref.Shuffle())
        {
            if (!typeC.damageEffectOffenseWeights.ContainsKey(baseEffect.Key))
            {
                typeC.damageEffectOffenseWeights.Add(baseEffect.Key, 100);
                break;
            }
        }

        // D is evolved from the merged C, then its offensive effects are replaced by exactly two
        // picks. The first is drawn by weight from B's and C's combined entries. The second comes
        // from the parent set with the first pick's key excluded, so the two keys differ.
        AgentTemplate typeD = EvolveAgent(typeC, true, AgentTemplate.Morphologies.TYPE_D);
        typeD.damageEffectOffenseWeights.Clear();
        var TypeDEffect1 = NumericUtilities.RandomElementByWeight(typeB.damageEffectOffenseWeights.Concat(typeC.damageEffectOffenseWeights), v => v.Value);
        var TypeDEffect2 = NumericUtilities.RandomElementByWeight(baseEffectPref.Where(kvp => kvp.Key != TypeDEffect1.Key), v => v.Value);

        typeD.damageEffectOffenseWeights.Add(TypeDEffect1.Key, TypeDEffect1.Value);
        typeD.damageEffectOffenseWeights.Add(TypeDEffect2.Key, TypeDEffect2.Value);

        // Only ENHANCED, CRITTER, DISEASED and GHOST have morph routines; other variants return B,
        // C and D with just the effect changes above.
        switch (typeA.baseVariantType)
        {
            case AgentTemplate.AgentVariants.ENHANCED:
                MorphSupersoldier(typeA, typeB, typeC, typeD);
                break;
            case AgentTemplate.AgentVariants.CRITTER:
                MorphCritter(typeA, typeB, typeC, typeD);
                break;
            case AgentTemplate.AgentVariants.DISEASED:
                MorphDiseased(typeA, typeB, typeC, typeD);
                break;
            case AgentTemplate.AgentVariants.GHOST:
                MorphSpectre(typeA, typeB, typeC, typeD);
                break;
        }

        return new List<AgentTemplate>() { typeB, typeC, typeD };
    }

    /// <summary>
    /// Sends each feature to its mutator. GROW and SHRINK set LARGE and SMALL size, MELEE_ATTACK
    /// and MOTILITY ignore the quality, and NONE and RANGE_ATTACK change nothing.
    /// </summary>
    private void DoFeatureChange(FeatureChange feature, AgentTemplate t, MarketManager.Quality qual)
    {
        switch (feature)
        {
            case FeatureChange.NONE:
                break;
            case FeatureChange.ARMOUR:
                BoostArmour(t, qual);
                break;
            case FeatureChange.DETECTION:
                AddDetection(t, qual);
                break;
            case FeatureChange.GROW:
                ChangeSize(t, CharacteristicsManager.AgentSizes.LARGE);
                break;
            case FeatureChange.MELEE_ATTACK:
                AddMelee(t);
                break;
            case FeatureChange.MOTILITY:
                ChangeMotility(t);
                break;
            case FeatureChange.RANGE_ATTACK:
                break;
            case FeatureChange.RESISTANCE:
                BoostResistance(t, qual);
                break;
            case FeatureChange.SHRINK:
                ChangeSize(t, CharacteristicsManager.AgentSizes.SMALL);
                break;
            case FeatureChange.STEALTH:
                AddCamoflage(t, qual);
                break;
        }
    }

    //This is a bit over elaborate in case expanding variations later on;
    //Returns the new preference removed or null if it did not happen
    private ArtifactTemplateManager.DamageEffects? TryChangeEffectPreference(AgentTemplate t, bool replaceAnEffect, Dictionary<DamageEffect, int> damageEffects)
    {       
        // Candidates are the supplied effects that t does not already hold, picked by weight. With
        // replaceAnEffect, one existing effect is removed before the new one is added, so the
        // count stays the same when t had at least one. Returns the added effect's label, or null
        // when the input is empty or every candidate is already present.
        Dictionary<DamageEffect, int> _damageEffects = damageEffects;
        
        //Need this to double check that the preference is legit
        if (_damageEffects.Any())
        {
            //First, we need to find whatever isn't already included so it doesn't just take whatever we gave it before, and then
            //randomly pick from there (this isn't a repeat system!)
            var uChosen = _damageEffects.Where(kvp => !t.damageEffectOffenseWeights.ContainsKey(kvp.Key));

            //Null check just in case..
            if (!uChosen.Any())
            {
                return null;
            }

            //Finally we can pick randomly
            var toAdd = NumericUtilities.RandomElementByWeight(uChosen, k => k.Value);

            //If this is triggered we are going to remove something that is already included and replace it with whatever we picked
            if (replaceAnEffect)
            {
                // The effect to remove is chosen uniformly from the current keys; since toAdd is
                // not among them, the removed key is never the one about to be added.
                var toRemove = NumericUtilities.Random(t.damageEffectOffenseWeights.Keys);
                if (toRemove != null)
                {
                    t.damageEffectOffenseWeights.Remove(toRemove);
                }
            }
            t.damageEffectOffenseWeights.Add(toAdd.Key, toAdd.Value);
            return toAdd.Key.label;
        }
        else
        {
            return null;
        }
    }

    //Finds what features this template has and randomly picks a couple to change
    //I'm sure there is some smarter way to do this, but its quite simple and effective i think..
    //Theoretically this can be called during the generation of morphologies at intervals to introduce and improve variety
    //(although it does not over-write the variants, which have some specific definition)
    //Maybe shouldn't be called during other pre-hal-gen agents, as the later ones are a bit more experimental
    private List<FeatureChange> TryMatchFeatureChange(AgentTemplate t)
    {
        // Every enum value starts false, and NONE is never set. STEALTH and DETECTION are
        // complementary, so exactly one of them is returned. RESISTANCE and ARMOUR share one flag,
        // so both or neither are returned. MELEE_ATTACK applies to range-only templates,
        // RANGE_ATTACK to melee-only ones, and GROW and SHRINK look only at the first body size
        // entry.
        Dictionary<FeatureChange, bool> all = new Dictionary<FeatureChange, bool>();
        foreach (FeatureChange feature in  Enum.GetValues(typeof(FeatureChange)))
        {
            all.Add(feature, false);
        }

        all[FeatureChange.STEALTH] = !HasStealth(t);
        all[FeatureChange.DETECTION] = !all[FeatureChange.STEALTH];
        all[FeatureChange.MOTILITY] = t.baseAgentType != AgentTemplate.AgentClasses.MUTANT;
        all[FeatureChange.RESISTANCE] = !HasResistance(t);
        all[FeatureChange.ARMOUR] = all[FeatureChange.RESISTANCE];
        all[FeatureChange.MELEE_ATTACK] = HasRangeAndNotMeleeOrViceVersa(t, true);
        all[FeatureChange.RANGE_ATTACK] = HasRangeAndNotMeleeOrViceVersa(t, false);
        all[FeatureChange.GROW] = t.bodySizeWeights.First().Key.type == CharacteristicsManager.AgentSizes.SMALL;
        all[FeatureChange.SHRINK] = t.bodySizeWeights.First().Key.type == CharacteristicsManager.AgentSizes.LARGE;

        return all.Where(kvp => kvp.Value == true).Select(kvp => kvp.Key).ToList();
    }

    //I think these features - although more relevant as 'armour' upgrades, could also do with the new addition of custom
    //vulnerabilities for agents - players are very interested in figuring these out, and can only work it out by elimination or learning lore
    private void IntroduceVulnerabilities(AgentTemplate t, List<ArtifactTemplateManager.DamageMethods> armour, List<ArtifactTemplateManager.DamageEffects> resists)
    {
        // A suit-wearing template gets the vulnerabilities applied to each accessible SUIT
        // artifact through MarketManager, passing 0.5. Other templates have the lists appended to
        // their skin vulnerability lists, so repeated calls add more entries.
        if (t.canWearSuit)
        {
            foreach (var a in t.accessibleArtifacts.Where(a => a.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT)))
            {
                MarketManager.ModSuitForVulnerability(a.Key, armour, resists, 0.5f);
            }
        }
        else
        {
            t.bodyPartSkinEffectVulnerabilities.AddRange(resists);
            t.bodyPartSkinMethodVulnerabilities.AddRange(armour);
        }
    }

    /// <summary>
    /// A wielder's accessibleArtifacts is replaced by its non-PASSIVE entries plus a new sensor at
    /// weight 100. The sensor is OPTICAL, with SCENT, THERMAL or SOUND added on a coin toss. A
    /// non-wielder gets one AUGMENT body-part artifact with a positive minimum in any of the four
    /// detection types, added once as a body augment. An artifact appears once per matching
    /// detection entry, so one with several matches is more likely to be drawn.
    /// </summary>
    private void AddDetection(AgentTemplate t, MarketManager.Quality qual)
    {
        if (t.canWieldArtifacts)
        {
            var ogMods = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);         
            ArtifactTemplateManager.DetectionTypes baseDetection = ArtifactTemplateManager.DetectionTypes.OPTICAL;

            //most sensors tend to have multiple detection types - this isnt entirely accurate
            ArtifactTemplateManager.DetectionTypes? secondDetectionType = null;
            if (Coin.Toss())
            {
                secondDetectionType = NumericUtilities.Random(new List<ArtifactTemplateManager.DetectionTypes>() { ArtifactTemplateManager.DetectionTypes.SCENT, ArtifactTemplateManager.DetectionTypes.THERMAL, ArtifactTemplateManager.DetectionTypes.SOUND });
            }
            
            var newSensor = MarketManager.GenerateNewSensor(baseDetection, secondDetectionType, qual, false);
            ogMods.Add(newSensor, 100);
            t.accessibleArtifacts = ogMods;
        }
        else
        {
            HashSet<ArtifactTemplateManager.DetectionTypes> sensitivityOptions = new HashSet<ArtifactTemplateManager.DetectionTypes>()
            {
                ArtifactTemplateManager.DetectionTypes.OPTICAL,
                ArtifactTemplateManager.DetectionTypes.SCENT,
                ArtifactTemplateManager.DetectionTypes.SOUND,
                ArtifactTemplateManager.DetectionTypes.THERMAL
            };

            ArtifactTemplate sensorType = NumericUtilities.Random(RootTemplateManager.Instance.artifacts.ArtifactTemplates.
                Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.AUGMENT).
                SelectMany(a => a.components, (a, c) => new { a, c }).SelectMany(a => a.c.detectionTypeMinMax, (a, dt) => new { a, dt }).Where(a => sensitivityOptions.Contains(a.dt.Key.label) && a.a.c.detectionTypeMinMax[a.dt.Key][0] > 0).Select(a => a.a.a));

            if (sensorType == null)
            {
                throw new Exception("Could not find a sensitivity");
            }

            if (!t.bodyAugments.ContainsKey(sensorType))
            {
                t.bodyAugments.Add(sensorType, 1);
            }
        }
    }

    /// <summary>
    /// Replaces all size weights with the single configured body size of the requested type at
    /// weight 100; First throws if no such size is configured.
    /// </summary>
    private void ChangeSize(AgentTemplate t, CharacteristicsManager.AgentSizes toSize)
    {
        t.bodySizeWeights.Clear();
        t.bodySizeWeights.Add(RootTemplateManager.Instance.characteristics.bodySizes.First(b => b.type == toSize), 100);
    }

    /// <summary>
    /// A wielder loses its PASSIVE artifacts and gains a shield built for a random damage method. A
    /// non-wielder has every SKIN preference replaced by one random skin that matches its first
    /// body composition. That skin's summed minimum defensive method values must be at least 4, and
    /// the artifacts named Skin and Camoflaged skin are excluded.
    /// </summary>
    private void BoostArmour(AgentTemplate t, MarketManager.Quality qual)
    {
        if (t.canWieldArtifacts)
        {
            var ogMods = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            var addMod = MarketManager.GenerateNewShield(EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>(), null, qual);
            ogMods.Add(addMod, 100);
            t.accessibleArtifacts = ogMods;
        }
        else
        {
            ArtifactTemplate randomSkin = NumericUtilities.Random(RootTemplateManager.Instance.artifacts.ArtifactTemplates.
                Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN && 
                a.bodyCompositionCategory.Contains(t.bodyCompositionWeights.First().Key) && //have to match comp because we don't want mech skin on a barnacle etc
                a.components.SelectMany(c => c.defensiveDamageMethodMinMax.Values).Sum(x => x[0]) >= 4 && a.name != "Skin" && a.name != "Camoflaged skin"
                )); 

            var toRemove = t.bodyPartTemplatePreferences.Where(a => a.Key.bodyPartCategory != null && a.Key.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN).Select(a => a.Key).ToList();
            foreach (var r in toRemove)
            {
                t.bodyPartTemplatePreferences.Remove(r);
            }

            if (!t.bodyPartTemplatePreferences.ContainsKey(randomSkin))
            {
                t.bodyPartTemplatePreferences.Add(randomSkin, 100);
            }

            List<ComponentTemplate> healthComponents = new List<ComponentTemplate>();

            List<ComponentTemplate> dMethodComponents = new List<ComponentTemplate>();

            foreach (ComponentTemplate compTemp in RootTemplateManager.Instance.artifacts.ComponentTemplates)
            {
                // Only components that require a DEFENSE attachment slot qualify. A component
                // joins a list only when it has exactly one effect entry, or exactly one method
                // entry, with a positive minimum, so one component can join both lists.
                if (compTemp.attachmentPointsRequiredMinMax.ContainsKey(RootTemplateManager.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE]))
                {
                    var effectPairs = compTemp.defensiveDamageEffectMinMax;
                    if (effectPairs.Keys.Count == 1)
                    {
                        if (effectPairs.Values.Sum(minmax => minmax[0]) > 0)
                        {
                            healthComponents.Add(compTemp);
                        }
                    }

                    var methodPairs = compTemp.defensiveDamageMethodMinMax;

                    if (methodPairs.Keys.Count == 1)
                    {
                        if (methodPairs.Values.Sum(minmax => minmax[0]) > 0)
                        {
                            dMethodComponents.Add(compTemp);
                        }
                    }
                }
            }

            // Only the effect list is required; an empty method list simply adds nothing.
            if (!healthComponents.Any())
            {
                throw new Exception("Could not find defensive component template for boost armour on " + t.Morphology);
            }

            // Copies per effect component are 0 to 1 for B, 1 to 2 for C and 2 to 3 for D. The
            // method loop below gives 0 to 1, 1 to 2, or exactly 2 for D, since Range(2, 3) can
            // only return 2. TYPE_A gets no copies from either loop.
            foreach (ComponentTemplate c in healthComponents)
            {
                int ch = 0;

                if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
                {
                    ch = UnityEngine.Random.Range(0, 2);
                }
                else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
                {
                    ch = UnityEngine.Random.Range(1, 3);
                }
                else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
                {
                    ch = UnityEngine.Random.Range(2, 4);
                }

                for (int i = 0; i < ch; i++)
                {
                    t.bodyPartSkinComponentMods.Add(c);
                }
            }

            foreach (ComponentTemplate c in dMethodComponents)
            {
                int ch = 0;

                if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
                {
                    ch = UnityEngine.Random.Range(0, 2);
                }
                else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
                {
                    ch = UnityEngine.Random.Range(1, 3);
                }
                else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
                {
                    ch = UnityEngine.Random.Range(2, 3);
                }

                for (int i = 0; i < ch; i++)
                {
                    t.bodyPartSkinComponentMods.Add(c);
                }
            }
        }       
    }

    /// <summary>
    /// A wielder drops its PRIMARY artifacts and gets a LOW-quality melee weapon. The weapon's
    /// effect is drawn by weight from the template's offensive effects, or is any non-BASE effect
    /// when there are none.
    /// </summary>
    private void AddMelee(AgentTemplate t)
    {
        if (t.canWieldArtifacts)
        {
            var ogMods = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            ArtifactTemplateManager.DamageMethods dMethod = ArtifactTemplateManager.DamageMethods.MELEE;
            ArtifactTemplateManager.DamageEffects dEffect = ArtifactTemplateManager.DamageEffects.BASE;

            if (t.damageEffectOffenseWeights.Any())
            {
                var effects = t.damageEffectOffenseWeights;
                var toApply = NumericUtilities.RandomElementByWeight(effects, kvp => kvp.Value);
                dEffect = toApply.Key.label;
            }
            else
            {
                dEffect = NumericUtilities.Random(((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE));
            }

            var addMod = MarketManager.GenerateNewWeapon(dMethod, dEffect, MarketManager.Quality.LOW, true);
            ogMods.Add(addMod, 100);
            t.accessibleArtifacts = ogMods;
        }       

        //Body part adjusts method (or effect, i think) to suit existing - like an arm blade or fangs
        else
        {
            // Non-wielders of the DISEASED variant are returned unchanged.
            if (t.baseVariantType == AgentTemplate.AgentVariants.DISEASED)
            {
                return;
            }
                       
            AgentTemplate.Morphologies currentMorph = t.Morphology;

            // Scores each body part by its summed minimum offensive method values plus effect
            // values, so a part with method minimums 3 and effect minimum 2 scores 5. The highest
            // score wins, and if no part scores above zero the method throws.
            var bParts = t.bodyPartTemplatePreferences.Where(bp => bp.Key.bodyPartCategory != null);

            //stores total damage as second val, part as first val
            var res = bParts.Select(bp => new { bp, totalPenet = (bp.Key.components.SelectMany(c => c.offensiveDamageMethodMinMax.Values)).Sum(x => x[0]) }).
                Select(a => new { a, totalEffect = (a.bp.Key.components.SelectMany(c => c.offensiveDamageEffectMinMax.Values)).Sum(x => x[0]) }).
                Select(a => new { a, totalDamage = a.a.totalPenet + a.totalEffect }).
                Where(a => a.totalDamage > 0).OrderByDescending(a => a.totalDamage).
                Select(a => new { bodyPart = a.a.a.bp, damage = a.totalDamage }).
                FirstOrDefault();

            if (res == null)
            {
                throw new Exception("Cannot find a strong damage part on " + currentMorph);
            }

            var bPart = res.bodyPart;
            ArtifactTemplate bodyPart = bPart.Key;
            int damageToBeat = res.damage;

            //Finds artifacts by strength that are all primary artifacts and have a body part category
            var bPartTemplates = RootTemplateManager.Instance.artifacts.ArtifactTemplates.Where(a => a.bodyPartCategory != null && a.equipTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)).Select(a => new { a, damageOverExisting = a.TotalOffensiveDamageRating() - damageToBeat });

            //Picks the best ranking option that is better than the existing one, otherwise just leaves it as it was
            var betterBPart = bPartTemplates.Where(a => a.damageOverExisting > 0).OrderBy(a => a.damageOverExisting).Select(a => a.a).ToList();

            // The replacement is the PRIMARY body-part artifact whose TotalOffensiveDamageRating
            // exceeds that score by the least. For example, ratings 4, 7 and 9 against a score of
            // 5 pick 7. It is added at weight 100, and with no stronger option the original part
            // stays.
            if (betterBPart.Any())
            {
                t.bodyPartTemplatePreferences.Remove(bPart.Key);
                bodyPart = betterBPart.First();
                t.bodyPartTemplatePreferences.Add(bodyPart, 100);
            }

            // Then 2, 4 or 6 weapon components for B, C or D are added, and none for TYPE_A. Each
            // one is matched to an effect drawn by weight, or to any non-BASE effect when the
            // template has no offensive effects.
            int newWeaponComps = 0;

            if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
            {
                newWeaponComps = 2;
            }
            else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
            {
                newWeaponComps = 4;
            }
            else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
            {
                newWeaponComps = 6;
            }

            List<ArtifactTemplateManager.DamageEffects> toChoose = new List<ArtifactTemplateManager.DamageEffects>();

            for (int i = 0; i < newWeaponComps; i++)
            {
                if (t.damageEffectOffenseWeights.Any())
                {
                    var effects = t.damageEffectOffenseWeights;
                    var toApply = NumericUtilities.RandomElementByWeight(effects, kvp => kvp.Value);
                    toChoose.Add(toApply.Key.label);
                }
                else
                {
                    toChoose.Add(NumericUtilities.Random(((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE)));
                }
            }

            //This ended up a bit ugly the same as before but its fine - the comp object is never stored, just the template
            foreach (ArtifactTemplateManager.DamageEffects e in toChoose)
            {
                //We are going to find out what weapon comps exist that match this damage method and take the first one
                var exComps = RootTemplateManager.Instance.artifacts.ComponentTemplates.Where(c => c.attachmentPointsRequiredMinMax.ContainsKey(RootTemplateManager.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.WEAPONS])).Select(c => new { c, dEffects = c.offensiveDamageEffectMinMax });

                // A component qualifies only with a single offensive effect entry equal to e and a
                // positive minimum. The first one in configured order is taken, so repeated draws
                // of the same effect add the same component again.
                var c2 = exComps.Where(a => a.dEffects.Count == 1 && a.dEffects.Any(de => de.Key.label == e) && a.dEffects.Values.Sum(minmax => minmax[0]) > 0);

                var foundComponent = c2.Select(a => a.c).FirstOrDefault();

                if (foundComponent == null)
                {
                    throw new Exception("Could not find component template when adding body melee part " + e);
                }

                t.bodyPartWeaponComponentMods.Add(foundComponent);
            }
        }
    }

    /// <summary>
    /// Mirrors BoostArmour with effects in place of methods. A wielder gets a shield built with a
    /// null method and a random damage effect. A non-wielder gets a random matching skin whose
    /// summed minimum defensive effect values are at least 4. Both component lists must be
    /// non-empty or it throws. Only the second list, filled from single-method components, adds
    /// copies: 1 to 2 for B, 2 to 3 for C and 3 to 4 for D.
    /// </summary>
    private void BoostResistance(AgentTemplate t, MarketManager.Quality qual)
    {
        if (t.canWieldArtifacts)
        {
            var ogMods = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            ArtifactTemplateManager.DamageEffects addRandomEffect = EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>();
            var addMod = MarketManager.GenerateNewShield(null, addRandomEffect, qual);
            ogMods.Add(addMod, 100);
            t.accessibleArtifacts = ogMods;
        }
        else
        {
            ArtifactTemplate randomSkin = NumericUtilities.Random(RootTemplateManager.Instance.artifacts.ArtifactTemplates.
                Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN && 
                a.bodyCompositionCategory.Contains(t.bodyCompositionWeights.First().Key) && //have to match comp because we don't want mech skin on a barnacle etc
                a.components.SelectMany(c => c.defensiveDamageEffectMinMax.Values).Sum(x => x[0]) >= 4 && a.name != "Skin" && a.name != "Camoflaged skin"
                )); 

            var toRemove = t.bodyPartTemplatePreferences.Where(a => a.Key.bodyPartCategory != null && a.Key.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN).Select(a => a.Key).ToList();
            foreach (var r in toRemove)
            {
                t.bodyPartTemplatePreferences.Remove(r);
            }

            if (!t.bodyPartTemplatePreferences.ContainsKey(randomSkin))
            {
                t.bodyPartTemplatePreferences.Add(randomSkin, 100);
            }

            List<ComponentTemplate> healthComponents = new List<ComponentTemplate>();
            List<ComponentTemplate> eResistComponents = new List<ComponentTemplate>();   

            foreach (ComponentTemplate compTemp in RootTemplateManager.Instance.artifacts.ComponentTemplates)
            {
                if (compTemp.attachmentPointsRequiredMinMax.ContainsKey(RootTemplateManager.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE]))
                {
                    var effectPairs = compTemp.defensiveDamageEffectMinMax;
                    if (effectPairs.Keys.Count == 1)
                    {
                        if (effectPairs.Values.Sum(minmax => minmax[0]) > 0)
                        {
                            healthComponents.Add(compTemp);
                        }
                    }

                    var methodPairs = compTemp.defensiveDamageMethodMinMax;

                    if (methodPairs.Keys.Count == 1)
                    {
                        if (methodPairs.Values.Sum(minmax => minmax[0]) > 0)
                        {
                            eResistComponents.Add(compTemp);
                        }
                    }
                }
            }

            if (!healthComponents.Any() || !eResistComponents.Any())
            {
                throw new Exception("Could not find defensive component template for boost resistance on " + t.Morphology);
            }

            foreach (ComponentTemplate c in healthComponents)
            {
                int ch = 0;

                for (int i = 0; i < ch; i++)
                {
                    t.bodyPartSkinComponentMods.Add(c);
                }
            }

            foreach (ComponentTemplate c in eResistComponents)
            {
                int ch = 0;

                if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
                {
                    ch = UnityEngine.Random.Range(1, 3);
                }
                else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
                {
                    ch = UnityEngine.Random.Range(2, 4);
                }
                else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
                {
                    ch = UnityEngine.Random.Range(3, 5);
                }

                for (int i = 0; i < ch; i++)
                {
                    t.bodyPartSkinComponentMods.Add(c);
                }
            }
        }      
    }
    /// <summary>
    /// Sets motility to AERIAL, unless the current weights already include AERIAL. In that case a
    /// coin toss picks GROUND or AQUATIC. The old weights are then cleared and the configured
    /// motility of that type is added at 100.
    /// </summary>
    private void ChangeMotility(AgentTemplate t)
    {
        CharacteristicsManager.AgentMotilities changeTo = CharacteristicsManager.AgentMotilities.AERIAL;
        foreach (var motility in t.motilityWeights)
        {
            if (motility.Key.type == CharacteristicsManager.AgentMotilities.AERIAL)
            {
                changeTo = Coin.Toss() ? CharacteristicsManager.AgentMotilities.GROUND : CharacteristicsManager.AgentMotilities.AQUATIC;
            }
        }

        t.motilityWeights.Clear();
        t.motilityWeights.Add(RootTemplateManager.Instance.characteristics.motilities.First(b => b.type == changeTo), 100);
    }

    /// <summary>
    /// A wielder drops its PASSIVE artifacts and gets a cloak built like AddDetection's sensor:
    /// OPTICAL plus an optional second type. A non-wielder has its SKIN preferences replaced by a
    /// random skin whose summed minimum stealth values are negative. Body composition is not
    /// matched here, unlike the armour and resistance skins.
    /// </summary>
    private void AddCamoflage(AgentTemplate t, MarketManager.Quality qual)
    {
        if (t.canWieldArtifacts)
        {
            var ogMods = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            ArtifactTemplateManager.DetectionTypes baseDetection = ArtifactTemplateManager.DetectionTypes.OPTICAL;

            //most sensors tend to have multiple detection types - this isnt entirely accurate
            ArtifactTemplateManager.DetectionTypes? secondDetectionType = null;
            if (Coin.Toss())
            {
                secondDetectionType = NumericUtilities.Random(new List<ArtifactTemplateManager.DetectionTypes>() { ArtifactTemplateManager.DetectionTypes.SCENT, ArtifactTemplateManager.DetectionTypes.THERMAL, ArtifactTemplateManager.DetectionTypes.SOUND });
            }

            var addMod = MarketManager.GenerateNewCloak(baseDetection, secondDetectionType, qual);
            ogMods.Add(addMod, 100);
            t.accessibleArtifacts = ogMods;
        }
        else
        {
            ArtifactTemplate randomSkin = NumericUtilities.Random(RootTemplateManager.Instance.artifacts.ArtifactTemplates.
                Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN &&
                a.components.SelectMany(c => c.stealthTypeMinMax.Values).Sum(x => x[0]) < 0)); //any negative vals

            var toRemove = t.bodyPartTemplatePreferences.Where(a => a.Key.bodyPartCategory != null && a.Key.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN).Select(a => a.Key).ToList();
            foreach (var r in toRemove)
            {
                t.bodyPartTemplatePreferences.Remove(r);
            }

            if (!t.bodyPartTemplatePreferences.ContainsKey(randomSkin))
            {
                t.bodyPartTemplatePreferences.Add(randomSkin, 100);
            }
        }
    }

    //checks that an agent has range options that aren't melee, and melee options that aren't range
    private bool HasRangeAndNotMeleeOrViceVersa(AgentTemplate t, bool rangeOnly)
    {
        // Wielders are checked through their accessible artifacts, and others through their body
        // part components. MELEE counts as melee, while BALLISTIC or BEAM counts as range. With
        // rangeOnly the result is true only for range without melee, otherwise only for melee
        // without range; a template with both or neither returns false.
        bool hasRange = false;
        bool hasMelee = false;

        if (t.canWieldArtifacts)
        {
            var artifacts = t.accessibleArtifacts.Keys.ToList();

            foreach (var a in artifacts)
            {
                foreach (var b in a.GetOffensiveDamageMethodBonuses())
                {
                    if (b.Key == ArtifactTemplateManager.DamageMethods.MELEE)
                    {
                        hasMelee = true;
                    }

                    if (b.Key == ArtifactTemplateManager.DamageMethods.BALLISTIC)
                    {
                        hasRange = true;
                    }

                    if (b.Key == ArtifactTemplateManager.DamageMethods.BEAM)
                    {
                        hasRange = true;
                    }
                }
            }
        }
        else
        {
            var bodyPrefs = t.bodyPartTemplatePreferences;

            foreach (var bPart in bodyPrefs)
            {
                foreach (var comp in bPart.Key.components)
                {
                    foreach (var dm in comp.offensiveDamageMethodMinMax)
                    {
                        var method = dm.Key.label;
                        if (method == ArtifactTemplateManager.DamageMethods.MELEE)
                        {
                            hasMelee = true;
                        }

                        if (method == ArtifactTemplateManager.DamageMethods.BALLISTIC)
                        {
                            hasRange = true;
                        }

                        if (method == ArtifactTemplateManager.DamageMethods.BEAM)
                        {
                            hasRange = true;
                        }
                    }
                }
            }
        }

        if (rangeOnly)
        {
            if (hasRange && !hasMelee)
            {
                return true;
            }
        }
        else
        {
            if (hasMelee && !hasRange)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A wielder counts only non-SUIT artifacts whose defensive effect bonuses sum above zero. A
    /// non-wielder needs any body part component with a positive minimum defensive effect. The
    /// first hit returns true.
    /// </summary>
    private bool HasResistance(AgentTemplate t)
    {
        if (t.canWieldArtifacts)
        {
            var artifacts = t.accessibleArtifacts.Keys.ToList();
            foreach (var artifact in artifacts)
            {
                if (!artifact.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT))
                {
                    if (artifact.GetDefensiveDamageEffectBonuses().Values.Sum() > 0)
                    {
                        return true;
                    }
                }
            }
        }
        else
        {
            var bodyPrefs = t.bodyPartTemplatePreferences;

            foreach (var bPart in bodyPrefs)
            {
                foreach (var comp in bPart.Key.components)
                {
                    foreach (var dm in comp.defensiveDamageEffectMinMax)
                    {
                        if (dm.Value[0] > 0)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Stealth shows up as a negative value here. An artifact counts when its stealth profile sums
    /// below zero, and a body part counts when any component has a negative minimum stealth entry.
    /// A null profile is skipped.
    /// </summary>
    private bool HasStealth(AgentTemplate t)
    {
        if (t.canWieldArtifacts)
        {
            var artifacts = t.accessibleArtifacts.Keys.ToList();
            foreach (var artifact in artifacts)
            {
                var effect = artifact.GetStealthProfile();
                if (effect != null && effect.Values.Sum() < 0)
                {
                    return true;
                }
            }
        }
        else
        {
            var bodyPrefs = t.bodyPartTemplatePreferences;

            foreach (var bPart in bodyPrefs)
            {
                foreach (var comp in bPart.Key.components)
                {
                    foreach (var dt in comp.stealthTypeMinMax)
                    {
                        if (dt.Value[0] < 0)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Flips one HORROR, MYSTERY or BRUTALITY characteristic between HIGH and LOW, checking them in
    /// shuffled order. ANY and NONE entries are passed over, and nothing changes if none of them is
    /// HIGH or LOW.
    /// </summary>
    private void TryChangeCharacteristic(AgentTemplate t)
    {
        foreach (var c in t.characteristicBiases.Keys.Where(k => k.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.HORROR ||
                                                             k.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.MYSTERY ||
                                                             k.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.BRUTALITY).Shuffle().ToList())
        {
            if (t.characteristicBiases[c] == AgentTemplate.Biases.HIGH)
            {
                t.characteristicBiases[c] = AgentTemplate.Biases.LOW;
                break;
            }
            else if (t.characteristicBiases[c] == AgentTemplate.Biases.LOW)
            {
                t.characteristicBiases[c] = AgentTemplate.Biases.HIGH;
                break;
            }
        }
	}

    /// <summary>
    /// In shuffled order, each attribute has a coin-toss chance of becoming HIGH if it was LOW or
    /// GENERATE. Each change scales that attribute's min and max by 1.25, rounded up, and also
    /// scales maxVAWGAllocation, so several changes compound. For example, 10 and 20 become 13 and
    /// 25, and an allocation of 30 becomes 38 and then 48.
    /// </summary>
    private void BiasVAWGToHigh(AgentTemplate t)
    {
        var keys = t.AttributeBiases.Keys.Shuffle().ToList();
        foreach (var key in keys)
        {
            if (Coin.Toss())
            {
                if (t.AttributeBiases[key] == AgentTemplate.Biases.LOW || t.AttributeBiases[key] == AgentTemplate.Biases.GENERATE)
                {
                    t.AttributeBiases[key] = AgentTemplate.Biases.HIGH;
                    t.MinMaxAttributes[key][0] = Mathf.CeilToInt(t.MinMaxAttributes[key][0] * 1.25f);
                    t.MinMaxAttributes[key][1] = Mathf.CeilToInt(t.MinMaxAttributes[key][1] * 1.25f);
                    t.maxVAWGAllocation = Mathf.CeilToInt(t.maxVAWGAllocation * 1.25f);
                }
            }
        }
    }

    /// <summary>
    /// Flips the first HIGH or LOW attribute found in shuffled order. HIGH drops to LOW, scaling
    /// min and max by 0.75 rounded up and leaving maxVAWGAllocation alone. LOW rises to HIGH,
    /// scaling by 1.25 and raising the allocation. For example, min 10 and max 20 at HIGH become 8
    /// and 15. With neither present, a random attribute is forced to HIGH and boosted the same way.
    /// </summary>
    private void TryChangeVAWG(AgentTemplate t)
    {
        var keys = t.AttributeBiases.Keys.Shuffle().ToList();

        bool change = false;

        foreach (var key in keys)
        {
            if (t.AttributeBiases[key] == AgentTemplate.Biases.HIGH)
            {
                t.AttributeBiases[key] = AgentTemplate.Biases.LOW;
                t.MinMaxAttributes[key][0] = Mathf.CeilToInt(t.MinMaxAttributes[key][0] * 0.75f);
                t.MinMaxAttributes[key][1] = Mathf.CeilToInt(t.MinMaxAttributes[key][1] * 0.75f);
                change = true;
                break;
            }
            else if (t.AttributeBiases[key] == AgentTemplate.Biases.LOW)
            {
                t.AttributeBiases[key] = AgentTemplate.Biases.HIGH;
                t.MinMaxAttributes[key][0] = Mathf.CeilToInt(t.MinMaxAttributes[key][0] * 1.25f);
                t.MinMaxAttributes[key][1] = Mathf.CeilToInt(t.MinMaxAttributes[key][1] * 1.25f);
                t.maxVAWGAllocation = Mathf.CeilToInt(t.maxVAWGAllocation * 1.25f);

                change = true;
                break;
            }
        }

        if (!change)
        {
            var randA = NumericUtilities.Random(keys);
            t.AttributeBiases[randA] = AgentTemplate.Biases.HIGH;
            t.MinMaxAttributes[randA][0] = Mathf.CeilToInt(t.MinMaxAttributes[randA][0] * 1.25f);
            t.MinMaxAttributes[randA][1] = Mathf.CeilToInt(t.MinMaxAttributes[randA][1] * 1.25f);
            t.maxVAWGAllocation = Mathf.CeilToInt(t.maxVAWGAllocation * 1.25f);
        }
    }

    /// <summary>
    /// This might be odd in how it blends/cleaves to the agent whatever artifact is best already with whatever generated artifact we make
    /// i think theoretically it will work out quite nice imo
    /// </summary>
    public void AddToExistingMelee(AgentTemplate t)
    {
        // Adds 2, 4 or 6 effect components for B, C or D, each matched to an effect drawn by
        // weight. It then adds 1, 2 or 3 copies of the first single-method MELEE weapon component
        // whose name starts with Minor. Unlike AddMelee, it never changes the body part itself.
        // TYPE_A gets nothing from either step, but the Minor lookup still runs and throws if no
        // match exists.
        int newWeaponComps = 0;
        int existingWeaponComps = 0;

        if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
        {
            newWeaponComps = 2;
            existingWeaponComps = 1;
        }
        else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
        {
            newWeaponComps = 4;
            existingWeaponComps = 2;
        }
        else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
        {
            newWeaponComps = 6;
            existingWeaponComps = 3;
        }

        List<ArtifactTemplateManager.DamageEffects> toChoose = new List<ArtifactTemplateManager.DamageEffects>();

        for (int i = 0; i < newWeaponComps; i++)
        {
            if (t.damageEffectOffenseWeights.Any())
            {
                var effects = t.damageEffectOffenseWeights;
                var toApply = NumericUtilities.RandomElementByWeight(effects, kvp => kvp.Value);
                toChoose.Add(toApply.Key.label);
            }
            else
            {
                toChoose.Add(NumericUtilities.Random(((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE)));
            }
        }

        //This ended up a bit ugly the same as before but its fine - the comp object is never stored, just the template
        foreach (ArtifactTemplateManager.DamageEffects e in toChoose)
        {
            //We are going to find out what weapon comps exist that match this damage method and take the first one
            var exComps = RootTemplateManager.Instance.artifacts.ComponentTemplates.Where(c => c.attachmentPointsRequiredMinMax.ContainsKey(RootTemplateManager.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.WEAPONS])).Select(c => new { c, dEffects = c.offensiveDamageEffectMinMax });

            var c2 = exComps.Where(a => a.dEffects.Count == 1 && a.dEffects.Any(de => de.Key.label == e) && a.dEffects.Values.Sum(minmax => minmax[0]) > 0);

            var foundComponent = c2.Select(a => a.c).FirstOrDefault();

            if (foundComponent == null)
            {
                throw new Exception("Could not find component template when adding body melee part " + e);
            }

            t.bodyPartWeaponComponentMods.Add(foundComponent);
        }

        var exComps1 = RootTemplateManager.Instance.artifacts.ComponentTemplates.Where(c => c.attachmentPointsRequiredMinMax.ContainsKey(RootTemplateManager.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.WEAPONS])).Select(c => new { c, dMethods = c.offensiveDamageMethodMinMax });

        var c3 = exComps1.Where(a => a.dMethods.Count == 1 && a.dMethods.Any(de => de.Key.label == ArtifactTemplateManager.DamageMethods.MELEE) && a.dMethods.Values.Sum(minmax => minmax[0]) > 0 && a.c.name.StartsWith("Minor"));

        var foundComponent1 = c3.FirstOrDefault()?.c;

        if (foundComponent1 == null)
        {
            throw new Exception("Could not find method component template");
        }

        for (int i = 0; i < existingWeaponComps; i++)
        {
            t.bodyPartWeaponComponentMods.Add(foundComponent1);
        }
    }

    /* Morph subroutines */
    public List<AgentTemplate> MorphHorror(AgentTemplate typeA)
    {
        // Also changes the TYPE_A that was passed in, giving it melee before anything is evolved
        // from it. B and D are evolved from the first HORROR base template, while C is evolved
        // from the updated A. B gets low detection and extra melee, and C gets medium detection or
        // camouflage, melee, and armour or resistance. D gets high detection, armour or
        // resistance, HUGE size and extra melee. A missing HORROR template throws.
        AddMelee(typeA);

        AgentTemplate horror = RootTemplateManager.Instance.agents.GetBaseAgentTemplatesOfVariant(AgentTemplate.AgentVariants.HORROR).FirstOrDefault();

        if (horror == null)
        {
            throw new Exception("Could not find horror agent template");
        }

        /* Type B: Sensitive */
        AgentTemplate typeB = EvolveAgent(horror, true, AgentTemplate.Morphologies.TYPE_B);
        AddDetection(typeB, MarketManager.Quality.LOW);
        AddToExistingMelee(typeB);

        /* Type C: Flier? */
        AgentTemplate typeC = EvolveAgent(typeA, true, AgentTemplate.Morphologies.TYPE_C);

        if (Coin.Toss())
        {
            AddDetection(typeC, MarketManager.Quality.MED);
        }
        else
        {
            AddCamoflage(typeC, MarketManager.Quality.MED);
        }

        AddMelee(typeC);

        if (Coin.Toss())
        {
            BoostArmour(typeC, MarketManager.Quality.MED);
        }
        else
        {
            BoostResistance(typeC, MarketManager.Quality.MED);
        }

        /* Type D: Boss Monster */
        AgentTemplate typeD = EvolveAgent(horror, true, AgentTemplate.Morphologies.TYPE_D);
        AddDetection(typeD, MarketManager.Quality.HIGH);

        if (Coin.Toss())
        {
            BoostArmour(typeD, MarketManager.Quality.MED);
        }
        else
        {
            BoostResistance(typeD, MarketManager.Quality.MED);
        }

        ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
        AddToExistingMelee(typeD);

        return new List<AgentTemplate>() { typeB, typeC, typeD };
    }

    public void MorphSpectre(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
    {
        // Type B gets one VAWG flip, a characteristic flip when a d6 shows 6, up to two applicable
        // feature changes and then extra melee. C and D each get coin-tossed size changes, to
        // MEDIUM and HUGE, and coin-tossed VAWG boosts. C then gets melee, medium detection, and
        // armour or resistance. D gets high detection, both armour and resistance, and melee.
        TryChangeVAWG(typeB);

        if (Dice.RollD6() == 6)
        {
            TryChangeCharacteristic(typeB);
        }  

        //For B and C, we will pick two features at random from the original, and use them
        var bchanges = TryMatchFeatureChange(typeB).Shuffle().Take(2);

        // The filter runs after Take(2), so a picked STEALTH is dropped instead of being replaced,
        // and B may receive only one change.
        foreach (var bChange in bchanges.Where(c => c != FeatureChange.STEALTH))
        {
            DoFeatureChange(bChange, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
        }

        AddToExistingMelee(typeB);

        //For typeC and typeD, pick two random features from existing features1 - choose some stats from type A to blend

        if (Coin.Toss())
        {
            ChangeSize(typeC, CharacteristicsManager.AgentSizes.MEDIUM);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeC);
        }

        AddToExistingMelee(typeC);

        AddDetection(typeC, MarketManager.Quality.MED);

        if (Coin.Toss())
        {
            BoostArmour(typeC, MarketManager.Quality.MED);
        }
        else
        {
            BoostResistance(typeC, MarketManager.Quality.MED);
        }

        if (Coin.Toss())
        {
            ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeD);
        }

        AddDetection(typeD, MarketManager.Quality.HIGH);
        BoostArmour(typeD, MarketManager.Quality.MED);
        BoostResistance(typeD, MarketManager.Quality.MED);
        AddToExistingMelee(typeD);

        //Vulerabilities for each type
        //Generally somewhat strong on these
        var vDM = ((ArtifactTemplateManager.DamageMethods[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods))).Shuffle().Take(1);
        // One damage method is drawn, plus one damage effect other than BASE and CYBER. A receives
        // both lists as drawn, C and D each receive one method and one effect, and B receives one
        // method but on a coin toss no effect.
        var vDE = ((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Where(e => e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);

        IntroduceVulnerabilities(typeA, vDM.ToList(), vDE.ToList());
        IntroduceVulnerabilities(typeB, vDM.Shuffle().Take(1).ToList(), vDE.Take(Coin.Toss() ? 0 : 1).ToList());
        IntroduceVulnerabilities(typeC, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
        IntroduceVulnerabilities(typeD, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
    }

    public void MorphDiseased(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
    {
        // Here B's characteristic flip is a coin toss, and every matched feature change is
        // applied, STEALTH included. C's extra melee is itself a coin toss, and C may grow to
        // LARGE. D gets armour or resistance at HIGH quality plus extra melee, with no stealth or
        // detection change.
        TryChangeVAWG(typeB);

        if (Coin.Toss())
        {
            TryChangeCharacteristic(typeB);
        }

        //For B and C, we will pick two features at random from the original, and use them
        var bchanges = TryMatchFeatureChange(typeB).Shuffle().Take(2);

        bool typeBHadStealth = false;
        bool typeBHadDetection = false;

        foreach (var bChange in bchanges)
        {
            DoFeatureChange(bChange, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
            if (bChange == FeatureChange.STEALTH)
            {
                typeBHadStealth = true;
            }
            else if (bChange == FeatureChange.DETECTION)
            {
                typeBHadDetection = true;
            }
        }

        AddToExistingMelee(typeB);

        //For typeC and typeD, pick two random features from existing features1 - choose some stats from type A to blend

        if (Coin.Toss())
        {
            ChangeSize(typeC, CharacteristicsManager.AgentSizes.LARGE);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeC);
        }

        if (Coin.Toss())
        {
            AddToExistingMelee(typeC);
        }

        // If B took STEALTH, C always gets camouflage; otherwise a coin toss decides. Detection
        // below follows the same rule with B's DETECTION.
        if (typeBHadStealth || Coin.Toss())
        {
            AddCamoflage(typeC, MarketManager.Quality.MED);
        }

        if (typeBHadDetection || Coin.Toss())
        {
            AddDetection(typeC, MarketManager.Quality.MED);
        }

        if (Coin.Toss())
        {
            BoostArmour(typeC, MarketManager.Quality.MED);
        }
        else
        {
            BoostResistance(typeC, MarketManager.Quality.MED);
        }

        if (Coin.Toss())
        {
            ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeD);
        }

        if (Coin.Toss())
        {
            BoostArmour(typeD, MarketManager.Quality.HIGH);
        }
        else
        {
            BoostResistance(typeD, MarketManager.Quality.HIGH);
        }

        AddToExistingMelee(typeD);

        //Vulerabilities for each type
        //Very strong on these
        var vDM = ((ArtifactTemplateManager.DamageMethods[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods))).Shuffle().Take(1);
        var vDE = ((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Where(e => e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);

        IntroduceVulnerabilities(typeA, vDM.ToList(), vDE.ToList());
        IntroduceVulnerabilities(typeB, vDM.Shuffle().Take(1).ToList(), vDE.Take(Coin.Toss() ? 0 : 1).ToList());
        IntroduceVulnerabilities(typeC, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
        IntroduceVulnerabilities(typeD, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
    }

    /// <summary>
    /// Here C and D get AddMelee, which can swap in a stronger body part, instead of
    /// AddToExistingMelee, and B gets no melee change. D always gets HIGH armour and HIGH
    /// resistance. D also gets camouflage and detection when B took them, or otherwise on a coin
    /// toss.
    /// </summary>
    public void MorphCritter(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
    {
        TryChangeVAWG(typeB);

        if (Dice.RollD6() == 6)
        {
            TryChangeCharacteristic(typeB);
        }    

        //For B and C, we will pick two features at random from the original, and use them
        var bchanges = TryMatchFeatureChange(typeB).Shuffle().Take(2);

        bool typeBHadStealth = false;
        bool typeBHadDetection = false;

        foreach (var bChange in bchanges)
        {
            DoFeatureChange(bChange, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
            if (bChange == FeatureChange.STEALTH)
            {
                typeBHadStealth = true;
            }
            else if (bChange == FeatureChange.DETECTION)
            {
                typeBHadDetection = true;
            }
        }
            

        //For typeC and typeD, pick two random features from existing features1 - choose some stats from type A to blend

        if (Coin.Toss())
        {
            ChangeSize(typeC, CharacteristicsManager.AgentSizes.MEDIUM);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeC);
        }

        AddMelee(typeC);

        if (typeBHadStealth || Coin.Toss())
        {
            AddCamoflage(typeC, MarketManager.Quality.MED);
        }

        if (typeBHadDetection || Coin.Toss())
        {
            AddDetection(typeC, MarketManager.Quality.MED);
        }

        if (Coin.Toss())
        {
            BoostArmour(typeC, MarketManager.Quality.MED);
        }
        else
        {
            BoostResistance(typeC, MarketManager.Quality.MED);
        }

        if (Coin.Toss())
        {
            ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeD);
        }

        if (typeBHadStealth || Coin.Toss())
        {
            AddCamoflage(typeD, MarketManager.Quality.HIGH);
        }

        if (typeBHadDetection || Coin.Toss())
        {
            AddDetection(typeD, MarketManager.Quality.HIGH);
        }

        BoostArmour(typeD, MarketManager.Quality.HIGH);
        BoostResistance(typeD, MarketManager.Quality.HIGH);
        AddMelee(typeD);

        //Vulerabilities for each type
        //Pretty strong on these
        var vDM = ((ArtifactTemplateManager.DamageMethods[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods))).Shuffle().Take(1);
        var vDE = ((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Where(e => e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);

        IntroduceVulnerabilities(typeA, vDM.ToList(), vDE.ToList());
        IntroduceVulnerabilities(typeB, vDM.Shuffle().Take(1).ToList(), vDE.Take(Coin.Toss() ? 0 : 1).ToList());
        IntroduceVulnerabilities(typeC, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
        IntroduceVulnerabilities(typeD, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
    }

    /// <summary>
    /// First builds accessible artifacts from templates on all four types, A included, before any
    /// feature helper reads or replaces accessibleArtifacts. No melee step runs for any type here,
    /// and D's armour or resistance is a coin toss at HIGH quality.
    /// </summary>
    public void MorphSupersoldier(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
    {
        typeA.GenerateAccessibleArtifactsFromTemplates();
        typeB.GenerateAccessibleArtifactsFromTemplates();
        typeC.GenerateAccessibleArtifactsFromTemplates();
        typeD.GenerateAccessibleArtifactsFromTemplates();

        TryChangeVAWG(typeB);

        if (Dice.RollD6() == 6)
        {
            TryChangeCharacteristic(typeB);
        }   

        //For B and C, we will pick two features at random from the original, and use them
        var bchanges = TryMatchFeatureChange(typeB).Shuffle().Take(2);

        bool typeBHadStealth = false;
        bool typeBHadDetection = false;

        foreach (var bChange in bchanges)
        {
            DoFeatureChange(bChange, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
            if (bChange == FeatureChange.STEALTH)
            {
                typeBHadStealth = true;
            }
            else if (bChange == FeatureChange.DETECTION)
            {
                typeBHadDetection = true;
            }
        }  

        //For typeC and typeD, pick two random features from existing features1 - choose some stats from type A to blend

        if (Coin.Toss())
        {
            ChangeSize(typeC, CharacteristicsManager.AgentSizes.MEDIUM);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeC);
        }

        if (typeBHadStealth || Coin.Toss())
        {
            AddCamoflage(typeC, MarketManager.Quality.MED);
        }

        if (typeBHadDetection || Coin.Toss())
        {
            AddDetection(typeC, MarketManager.Quality.MED);
        }

        if (Coin.Toss())
        {
            BoostArmour(typeC, MarketManager.Quality.MED);
        }
        else
        {
            BoostResistance(typeC, MarketManager.Quality.MED);
        }

        if (Coin.Toss())
        {
            ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
        }

        if (Coin.Toss())
        {
            BiasVAWGToHigh(typeD);
        }      

        //Not necessary for execution but would fit
        if (typeBHadStealth || Coin.Toss())
        {
            AddCamoflage(typeD, MarketManager.Quality.HIGH);
        }

        if (typeBHadDetection || Coin.Toss())
        {
            AddDetection(typeD, MarketManager.Quality.HIGH);
        }

        if (Coin.Toss())
        {
            BoostArmour(typeD, MarketManager.Quality.HIGH);
        }
        else
        {
            BoostResistance(typeD, MarketManager.Quality.HIGH);
        }

        //Vulerabilities for each type
        //Pretty strong on these
        var vDM = ((ArtifactTemplateManager.DamageMethods[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods))).Shuffle().Take(1);
        var vDE = ((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Where(e => e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);

        IntroduceVulnerabilities(typeA, vDM.ToList(), vDE.ToList());
        IntroduceVulnerabilities(typeB, vDM.Shuffle().Take(1).ToList(), vDE.Take(Coin.Toss() ? 0 : 1).ToList());
        IntroduceVulnerabilities(typeC, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
        IntroduceVulnerabilities(typeD, vDM.Shuffle().Take(1).ToList(), vDE.Shuffle().Take(1).ToList());
    }

    /// <summary>
    /// Builds a multi-line text summary covering the campaign, knowledge, enemy morphs, each
    /// deadnaut's info and each mission's location counts. It needs a current campaign and
    /// knowledge manager. Each deadnaut model must be a DeadnautAgentGameModel, or the as-cast
    /// gives null and GetInfo throws.
    /// </summary>
    public string DomainStatus()
    {
        StringBuilder sb = new StringBuilder();

        DomainGameModel dm = GetGameModel<DomainGameModel>();
        KnowledgeManager km = KnowledgeManager;
        Campaign c = CurrentCampaign;

        sb.AppendLine("Campaign: " + c.Name);
        sb.AppendLine("Gamestart Date: " + Campaign.GameStartDate.ToLongDateString());
        sb.AppendLine("Threat vector: " + c.PrimaryThreatVector);
        sb.AppendLine("Secondary vector: " + StringUtilities.JoinAsString(c.SecondaryThreatVectors.Select(t => t.ToString()), ",", true));
        sb.AppendLine("Current mission: " + c.CurrentMission);
        sb.AppendLine("Knowledge: " + km.KnowledgeAvailable);
        sb.AppendLine("Known: " + StringUtilities.JoinAsString(km.GetKnownItems().Select(i => i.name), ",", true));
        sb.AppendLine("Market: " + StringUtilities.JoinAsString(km.GetMarketItems().Select(i => i.name), ",", true));
        sb.AppendLine("Morphs: " + StringUtilities.JoinAsString(dm.EnemyTypes.Select(kvp => kvp.Key + " > " + kvp.Value), "; ", true));

        foreach (AgentGameModel a in dm.sectors.SelectMany(s => s.AllDeadnauts))
        {
            sb.AppendLine((a as DeadnautAgentGameModel).GetInfo());
        }

        foreach (Mission m in c.Missions)
        {
            sb.AppendLine("Mission: " + m.Title);

            try
            {
                // Each event is shown by the runtime type of its card template. Any exception
                // here, such as a null event list, skips only this line.
                sb.AppendLine("Chain: " + StringUtilities.JoinAsString(m.Events.Select(e => e.EventCardTemplate.GetType()), " >", true));
            }
            catch
            {

            }

            // The location lines are not inside the try, so a mission whose Location is null
            // throws.
            sb.AppendLine("Location: " + m.Location.Name);
            sb.AppendLine("Ship: " + m.Location.template.name);
            sb.AppendLine("Partitions: " + m.Location.PartitionsAccessibleRoomsOnly.Count);
            sb.AppendLine("Portals/artifacts: " + m.Location.GetAllPortalsOrMissionArtifacts().Count);
            sb.AppendLine("Placed threats: " + m.Location.GetAllEnemiesOrStartMarkers().Count);
            sb.AppendLine("Power cores: " + m.Location.PowerGraph.Count);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns a new dictionary built from the store, so changes to it do not reach the store. With
    /// no current domain it returns an empty dictionary.
    /// </summary>
    public static Dictionary<string, string> GetAllGameStateData()
    {
        if (CurrentDomain == null)
        {
            return new Dictionary<string, string>();
        }

        return CurrentDomain.gameStateData.ToDictionary(x => x.Key, x => x.Value);
    }

    /// <summary>
    /// Clears the store and then adds every pair from data, so the result holds exactly the given
    /// pairs. With no current domain the call does nothing.
    /// </summary>
    public static void SetAllGameStateData(Dictionary<string, string> data)
    {
        if (CurrentDomain == null)
        {
            return;
        }

        CurrentDomain.gameStateData.Clear();

        data.ForEach(x => CurrentDomain.gameStateData.Add(x.Key, x.Value));
    }

    /// <summary>
    /// Returns null both when there is no current domain and when the key is absent, so a caller
    /// cannot tell the two cases apart.
    /// </summary>
    public static string GetGameStateData(string key)
    {
        if (CurrentDomain == null)
        {
            return null;
        }

        if (!CurrentDomain.gameStateData.ContainsKey(key))
        {
            return null;
        }

        return CurrentDomain.gameStateData[key];
    }

    /// <summary>
    /// Remove followed by Add acts as an insert-or-replace for the key. False means only that there
    /// was no current domain. A null key throws from Remove.
    /// </summary>
    public static bool SetGameStateData(string key, string data)
    {
        if (CurrentDomain == null)
        {
            return false;
        }

        CurrentDomain.gameStateData.Remove(key);
        CurrentDomain.gameStateData.Add(key, data);

        return true;
    }

    /// <summary>
    /// When the static field is empty, this looks up EntityManager's single DomainGameEntity and
    /// caches it. The static accessors above treat a null result as having no domain.
    /// </summary>
    public static DomainGameEntity CurrentDomain
    {
        get
        {
            if (currentDomain == null)
            {                
                currentDomain = EntityManager.GetSingleEntityOfType<DomainGameEntity>();
            }
         
            return currentDomain;
        }        
    }

    /// <summary>
    /// Collects the sector entities whose ParentDomain is this domain, copies them into an array
    /// and caches it. Sectors owned by another domain are skipped, while a sector with no parent
    /// domain throws.
    /// </summary>
    public SectorGameEntity[] Sectors
    {
        get
        {
            if (cachedSectors == null)
            {
                // The pooled list is disposed when the using block ends, after its contents have
                // been copied into the cached array.
                using (var _ = new PooledList<SectorGameEntity>())
                {
                    foreach (SectorGameEntity sect in EntityManager.GetEntitiesOfType<SectorGameEntity>())
                    {
                        if (sect.ParentDomain == this)
                        {
                            _.Add(sect);
                        }
                        else if (sect.ParentDomain == null)
                        {
                            throw new Exception("Sector exists with no parent domain! You must assign a parent domain to all generated sectors!");
                        }
                    }

                    cachedSectors = _.ToArray();
                }
            }

            return cachedSectors;
        }
    }

    /// <summary>
    /// When a domain is current, this recycles every location entity, then every sector entity,
    /// then the domain, all found by type through EntityManager. The static reference is cleared in
    /// every case, so the next domain's OnAwake can succeed.
    /// </summary>
    public static void UnloadDomain()
    {
        if (currentDomain != null)
        {
            EntityManager.GetEntitiesOfType<LocationGameEntity>()
                         .ForEach(x => x.Recycle(true));

            EntityManager.GetEntitiesOfType<SectorGameEntity>()
                         .ForEach(x => x.Recycle(true));

            currentDomain.Recycle(true);
        }

        currentDomain = null;
    }

    /// <summary>
    /// Registers the first domain to wake as current, and a second one throws. UnloadDomain must
    /// therefore run before another domain is created.
    /// </summary>
    protected override void OnAwake()
	{
		if (currentDomain == null)
		{
			currentDomain = this;
		}
		else
		{
			throw new Exception("Only one domain can exist!");
		}
	}
}
