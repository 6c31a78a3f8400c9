/*
 * Builds in-memory template registries from database views and stores the results in the shared
 * agents, actions, cultures, characteristics and backstory managers. Each Initialise method reads
 * rows through PullDataFromView and turns name columns into enum values with case-insensitive
 * Enum.Parse. InitialiseAgents reads what InitialiseActions, InitialiseCultures and
 * InitialiseCharacteristics build, so those must run first, and the artifacts manager must already
 * hold body parts, compositions, damage effects, damage methods and artifact templates. Several
 * loops build one object from many rows, one attribute, bias or phase link per row. An unknown
 * enum name, a missing lookup key or a duplicate dictionary key throws and stops loading partway.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Data;

public partial class RootTemplateManager : Singleton<RootTemplateManager>
{
    //Inits

    public void InitialiseAgents()
    {
        //Agent Situation Factors
        DataTable situationFactors = PullDataFromView("vwSituationFactors");
        // Each row becomes one SituationFactor, keyed by the enum value parsed from short_name
        // rather than by id. Add throws ArgumentException if two rows parse to the same enum
        // value, and Enum.Parse throws on a short_name that matches no member, ignoring case.
        foreach (DataRow factorRow in situationFactors.Rows)
        {
            SituationFactor newFactor = new SituationFactor();
            newFactor.id = Convert.ToInt32(factorRow["id"]);
            newFactor.name = (string)factorRow["name"];
            newFactor.desc = (string)factorRow["desc"];
            newFactor.type = (AgentManager.SituationFactors)Enum.Parse(typeof(AgentManager.SituationFactors), (string)factorRow["short_name"], true);
            this.agents.SituationFactorLookup.Add(newFactor.type, newFactor);
        }

        //Agent Templates
        int currentID = -1;
        // Rows come one per agent attribute, so a new template is started only when agent_id
        // differs from the previous row. This depends on the view returning all rows of one agent
        // next to each other. Ids 5, 5, 7 give two templates, but 5, 7, 5 would build and register
        // a second template for agent 5. The -1 start value assumes no agent has id -1; otherwise
        // template would still be null on the first row.
        AgentTemplate template = null;
        // Unlike the situation factors, this read is given activePackages and the agent_package_id
        // column, so which templates get registered depends on the active packages.
        foreach (DataRow baseAgent in PullDataFromView("vwTemplateAllAgents", this.activePackages, "agent_package_id").Rows)
        {
            int agentID = Convert.ToInt32(baseAgent["agent_id"]);
            if (agentID != currentID)
            {
                currentID = agentID;
                template = new AgentTemplate();
                template.id = currentID;
                template.name = (string)baseAgent["agent_name"];
                template.desc = (string)baseAgent["agent_desc"];
                // Name, description, allocation, class, variant and flags come only from the first
                // row of each agent. Differing values on its later rows are ignored.
                template.maxVAWGAllocation = Convert.ToInt32(baseAgent["max_attributes"]);
                template.baseAgentType = (AgentTemplate.AgentClasses)Enum.Parse(typeof(AgentTemplate.AgentClasses), (string)baseAgent["base_type_name"], true);
                template.baseVariantType = (AgentTemplate.AgentVariants)Enum.Parse(typeof(AgentTemplate.AgentVariants), (string)baseAgent["base_variant_name"], true);
                template.IsBaseVariantTemplate = Convert.ToBoolean(baseAgent["is_base"]);
                template.canWieldArtifacts = Convert.ToBoolean(baseAgent["can_wield_artifacts"]);
                template.canWearSuit = Convert.ToBoolean(baseAgent["can_wear_suit"]);
                // The template is registered before its attribute rows are applied, so later rows
                // keep filling the object that is already registered.
                this.agents.RegisterTemplate(template);
            }
            //Attributes Min/Max/Biases
            AgentTemplate.Attributes att = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), (string)baseAgent["att_name"], true);
            int min = Convert.ToInt32(baseAgent["att_min"]);
            int max = Convert.ToInt32(baseAgent["att_max"]);
            // Indexer assignment rather than Add, so a repeated attribute for the same agent
            // overwrites the earlier pair instead of throwing. Index 0 holds the minimum and index
            // 1 the maximum: att_min 3 and att_max 8 store {3, 8}.
            template.MinMaxAttributes[att] = new int[2] { min, max };
            AgentTemplate.Biases attBias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)baseAgent["att_bias"], true);
            // The bias is parsed per row from att_bias and stored per attribute, so each attribute
            // row sets both its range and its bias.
            template.AttributeBiases[att] = attBias;
        }

        //Agent AltNames
        foreach (DataRow altName in PullDataFromView("vwTemplateAgentsAltNames").Rows)
        {
            // Alt names are read without any package or agent filter. Each name is given to every
            // base template of the parsed variant, so one row can add a name to several templates.
            string name = (string)altName["alt_name"];
            AgentTemplate.AgentVariants variant = (AgentTemplate.AgentVariants)Enum.Parse(typeof(AgentTemplate.AgentVariants), (string)altName["variant"], true);
            HashSet<AgentTemplate> baseFormTemplates = this.agents.GetBaseAgentTemplatesOfVariant(variant);
            // A variant with no base templates stops loading with an exception. Every variant
            // named in this view therefore needs at least one registered base template, which the
            // template loop above must already have registered.
            if(baseFormTemplates.Count == 0)
            {
                throw new System.Exception("Could not agent variantns for " + variant);
            }
            foreach(var t in baseFormTemplates)
            {
                t.AltDisplayNames.Add(name);
            }
        }
        
        //Agent Actions
        foreach (DataRow action in PullDataFromView("vwTemplateAgentsActions", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            // The remaining agent views are read with GetRegisteredAgentIDs and the agent_id
            // column, so they must run after the template loop has registered every agent.
            int agentID = Convert.ToInt32(action["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(agentID);
            // The parsed action is looked up in registeredActions below, which InitialiseActions
            // fills. An action with no entry there throws KeyNotFoundException.
            ActionManager.ACTIONS actionName = (ActionManager.ACTIONS)Enum.Parse(typeof(ActionManager.ACTIONS), (string)action["action_name"], true);
            bool itemRequired = Convert.ToBoolean(action["item_required"]);
            bool isPassive = Convert.ToBoolean(action["passive"]);
            // The passive flag chooses which of the two dictionaries receives the action, and
            // item_required is stored as the value. Add throws if the same action is listed twice
            // in the same dictionary for one agent.
            if (isPassive)
            {
                agent.passiveActions.Add(this.actions.registeredActions[actionName], itemRequired);
            }
            else
            {
                agent.activeActions.Add(this.actions.registeredActions[actionName], itemRequired);
            }
        }

        //Agent Culture Biases
        foreach (DataRow cultureBias in PullDataFromView("vwTemplateAgentsCultureBiases", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int agentID = Convert.ToInt32(cultureBias["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(agentID);
            CultureManager.AgentCultureDimensions cultureDimensionEnum = (CultureManager.AgentCultureDimensions)Enum.Parse(typeof(CultureManager.AgentCultureDimensions),(string)cultureBias["dimension_name"], true);
            AgentTemplate.Biases bias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)cultureBias["bias_name"], true);
            // The culture dimension object is found by searching dimensions for a matching
            // dimensionType, so InitialiseCultures must have run; First throws
            // InvalidOperationException when none matches. Indexer assignment lets a later row for
            // the same agent and dimension replace the earlier bias.
            agent.cultureBiases[this.cultures.dimensions.Where(d => d.dimensionType == cultureDimensionEnum).First()] = bias;
        }

        //Agent Characteristic Biases
        foreach (DataRow characteristicBias in PullDataFromView("vwTemplateAgentsCharacteristicBiases", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int agentID = Convert.ToInt32(characteristicBias["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(agentID);
            CharacteristicsManager.AgentCharacteristicDimensions characteristicDimensionEnum = (CharacteristicsManager.AgentCharacteristicDimensions)Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristicDimensions),(string)characteristicBias["dimension_name"], true);
            AgentTemplate.Biases bias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)characteristicBias["bias_name"], true);
            // Same search-and-assign pattern as the culture biases, against the dimensions list
            // that InitialiseCharacteristics fills.
            agent.characteristicBiases[this.characteristics.dimensions.Where(d => d.dimensionType == characteristicDimensionEnum).First()] = bias;
        }

        //Agent Sizes
        foreach (DataRow bodySize in PullDataFromView("vwTemplateAgentsBodySizes", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int agentID = Convert.ToInt32(bodySize["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(agentID);
            CharacteristicsManager.AgentSizes bodySizeEnum = (CharacteristicsManager.AgentSizes)Enum.Parse(typeof(CharacteristicsManager.AgentSizes), (string)bodySize["size_name"], true);
            int weighting = Convert.ToInt32(bodySize["weight"]);
            // Sizes are matched by type in the bodySizes list built by InitialiseCharacteristics.
            // The weight is keyed by the BodySize object, and a repeated size for one agent
            // overwrites the earlier weight.
            agent.bodySizeWeights[this.characteristics.bodySizes.Where(s => s.type == bodySizeEnum).First()] = weighting;
        }

        //Agent Body Parts Numbers
        foreach (DataRow bodyPartNumber in PullDataFromView("vwTemplateAgentsBodyPartNumbers", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int agentID = Convert.ToInt32(bodyPartNumber["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(agentID);
            ArtifactTemplateManager.BodyParts partType = (ArtifactTemplateManager.BodyParts)Enum.Parse(typeof(ArtifactTemplateManager.BodyParts), (string)bodyPartNumber["part_name"], true);
            int min = Convert.ToInt32(bodyPartNumber["min"]);
            int max = Convert.ToInt32(bodyPartNumber["max"]);
            bool symmetry = Convert.ToBoolean(bodyPartNumber["symmetry"]);
            // bodyPartTypes is indexed directly, so a part name parsed to a value without an entry
            // throws KeyNotFoundException. The range and the symmetry flag go into two
            // dictionaries keyed by the same BodyPart object.
            BodyPart part = this.artifacts.bodyPartTypes[partType];
            // Index 0 is the minimum count and index 1 the maximum, as in MinMaxAttributes.
            agent.bodyPartsMinMax[part] = new int[2] { min,max };
            agent.bodyPartSymmetry[part] = symmetry;
        }

        //Agent Body Parts Preferences
        foreach (DataRow preference in PullDataFromView("vwTemplateAgentsBodyPartPreferences", this.agents.GetRegisteredAgentIDs(),"agent_id").Rows)
        {
            int id = Convert.ToInt32(preference["agent_id"]);
            AgentTemplate specificAgent = this.agents.GetAgentTemplate(id);
            int artifact_id = Convert.ToInt32(preference["artifact_id"]);
            int weight = Convert.ToInt32(preference["weight"]); 
            // Finds the artifact template by a linear search over ArtifactTemplates. An
            // artifact_id with no template makes First throw, whereas the accessible-artifacts
            // loop below skips such rows.
            ArtifactTemplate artifactNeeded = this.artifacts.ArtifactTemplates.Where(t => t.id == artifact_id).First();
            specificAgent.bodyPartTemplatePreferences[artifactNeeded] = weight;
        }

        //Agent Motilities
        foreach (DataRow motility in PullDataFromView("vwTemplateAgentsMotilities", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int agentID = Convert.ToInt32(motility["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(agentID);
            CharacteristicsManager.AgentMotilities motilityEnum = (CharacteristicsManager.AgentMotilities)Enum.Parse(typeof(CharacteristicsManager.AgentMotilities), (string)motility["motility_name"], true);
            int weighting = Convert.ToInt32(motility["weight"]);
            // Motilities are matched by type in the list built by InitialiseCharacteristics; a
            // repeated motility for one agent overwrites its weight.
            agent.motilityWeights[this.characteristics.motilities.Where(m => m.type == motilityEnum).First()] = weighting;
        }

        //Body Composition Weights
        foreach (DataRow composition in PullDataFromView("vwTemplateAgentsBodyCompositions", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(composition["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(id);
            ArtifactTemplateManager.CompositionTypes comType = (ArtifactTemplateManager.CompositionTypes)Enum.Parse(typeof(ArtifactTemplateManager.CompositionTypes), (string)composition["composition_name"], true);
            int weighting = Convert.ToInt32(composition["weight"]);
            // bodyCompositionTypes, damageEffects and damageMethods are indexed directly by enum
            // value here and below. Each must hold an entry for every value these views name, or
            // loading throws KeyNotFoundException.
            agent.bodyCompositionWeights[this.artifacts.bodyCompositionTypes[comType]] = weighting;
        }

        //Damage Defenses
        foreach (DataRow defense in PullDataFromView("vwTemplateAgentsDamageEffectDefense", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(defense["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(id);
            ArtifactTemplateManager.DamageEffects damageEffect = (ArtifactTemplateManager.DamageEffects)Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)defense["effect_name"], true);
            int weighting = Convert.ToInt32(defense["weight"]);
            // Defense and offense weights go into separate dictionaries, even though both are
            // keyed by the same damage effect objects.
            agent.damageEffectDefenseWeights[this.artifacts.damageEffects[damageEffect]] = weighting;
        }

        //Damage Offenses
        foreach (DataRow offense in PullDataFromView("vwTemplateAgentsDamageEffectOffense", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(offense["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(id);
            ArtifactTemplateManager.DamageEffects damageEffect = (ArtifactTemplateManager.DamageEffects)Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)offense["effect_name"], true);
            int weighting = Convert.ToInt32(offense["weight"]);
            agent.damageEffectOffenseWeights[this.artifacts.damageEffects[damageEffect]] = weighting;
        }

        //DamageOffenseMethod
        foreach (DataRow offense in PullDataFromView("vwTemplateAgentsDamageMethodOffense", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(offense["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(id);
            ArtifactTemplateManager.DamageMethods damageMethod = (ArtifactTemplateManager.DamageMethods)Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)offense["method_name"], true);
            int weighting = Convert.ToInt32(offense["weight"]);
            // Method weights are split into offense and defense the same way the damage effects
            // are.
            agent.damageMethodOffenseWeights[this.artifacts.damageMethods[damageMethod]] = weighting;
        }
        //DamageDefenseMethod
        foreach (DataRow defense in PullDataFromView("vwTemplateAgentsDamageMethodDefense", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(defense["agent_id"]);
            AgentTemplate agent = this.agents.GetAgentTemplate(id);
            ArtifactTemplateManager.DamageMethods damageMethod = (ArtifactTemplateManager.DamageMethods)Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)defense["method_name"], true);
            int weighting = Convert.ToInt32(defense["weight"]);
            agent.damageMethodDefenseWeights[this.artifacts.damageMethods[damageMethod]] = weighting;
        }

        //Agent Genders
        foreach (DataRow gender in PullDataFromView("vwTemplateAgentsGenders", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(gender["agent_id"]);
            string genderName = (string)gender["gender_name"];
            int weighting = Convert.ToInt32(gender["weight"]);
            AgentTemplate.Genders gen = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), genderName, true);
            AgentTemplate currentAgent = this.agents.GetAgentTemplate(id);
            // Each gender row sets that gender's weight and also creates its empty first-name
            // table. Add throws if one agent lists the same gender twice.
            currentAgent.genderWeights.Add(gen, weighting);
            currentAgent.firstNamesByGender.Add(gen, new Dictionary<string, int>());
        }

        //Agent FirstNames
        foreach (DataRow firstName in PullDataFromView("vwTemplateAgentsFirstNames", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(firstName["agent_id"]);
            string name = (string)firstName["first_name"];
            string genderName = (string)firstName["gender_name"];
            int weighting = Convert.ToInt32(firstName["weight"]);
            AgentTemplate.Genders gen = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), genderName, true);
            AgentTemplate currentAgent = this.agents.GetAgentTemplate(id);
            // A gender's first-name table exists only if the genders loop saw that gender for this
            // agent, so this loop must stay after it. A first name for an unlisted gender throws
            // KeyNotFoundException, and a repeated name within one gender throws on Add.
            currentAgent.firstNamesByGender[gen].Add(name, weighting);
        }

        //Agent SecondNames
        foreach (DataRow secondName in PullDataFromView("vwTemplateAgentsSecondNames", this.agents.GetRegisteredAgentIDs(), "agent_id").Rows)
        {
            int id = Convert.ToInt32(secondName["agent_id"]);
            string name = (string)secondName["second_name"];
            int weighting = Convert.ToInt32(secondName["weight"]);
            // Second names are not split by gender. A repeated name for one agent throws on Add.
            this.agents.GetAgentTemplate(id).secondNames.Add(name,weighting);
        }

        //Agent Artifacts
        foreach( DataRow agentArtifact in PullDataFromView("vwTemplateAgentsAccessibleArtifacts").Rows)
        {
            ArtifactTemplate artifactTemplate;
            // This view is read without the registered agent ids. Rows whose artifact id is
            // missing from ArtifactTemplateIDLookup are skipped instead of throwing.
            if(!this.artifacts.ArtifactTemplateIDLookup.TryGetValue(Convert.ToInt32(agentArtifact["artifact"]),out artifactTemplate))
            {
                continue;
            }
            AgentTemplate agent = this.agents.GetAgentTemplate(Convert.ToInt32(agentArtifact["agent"]));
            // Rows naming an agent that GetAgentTemplate returns null for are skipped as well.
            if(agent == null)
            {
                continue;
            }
            // A new ArtifactGameModel is built from the template for each row and used as the
            // dictionary key, with the row's weight as the value.
            ArtifactGameModel artifactEntry = new ArtifactGameModel();
            artifactEntry.FromTemplate(artifactTemplate);
            agent.accessibleArtifacts.Add(artifactEntry, Convert.ToInt32(agentArtifact["weight"]));
        }
    }

    /// <summary>
    /// Builds Action objects from rows that each carry one attribute bonus, read with
    /// activePackages and the package_id column. A new Action starts when action_id changes.
    /// Because registeredActions.Add throws on a repeated action type, the rows for one action must
    /// be adjacent: ids 1, 1, 2 load two actions, while 1, 2, 1 throws on the third row.
    /// </summary>
    public void InitialiseActions()
    {
        DataTable vanillaActions = PullDataFromView("vwActionAttributes", this.activePackages, "package_id");
        int currentID = -1;
        // Starts as a throwaway instance so newAction is never null. The first row replaces it as
        // long as that row's action_id is not -1.
        Action newAction = new Action();
        foreach (DataRow action in vanillaActions.Rows)
        {
            int actionID = Convert.ToInt32(action["action_id"]);
            if (actionID != currentID)
            {
                currentID = actionID;
                newAction = new Action();
                newAction.id = currentID;
                newAction.type = (ActionManager.ACTIONS)Enum.Parse(typeof(ActionManager.ACTIONS), (string)action["action_name"], true);
                newAction.desc = (string)action["action_desc"];
                this.actions.registeredActions.Add(newAction.type, newAction);
            }
            AgentTemplate.Attributes att = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), (string)action["attribute_name"], true);
            int bonus = Convert.ToInt32(action["bonus"]);
            // Each row sets one attribute's bonus on the current action; a repeated attribute
            // overwrites the earlier bonus.
            newAction.VAWGbonus[att] = bonus;
        }
    }

    /// <summary>
    /// Loads aspects before dimensions because each dimension links a low and a high aspect by id
    /// through aspectIDLookup. That lookup is read only after RegisterAspect has been called for
    /// every aspect row. InitialiseAgents later searches dimensions by dimensionType.
    /// </summary>
    public void InitialiseCultures()
    {
        //Aspects
        foreach (DataRow aspect in PullDataFromView("vwCultureAspects").Rows)
        {
            CultureAspect newAspect = new CultureAspect();
            newAspect.id = Convert.ToInt32(aspect["id"]);
            newAspect.name = (string)aspect["name"];
            // The enum value is parsed from the name column itself, so each name must spell an
            // AgentCultureAspects member, ignoring case.
            newAspect.aspectType = (CultureManager.AgentCultureAspects)Enum.Parse(typeof(CultureManager.AgentCultureAspects), newAspect.name, true);
            newAspect.desc = (string)aspect["desc"];
            this.cultures.RegisterAspect(newAspect);
        }

        //Dimensions
        foreach (DataRow dimension in PullDataFromView("vwCultureDimensions").Rows)
        {
            CultureDimension newDimension = new CultureDimension();
            newDimension.id = Convert.ToInt32(dimension["id"]);
            newDimension.name = (string)dimension["name"];
            newDimension.dimensionType = (CultureManager.AgentCultureDimensions)Enum.Parse(typeof(CultureManager.AgentCultureDimensions), newDimension.name, true);
            // aspectIDLookup is indexed directly, so a low or high id with no registered aspect
            // throws KeyNotFoundException.
            newDimension.lowAspect = this.cultures.aspectIDLookup[Convert.ToInt32(dimension["low"])];
            newDimension.highAspect = this.cultures.aspectIDLookup[Convert.ToInt32(dimension["high"])];
            this.cultures.dimensions.Add(newDimension);
        }

    }

    /// <summary>
    /// Uses the same aspect-then-dimension order as InitialiseCultures, then fills the bodySizes
    /// and motilities lists. InitialiseAgents searches those lists by type when it reads body size
    /// and motility weights.
    /// </summary>
    public void InitialiseCharacteristics()
    {
        //Aspects
        foreach (DataRow aspect in PullDataFromView("vwCharacteristicAspects").Rows)
        {
            CharacteristicAspect newAspect = new CharacteristicAspect();
            newAspect.id = Convert.ToInt32(aspect["id"]);
            newAspect.name = (string)aspect["name"];
            newAspect.aspectType = (CharacteristicsManager.AgentCharacteristics)Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristics), newAspect.name, true);
            newAspect.desc = (string)aspect["desc"];
            this.characteristics.RegisterAspect(newAspect);
        }

        //Dimensions
        foreach (DataRow dimension in PullDataFromView("vwCharacteristicDimensions").Rows)
        {
            CharacteristicDimension newDimension = new CharacteristicDimension();
            newDimension.id = Convert.ToInt32(dimension["id"]);
            newDimension.name = (string)dimension["name"];
            newDimension.dimensionType = (CharacteristicsManager.AgentCharacteristicDimensions)Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristicDimensions), newDimension.name, true);
            // Low and high aspect ids must refer to aspects registered by the loop above, or the
            // indexer throws.
            newDimension.lowAspect = this.characteristics.aspectIDLookup[Convert.ToInt32(dimension["low"])];
            newDimension.highAspect = this.characteristics.aspectIDLookup[Convert.ToInt32(dimension["high"])];
            this.characteristics.dimensions.Add(newDimension);
        }

        //Sizes
        foreach (DataRow size in PullDataFromView("vwBodySizes").Rows)
        {
            BodySize s = new BodySize();
            s.id = Convert.ToInt32(size["id"]);
            s.name = (string)size["name"];
            s.desc = (string)size["desc"];
            // Rank is stored alongside the name so sizes can be ordered independently of their
            // ids.
            s.rank = Convert.ToInt32(size["rank"]);
            // The type comes from the name column, so each size name must match an AgentSizes
            // member.
            s.type = (CharacteristicsManager.AgentSizes)Enum.Parse(typeof(CharacteristicsManager.AgentSizes), s.name, true);
            this.characteristics.bodySizes.Add(s);
        }

        //Motililties
        foreach (DataRow motility in PullDataFromView("vwMotilities").Rows)
        {
            Motility m = new Motility();
            m.id = Convert.ToInt32(motility["id"]);
            m.name = (string)motility["name"];
            m.desc = (string)motility["desc"];
            // As with sizes, the motility type is parsed from the name column.
            m.type = (CharacteristicsManager.AgentMotilities)Enum.Parse(typeof(CharacteristicsManager.AgentMotilities), m.name, true);
            this.characteristics.motilities.Add(m);
        }
    }

    /// <summary>
    /// Loads phases first, because trainer, flaw, relationship mod, attribute adjustment and
    /// situation adjustment rows all resolve their phase through RegisteredPhasesIDLookup. Trainers
    /// and skills come next, followed by the links between them. Only the trainer read is given
    /// activePackages.
    /// </summary>
    public void InitialiseBackstory()
    {
        //Phases
        foreach (DataRow registeredBackstoryPhase in PullDataFromView("vwPhases").Rows)
        {
            BackstoryPhase newPhase = new BackstoryPhase();
            newPhase.phaseId = Convert.ToInt32(registeredBackstoryPhase["id"]);
            newPhase.name = (string)registeredBackstoryPhase["name"];
            newPhase.desc = (string)registeredBackstoryPhase["desc"];
            newPhase.cost = Convert.ToInt32(registeredBackstoryPhase["cost"]);
            newPhase.minAge = Convert.ToInt32(registeredBackstoryPhase["min_age"]);
            newPhase.maxAge = Convert.ToInt32(registeredBackstoryPhase["max_age"]);
            newPhase.yearsAdded = Convert.ToInt32(registeredBackstoryPhase["years"]);
            // The phase is registered by its id, which the association loops below use as the
            // lookup key.
            this.backstory.RegisterPhase(newPhase);
        }
        //Trainers
        foreach (DataRow trainer in PullDataFromView("vwTrainers",this.activePackages,"package_id").Rows)
        {
            // Trainers are the only backstory rows read with activePackages and the package_id
            // column. The association loops check RegisteredTrainersIDLookup and skip trainer ids
            // that were not registered here.
            int id = Convert.ToInt32(trainer["trainer_id"]);
            string trainerName = (string)trainer["trainer_name"];
            string desc = (string)trainer["trainer_desc"];
            int cost = Convert.ToInt32(trainer["cost"]);
            BackstoryTrainer newTrainer = new BackstoryTrainer(trainerName, desc, id, cost);
            this.backstory.RegisterTrainer(newTrainer);
        }

        //Trainer / Phase Associations
        foreach (DataRow trainerPhase in PullDataFromView("vwPhaseTrainers").Rows)
        {
            int trainerID = Convert.ToInt32(trainerPhase["trainer_id"]);
            int phaseID = Convert.ToInt32(trainerPhase["phase_id"]);
            if (this.backstory.RegisteredTrainersIDLookup.ContainsKey(trainerID))
            {
                // Only the trainer id is checked. An unknown phase id throws KeyNotFoundException.
                this.backstory.RegisteredTrainersIDLookup[trainerID].AssociateToPhase(this.backstory.RegisteredPhasesIDLookup[phaseID]);
            }
        }


        //Skills
        int currentID = -1;
        // Throwaway instance so newSkill is never null, as with newAction in InitialiseActions.
        BackstorySkill newSkill = new BackstorySkill();
        foreach (DataRow skillsAndBoosts in PullDataFromView("vwSkillsAndAttributes").Rows)
        {
            int id = Convert.ToInt32(skillsAndBoosts["skill_id"]);
            // Grouped by skill_id like actions: a new skill is registered when the id changes, and
            // each row adds one attribute bonus. The rows for one skill therefore need to be
            // adjacent in the view.
            if (id != currentID)
            {
                currentID = id;
                newSkill = new BackstorySkill();
                newSkill.skillId = currentID;
                newSkill.name = (string)skillsAndBoosts["skill_name"];
                newSkill.desc = (string)skillsAndBoosts["skill_desc"];
                // The label is parsed from skill_name, so each skill name must match a Skills
                // member.
                newSkill.label = (Skills)Enum.Parse(typeof(Skills), newSkill.name, true);
                newSkill.boostDesc = (string)skillsAndBoosts["boost_desc"];
                newSkill.reduceDesc = (string)skillsAndBoosts["lower_desc"];
                this.backstory.RegisterSkill(newSkill);
            }
            AgentTemplate.Attributes att = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), (string)skillsAndBoosts["attribute_name"], true);
            int bonus = Convert.ToInt32(skillsAndBoosts["attribute_bonus"]);
            // A repeated attribute for the same skill overwrites the earlier bonus.
            newSkill.VAWGBonuses[att] = bonus;
        }

        //Trainer-Skill Associations
        foreach (DataRow trainerSkills in PullDataFromView("vwTrainersSkills").Rows)
        {
            int trainerID = Convert.ToInt32(trainerSkills["trainer_id"]);
            int skillID = Convert.ToInt32(trainerSkills["skill_id"]);
            int boost = Convert.ToInt32(trainerSkills["bonus"]);
            if(this.backstory.RegisteredTrainersIDLookup.ContainsKey(trainerID))
            {
                // Unregistered trainers are skipped, but a skill id missing from
                // RegisteredSkillsIDLookup throws KeyNotFoundException.
                this.backstory.RegisteredTrainersIDLookup[trainerID].AssociateSkill(this.backstory.RegisteredSkillsIDLookup[skillID], boost);
            }
        }

        //Associate Boosts
        foreach (DataRow skillActions in PullDataFromView("vwSkillsActions").Rows)
        {
            int skillID = Convert.ToInt32(skillActions["skill_id"]);
            ActionManager.ACTIONS action = (ActionManager.ACTIONS)Enum.Parse(typeof(ActionManager.ACTIONS), (string)skillActions["action_name"], true);
            // The skill id is not checked, so it must belong to a skill registered above. The
            // action name is only parsed to an enum value and is not looked up in
            // registeredActions.
            this.backstory.RegisteredSkillsIDLookup[skillID].ActionBoosts.Add(action);
        }
        
        //Backstory Flaws
        foreach (DataRow flaw in PullDataFromView("vwTemplateBackstoryFlaws").Rows)
        {
            int id = Convert.ToInt32(flaw["id"]);
            int phaseID = Convert.ToInt32(flaw["phase"]);
            BackstoryFlaw registeredFlaw;
            // Each row pairs a flaw with one phase. The flaw is created and registered the first
            // time its id is seen and reused after that, so its rows need not be adjacent. Rows
            // (4, phase 1) and (4, phase 3) give one flaw linked to two phases, with name, desc
            // and cost taken from the first row.
            if (!this.backstory.RegisteredFlawsIDLookup.TryGetValue(id, out registeredFlaw))
            {
                string name = (string)flaw["name"];
                string desc = (string)flaw["desc"];
                int cost = Convert.ToInt32(flaw["cost"]);
                FLAWS flawEnum = (FLAWS)Enum.Parse(typeof(FLAWS), (string)flaw["short_name"], true);
                registeredFlaw = new BackstoryFlaw(name, desc, id, flawEnum, cost);
                this.backstory.RegisterFlaw(registeredFlaw);
            }
            // The phase id is not checked, so it must belong to a phase registered at the start of
            // this method.
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[phaseID];
            registeredFlaw.AssociatePhase(phase);
        }

        //Relationship Mods
        foreach (DataRow relmod in PullDataFromView("vwTemplateBackstoryRelmods").Rows)
        {
            int id = Convert.ToInt32(relmod["id"]);
            int phaseID = Convert.ToInt32(relmod["phase"]);
            BackstoryRelMod registeredRelMod;
            // Same first-seen pattern as the flaws, keyed through
            // RegisteredRelationshipModsIDLookup.
            if (!this.backstory.RegisteredRelationshipModsIDLookup.TryGetValue(id, out registeredRelMod))
            {
                string name = (string)relmod["name"];
                string desc = (string)relmod["desc"];
                int cost = Convert.ToInt32(relmod["cost"]);
                registeredRelMod = new BackstoryRelMod(name, desc, id, cost);
                this.backstory.RegisterRelmod(registeredRelMod);
            }
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[phaseID];
            registeredRelMod.AssociatePhase(phase);
        }

        //Attrib Adjustments
        foreach (DataRow attribAdj in PullDataFromView("vwTemplateBackstoryAttribAdjustments").Rows)
        {
            int id = Convert.ToInt32(attribAdj["id"]);
            int phaseID = Convert.ToInt32(attribAdj["phase"]);
            BackstoryAttribAdj registeredAttribAdj;
            // Same first-seen pattern again, keyed through RegisteredAttribAdjIDLookup.
            if (!this.backstory.RegisteredAttribAdjIDLookup.TryGetValue(id, out registeredAttribAdj))
            {
                string name = (string)attribAdj["name"];
                string desc = (string)attribAdj["desc"];
                int cost = Convert.ToInt32(attribAdj["cost"]);
                registeredAttribAdj = new BackstoryAttribAdj(name, desc, id, cost);
                this.backstory.RegisterAttribAdj(registeredAttribAdj);
            }
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[phaseID];
            registeredAttribAdj.AssociatePhase(phase);
        }
        //SitPrefAdj
        foreach (DataRow sitPrefAdj in PullDataFromView("vwTemplateBackstorySituationAdjustments").Rows)
        {
            int id = Convert.ToInt32(sitPrefAdj["id"]);
            int phaseID = Convert.ToInt32(sitPrefAdj["phase"]);
            BackstorySituationAdjustment registedSitPref;
            // Same first-seen pattern, keyed through RegisteredSitPrefAdjIDLookup.
            if (!this.backstory.RegisteredSitPrefAdjIDLookup.TryGetValue(id, out registedSitPref))
            {
                string name = (string)sitPrefAdj["name"];
                string desc = (string)sitPrefAdj["desc"];
                int cost = Convert.ToInt32(sitPrefAdj["cost"]);
                registedSitPref = new BackstorySituationAdjustment(name, desc, id, cost);
                this.backstory.RegisterSitPrefAdj(registedSitPref);
            }
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[phaseID];
            registedSitPref.AssociatePhase(phase);
        }

        //SkillSuitAttachments
        foreach (DataRow skillSuitAttach in PullDataFromView("vwTemplateBackstorySkillSuitAttachments").Rows)
        {
            BackstorySkill skill;
            // Rows for skill ids that were not registered are skipped. A repeated attachment type
            // for one skill throws on Add.
            if( !this.backstory.RegisteredSkillsIDLookup.TryGetValue(Convert.ToInt32(skillSuitAttach["skill"]),out skill))
            {
                continue;
            }
            ArtifactTemplateManager.AttachmentTypes attachmentType = (ArtifactTemplateManager.AttachmentTypes)Enum.Parse(typeof(ArtifactTemplateManager.AttachmentTypes), (string)skillSuitAttach["attachment_name"], true);
            int weighting = Convert.ToInt32(skillSuitAttach["weight"]);
            skill.attachmentBias.Add(attachmentType, weighting);
        }
    }
}
