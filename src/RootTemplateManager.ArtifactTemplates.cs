using System;

public partial class RootTemplateManager : Singleton<RootTemplateManager>
{
    #region Initialisation
    #region Artifact Templates
    #region Base Properties
    /// <summary>
    /// Loads the base lookups that everything else refers to: body parts, compositions, criticals,
    /// effects, methods, slot types and detection types. It must run before
    /// InitialiseArtifactComponents and InitialiseArtifacts, because those resolve names and ids
    /// against these dictionaries. Any Enum.Parse here throws ArgumentException when a row's name
    /// has no matching enum member, which stops the whole load.
    /// </summary>
    public void InitialiseArtifactProperties()
    {
        // Register the types of fundamental body part any artifact might be built from
        foreach(System.Data.DataRow row in PullDataFromView("vwBodyPartCategories").Rows)
        {
            // The enum label is parsed from the display name, ignoring case. The name column
            // therefore has to match an ArtifactTemplateManager.BodyParts member, so renaming a
            // part in data without changing the enum fails here.
            BodyPart pt = new BodyPart();

            // Pull in the basic attributes
            pt.id = Convert.ToInt32(row["id"]);
            pt.name = (string)row["name"];
            pt.pluralName = (string)row["plural_name"];
            pt.desc = (string)row["desc"];

            // Set the precedence rules
            pt.importantIfMoreThan = Convert.ToInt32(row["important_if_more_than"]);
            pt.importantIfLessThan = Convert.ToInt32(row["important_if_less_than"]);

            // Set the enum
            pt.label = (ArtifactTemplateManager.BodyParts)System.Enum.Parse(typeof(ArtifactTemplateManager.BodyParts), pt.name, true);

            // Register the body part
            artifacts.RegisterBodyPartType(pt);
        }

        // Add in any graph connections between body parts that are defined in the connections data set
        foreach(System.Data.DataRow row in PullDataFromView("vwBodyPartConnections").Rows)
        {
            // Body part types must all be registered before connections are read. An id in child
            // or parent with no registered body part throws KeyNotFoundException.
            BodyPart child = artifacts.BodyPartIDLookup[Convert.ToInt32(row["child"])];
            BodyPart parent = artifacts.BodyPartIDLookup[Convert.ToInt32(row["parent"])];
            bool isPrimary = Convert.ToBoolean(row["is_primary"]);

            // Make the connection
            if(isPrimary)
            {
                // A body part can have at most one primary parent. A second primary row for the
                // same child throws instead of silently replacing the first. Secondary parents are
                // not limited and can repeat.
                if(child.primaryAttachment != null)
                {
                    throw new System.Exception("Primary attachment for " + child.name + " already assigned");
                }
                child.primaryAttachment = parent;
            }
            else
            {
                child.secondaryAttachments.Add(parent);
            }
        }

        // The composition enum comes from the name, ignoring case. Compositions are registered for
        // lookup by id when artifacts are read.
        foreach(System.Data.DataRow row in PullDataFromView("vwBodyCompositionCategories").Rows)
        {
            BodyComposition cp = new BodyComposition();

            // Pull in the basic attributes
            cp.id = Convert.ToInt32(row["id"]);
            cp.name = (string)row["name"];
            cp.desc = (string)row["desc"];

            // Assign the enum
            cp.type = (ArtifactTemplateManager.CompositionTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.CompositionTypes), cp.name, true);

            // Register the template
            artifacts.RegisterBodyCompositionType(cp);
        }

        // Register the critical effect attacks available to damage
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateDamageCriticals").Rows)
        {
            // Create the new definition
            DamageCritical res = new DamageCritical();

            // Pull in the basic attributes
            res.id = Convert.ToInt32(row["critical_id"]);
            res.name = (string)row["critical_name"];
            res.desc = (string)row["critical_desc"];

            // Assign the enum
            res.label = (ArtifactTemplateManager.DamageCriticals)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageCriticals), (string)row["critical_name"], true);

            // Add the definition to the list
            artifacts.damageCriticals.Add(res.label, res);
        }

        System.Data.DataTable data = PullDataFromView("vwTemplateDamageEffects");

        /* Different critical chances are associated with different effect types so there is a record for each but they all have the same effect_id, hence we need to build a list of each effect and iterate through the records adding the differing critical modifiers to each - which are stored in a dictionary keyed to the critical label */
        int currentEffect = -1;
        DamageEffect damageEffect = null;
        // Effect rows with a null critical_name still create the effect. They just add no critical
        // chance, so an effect can end up with an empty criticalChance dictionary.
        foreach(System.Data.DataRow row in data.Rows)
        {
            int new_id = Convert.ToInt32(row["effect_id"]);

            // Check if we've dropped into a new block and need a new element
            if(new_id != currentEffect)
            {
                currentEffect = new_id;

                // Create the new definition
                damageEffect = new DamageEffect();

                // Pull in the basic attributes
                damageEffect.id = currentEffect;
                damageEffect.name = (string)row["effect_name"];
                damageEffect.desc = (string)row["effect_desc"];

                // Assign the enum - unlike criticals where we use the label and not the name, though the two coincidentally match any problems can probably be fixed relatively quickly
                damageEffect.label = (ArtifactTemplateManager.DamageEffects)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)row["effect_name"], true);

                // Add the definition to the list
                artifacts.damageEffects.Add(damageEffect.label, damageEffect);
            }

            // Assign the critical chances of activating - though note the annoying extra sql check for null values which are possible (though will cause problems when actually running the simulation)
            if(row["critical_name"] != DBNull.Value)
            {
                ArtifactTemplateManager.DamageCriticals critLabel = (ArtifactTemplateManager.DamageCriticals)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageCriticals), (string)row["critical_name"], true);
                // Criticals must be registered before effects and methods are read. A
                // critical_name that parses to a valid enum value but has no
                // vwTemplateDamageCriticals row throws KeyNotFoundException here.
                DamageCritical crit = artifacts.damageCriticals[critLabel];
                int chance = Convert.ToInt32(row["weight"]);
                // One effect may list each critical only once. A second row for the same critical
                // on the same effect throws from Add.
                damageEffect.criticalChance.Add(crit, chance);
            }
        }

        // The table variable and the block tracker are reused for methods. currentEffect must be
        // reset to -1 here. If it kept the last effect id and the first method had the same id, no
        // DamageMethod would be created and damageMethod would still be null at the
        // criticalChance.Add below.
        data = PullDataFromView("vwTemplateDamageMethods");

        /* Different critical chances are associated with different method types so there is a record for each but they all have the same method_id, hence we need to build a list of each method and iterate through the records adding the differing critical modifiers to each - which are stored in a dictionary keyed to the critical label */
        currentEffect = -1;
        DamageMethod damageMethod = null;
        foreach(System.Data.DataRow row in data.Rows)
        {
            // Methods follow the same rule as effects. Rows for one method_id must be contiguous,
            // or damageMethods.Add throws on a repeated label.
            int new_id = Convert.ToInt32(row["method_id"]);

            // Check if we've dropped into a new block and need a new element
            if(new_id != currentEffect)
            {
                currentEffect = new_id;

                // Create the new definition
                damageMethod = new DamageMethod();

                // Pull in the basic attributes
                damageMethod.id = currentEffect;
                damageMethod.name = (string)row["method_name"];
                damageMethod.desc = (string)row["method_desc"];

                // Assign the enum - unlike criticals where we use the label and not the name, though the two coincidentally match any problems can probably be fixed relatively quickly
                damageMethod.label = (ArtifactTemplateManager.DamageMethods)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)row["method_name"], true);

                // Add the definition to the list
                artifacts.damageMethods.Add(damageMethod.label, damageMethod);
            }

            // Assign the critical chances of activating - though note the annoying extra sql check for null values which are possible (though will cause problems when actually running the simulation)
            if(row["critical_name"] != DBNull.Value)
            {
                ArtifactTemplateManager.DamageCriticals critLabel = (ArtifactTemplateManager.DamageCriticals)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageCriticals), (string)row["critical_name"], true);
                DamageCritical crit = artifacts.damageCriticals[critLabel];
                int chance = Convert.ToInt32(row["weight"]);
                // As with effects, each critical may appear only once per method.
                damageMethod.criticalChance.Add(crit, chance);
            }
        }

        // Register the attachment/slot labels
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateSlotTypes").Rows)
        {
            // Slot type names must match AttachmentTypes members. Each label may be registered
            // only once, or Add throws.
            AttachmentType at = new AttachmentType();

            // Pull in the basic attributes
            at.id = Convert.ToInt32(row["id"]);
            at.name = (string)row["name"];
            at.desc = (string)row["desc"];

            // Assign the enum
            at.label = (ArtifactTemplateManager.AttachmentTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.AttachmentTypes), (string)row["name"], true);

            // Add the type to the list
            artifacts.slotTypes.Add(at.label, at);
        }

        // Register the different detection types used to find artifacts
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateDetectionTypes").Rows)
        {
            // Detection types are registered here because both detection and stealth bonuses look
            // them up later. A repeated label throws from Add.
            DetectionType dt = new DetectionType();

            // Pull in the basic attributes
            dt.id = Convert.ToInt32(row["id"]);
            dt.name = (string)row["name"];
            dt.desc = (string)row["desc"];

            // Assign the enum
            dt.label = (ArtifactTemplateManager.DetectionTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.DetectionTypes), (string)row["name"], true);

            // Add the type to the list
            artifacts.detectionTypes.Add(dt.label, dt);
        }
    }
    #endregion

    #region Artifact Components
    public void InitialiseArtifactComponents()
    {
        // Only components from activePackages are loaded. The component views read later in this
        // method are not filtered by package, so every component id they return must belong to an
        // active package, or the ComponentTemplateIDLookup indexer throws.
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsCommonProperties", activePackages, "package_id").Rows)
        {
            ComponentTemplate ct = new ComponentTemplate();

            // Pull in the basic attributes
            ct.id = Convert.ToInt32(row["component_id"]);
            ct.name = (string)row["component_name"];
            ct.desc = (string)row["component_desc"];

            // Pull in other storage related attributes if they aren't null
            if(row["storage_needed"] != DBNull.Value)
            {
                // Each optional column is assigned only when it is non-null. A null leaves the
                // field at whatever ComponentTemplate gives it by default, which is not
                // necessarily zero.
                ct.storageNeeded = Convert.ToInt32(row["storage_needed"]);
            }

            if(row["storage_provided"] != DBNull.Value)
            {
                ct.storageProvided = Convert.ToInt32(row["storage_provided"]);
            }

            if(row["mag_storage_provided"] != DBNull.Value)
            {
                ct.magStorageProvided = Convert.ToInt32(row["mag_storage_provided"]);
            }

            // Pull in the ranges of active use
            if(row["active_range_min"] != DBNull.Value)
            {
                ct.activeRangeMin = Convert.ToInt32(row["active_range_min"]);
            }

            if(row["active_range_max"] != DBNull.Value)
            {
                ct.activeRangeMax = Convert.ToInt32(row["active_range_max"]);
            }

            // Pull in the ranges of passive use
            if(row["passive_range_min"] != DBNull.Value)
            {
                ct.passiveRangeMin = Convert.ToInt32(row["passive_range_min"]);
            }

            if(row["passive_range_max"] != DBNull.Value)
            {
                ct.passiveRangeMax = Convert.ToInt32(row["passive_range_max"]);
            }

            // Power requirements
            if(row["active_power_use_min"] != DBNull.Value)
            {
                ct.activePowerUseMin = Convert.ToInt32(row["active_power_use_min"]);
            }

            if(row["active_power_use_max"] != DBNull.Value)
            {
                ct.activePowerUseMax = Convert.ToInt32(row["active_power_use_max"]);
            }

            if(row["passive_power_use_min"] != DBNull.Value)
            {
                ct.passivePowerUseMin = Convert.ToInt32(row["passive_power_use_min"]);
            }

            if(row["passive_power_use_max"] != DBNull.Value)
            {
                ct.passivePowerUseMax = Convert.ToInt32(row["passive_power_use_max"]);
            }

            // Power generation abilities
            if(row["power_generation_min"] != DBNull.Value)
            {
                ct.powerGenerationMin = Convert.ToInt32(row["power_generation_min"]);
            }

            if(row["power_generation_max"] != DBNull.Value)
            {
                ct.powerGenerationMax = Convert.ToInt32(row["power_generation_max"]);
            }

            if(row["power_generation_recharge"] != DBNull.Value)
            {
                ct.powerRegenerationRate = Convert.ToInt32(row["power_generation_recharge"]);
            }

            // Furniture attributes
            if(row["furniture_height"] != DBNull.Value)
            {
                ct.furnitureHeight = Convert.ToInt32(row["furniture_height"]);
            }

            if(row["furniture_width"] != DBNull.Value)
            {
                ct.furnitureWidth = Convert.ToInt32(row["furniture_width"]);
            }

            if(row["furniture_length"] != DBNull.Value)
            {
                ct.furnitureLength = Convert.ToInt32(row["furniture_length"]);
            }

            // Data driven component flags
            if(row["is_corpse"] != DBNull.Value)
            {
                // These flags are set whenever the column holds any value, including 0 or false.
                // Only a null leaves the flag unset.
                ct.isCorpse = true;
            }

            if(row["is_trinket"] != DBNull.Value)
            {
                ct.isTrinket = true;
            }

            // For specialist flags buried some way down in functional code we need some specialist behaviour, a simple check on the name is also a good fallback
            if(row["is_start_marker"] != DBNull.Value)
            {
                ct.isStartMarker = true;
            }

            // This matches any name that starts with "crew" in any casing, such as "Crew Log" or
            // "crewman". It does not depend on a data column.
            if(ct.name.ToLower().StartsWith("crew"))
            {
                ct.isCrewLog = true;
            }

            if(row["furniture_profile_short_name"] != DBNull.Value)
            {
                // A null profile becomes FurnitureProfiles.NONE. A non-null short name must match
                // an enum member, or parsing throws.
                ct.furnitureProfile = (ArtifactTemplateManager.FurnitureProfiles)System.Enum.Parse(typeof(ArtifactTemplateManager.FurnitureProfiles), (string)row["furniture_profile_short_name"], true);
            }
            else
            {
                ct.furnitureProfile = ArtifactTemplateManager.FurnitureProfiles.NONE;
            }

            // Register the template
            artifacts.RegisterComponentTemplate(ct);
        }

        // Register the kinds of consumable types a component might need
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateConsumables").Rows)
        {
            ConsumableTemplate ct = new ConsumableTemplate();

            // Pull in the basic attributes
            ct.id = Convert.ToInt32(row["id"]);
            ct.name = (string)row["name"];
            ct.desc = (string)row["desc"];


            // Register the template
            artifacts.RegisterConsumableType(ct);
        }

        // Register how much of each consumable type a component uses
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsConsumableUse").Rows)
        {
            // Consumable types and component templates must both be registered before this loop
            // runs. An unknown consumable_id or component_id throws KeyNotFoundException.
            int consumableId = Convert.ToInt32(row["consumable_id"]);
            int componentId = Convert.ToInt32(row["component_id"]);

            ConsumableTemplate consumableTemplate = artifacts.ConsumableTemplatesIDLookup[consumableId];
            ComponentTemplate componentTemplate = artifacts.ComponentTemplateIDLookup[componentId];

            // Pull in the consumption statistics
            int activeConsumptionMin = Convert.ToInt32(row["active_use_amount_min"]);
            int activeConsumptionMax = Convert.ToInt32(row["active_use_amount_max"]);

            // Add the active usage condition
            if(activeConsumptionMin > 0)
            {
                componentTemplate.activeConsumableUseMinMax.Add(consumableTemplate, new int[] {activeConsumptionMin, activeConsumptionMax});
            }

            // Now for the passive usage condition
            int passiveConsumptionMin = Convert.ToInt32(row["passive_use_amount_min"]);
            int passiveConsumptionMax = Convert.ToInt32(row["passive_use_amount_max"]);

            // Add the passive usage condition
            if(passiveConsumptionMin > 0)
            {
                componentTemplate.passiveConsumableUseMinMax.Add(consumableTemplate, new int[] {passiveConsumptionMin, passiveConsumptionMax});
            }

            // Finally add a group consumption size constraint
            int sizeMin = Convert.ToInt32(row["group_amount_min"]);
            int sizeMax = Convert.ToInt32(row["group_amount_max"]);

            // The group size range is always added, even when neither active nor passive use was
            // recorded. A component that lists the same consumable twice throws from Add.
            componentTemplate.consumableGroupSizeMinMax.Add(consumableTemplate, new int[] {sizeMin, sizeMax});
        }

        // Register the bonuses components might apply to actions
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsActionBonuses").Rows)
        {
            // Actions must already be registered in the action manager. registeredActions is
            // indexed directly, so an action with no registered entry throws.
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            ActionManager.ACTIONS actionlabel = (ActionManager.ACTIONS)System.Enum.Parse(typeof(ActionManager.ACTIONS), (string)row["action_name"], true);
            int min = Convert.ToInt32(row["action_min_bonus"]);
            int max = Convert.ToInt32(row["action_max_bonus"]);

            ct.actionMinMax.Add(actions.registeredActions[actionlabel], new int[] { min, max });
        }

        // Register the bonuses components might provide for different attributes
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsStimulantBonuses").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component"])];
            // The column name is used exactly as it stands. Its text must name an
            // AgentTemplate.Attributes member.
            AgentTemplate.Attributes vawg = (AgentTemplate.Attributes)System.Enum.Parse(typeof(AgentTemplate.Attributes), (string)row["vawg"], true);

            // Each attribute may be boosted only once per component. A duplicate row throws from
            // Add.
            ct.stimulants.Add(vawg, Convert.ToInt32(row["boost"]));
        }

        // Register the offensive damage effects of each component
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsOffensiveDamageEffects").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            ArtifactTemplateManager.DamageEffects effect = (ArtifactTemplateManager.DamageEffects)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)row["damage_effect_name"], true);
            int min = Convert.ToInt32(row["offense_bonus_min"]);
            int max = Convert.ToInt32(row["offense_bonus_max"]);

            // Effect names resolve through the effects loaded in InitialiseArtifactProperties. A
            // component may list each effect only once per direction.
            ct.offensiveDamageEffectMinMax.Add(artifacts.damageEffects[effect], new int[] {min, max});
        }

        // Register the defensive damage effects of each component
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsDefensiveDamageEffects").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            ArtifactTemplateManager.DamageEffects effect = (ArtifactTemplateManager.DamageEffects)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)row["damage_effect_name"], true);
            int min = Convert.ToInt32(row["defense_bonus_min"]);
            int max = Convert.ToInt32(row["defense_bonus_max"]);

            ct.defensiveDamageEffectMinMax.Add(artifacts.damageEffects[effect], new int[] {min, max});
        }

        // Register the offensive damage methods of each component
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsOffensiveDamageMethods").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            // One method row fills three dictionaries keyed by the same method: offense, rate of
            // fire and scatter. A duplicate method for a component throws at the first Add, before
            // the other two are touched.
            ArtifactTemplateManager.DamageMethods method = (ArtifactTemplateManager.DamageMethods)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)row["method_name"], true);

            // Attack modifier
            int offenseMin = Convert.ToInt32(row["offense_bonus_min"]);
            int offenseMax = Convert.ToInt32(row["offense_bonus_max"]);

            ct.offensiveDamageMethodMinMax.Add(artifacts.damageMethods[method], new int[] {offenseMin, offenseMax});

            // Rate of Fire
            int rofMin = Convert.ToInt32(row["rate_of_fire_min"]);
            int rofMax = Convert.ToInt32(row["rate_of_fire_max"]);

            ct.rateOfFireMinMax.Add(artifacts.damageMethods[method], new int[] {rofMin, rofMax});

            // Scatter
            int scatterMin = Convert.ToInt32(row["scatter_min"]);
            int scatterMax = Convert.ToInt32(row["scatter_max"]);

            ct.scatterMinMax.Add(artifacts.damageMethods[method], new int[] {scatterMin, scatterMax});
        }

        // Register the defensive damage methods of each component
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsDefensiveDamageMethods").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            ArtifactTemplateManager.DamageMethods method = (ArtifactTemplateManager.DamageMethods)System.Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)row["method_name"], true);
            int min = Convert.ToInt32(row["defense_bonus_min"]);
            int max = Convert.ToInt32(row["defense_bonus_max"]);

            ct.defensiveDamageMethodMinMax.Add(artifacts.damageMethods[method], new int[] {min, max});
        }

        // Register the bonuses components might apply to detection
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsDetectionBonuses").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            ArtifactTemplateManager.DetectionTypes dType = (ArtifactTemplateManager.DetectionTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.DetectionTypes), (string)row["detection_name"], true);
            int min = Convert.ToInt32(row["detection_bonus_min"]);
            int max = Convert.ToInt32(row["detection_bonus_max"]);

            ct.detectionTypeMinMax.Add(artifacts.detectionTypes[dType], new int[] { min, max });
        }

        // Register the bonuses components might apply to stealth
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsStealthBonuses").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            // Stealth reuses the detection types, so stealth_name must be a DetectionTypes member
            // registered from vwTemplateDetectionTypes.
            ArtifactTemplateManager.DetectionTypes vType = (ArtifactTemplateManager.DetectionTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.DetectionTypes), (string)row["stealth_name"], true);
            int min = Convert.ToInt32(row["stealth_bonus_min"]);
            int max = Convert.ToInt32(row["stealth_bonus_max"]);

            ct.stealthTypeMinMax.Add(artifacts.detectionTypes[vType], new int[] { min, max });
        }

        // Register the type and number of attachment points a component requires and provides to other artifact components
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsSlotsRequired").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            ArtifactTemplateManager.AttachmentTypes attLabel = (ArtifactTemplateManager.AttachmentTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.AttachmentTypes), (string)row["slot_name"], true);
            // Required and provided slots share one row. A component that lists a slot type twice
            // throws from the first Add.
            AttachmentType att = artifacts.slotTypes[attLabel];

            int reqMin = Convert.ToInt32(row["min_slots_required"]);
            int reqMax = Convert.ToInt32(row["max_slots_required"]);
            ct.attachmentPointsRequiredMinMax.Add(att, new int[] { reqMin, reqMax });

            int provMin = Convert.ToInt32(row["min_slots_provided"]);
            int provMax = Convert.ToInt32(row["max_slots_provided"]);
            ct.attachmentPointsProvidedMinMax.Add(att, new int[] { provMin, provMax });
        }

        // Register enhancements to manipulation chance ratings
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsManipulations").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            ActionManager.ACTIONS actionlabel = (ActionManager.ACTIONS)System.Enum.Parse(typeof(ActionManager.ACTIONS), (string)row["action_short_name"], true);
            int value = Convert.ToInt32(row["challenge"]);

            // Manipulations are keyed by action. Each action may appear only once per component.
            ct.manipulations.Add(actions.GetAction(actionlabel), value);
        }

        // Register the hack states this component can be set to
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsHackStates").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component"])];
            HackableStates hState = (HackableStates)System.Enum.Parse(typeof(HackableStates), (string)row["short_name"], true);
            
            // Options accumulate in row order. A duplicate state is added again without any check.
            ct.hackableOptions.Add(hState);

            // Update the default state if required
            if(Convert.ToBoolean(row["default"]))
            {
                ct.defaultHackableState = hState;
            }
        }

        // Register the hacking modifiers a component has
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsHackingBonuses").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component"])];
            // These are plain assignments, so a second row for the same component overwrites the
            // first rather than adding to it.
            ct.scrambleBonus = Convert.ToInt32(row["scramble_effect"]);
            ct.travelBonus = Convert.ToInt32(row["travel_speed"]);
            ct.firewallBonus = Convert.ToInt32(row["firewall_strength"]);
        }

        // Register the controller power of any components, a ControllerManager will check to see if this component is a controller (has controller ability) and use this component to define the maximum number of artifacts it can control. If the component doesn't have controller ability (ie this value) doesn't matter
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsController").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component"])];
            // A later row for the same component overwrites the earlier power value.
            ct.controllerPower = Convert.ToInt32(row["power"]);
        }

        // Register the spawning strength of components, a SpawnManager will check to see if this artifact is a spawner (has spawning ability) and use this component to check against artifacts it might spawn to see if it has enough free power to do so. Again it doesn't matter if the component isn't a spawner with this value
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateComponentsSpawner").Rows)
        {
            ComponentTemplate ct = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component"])];
            // A later row for the same component overwrites the earlier spawn power value.
            ct.spawnPower = Convert.ToInt32(row["power"]);
        }
    }
    #endregion

    #region Artifacts
    /// <summary>
    /// Builds the artifact templates from components. It needs InitialiseArtifactComponents to have
    /// run first, because every component_id here is resolved through ComponentTemplateIDLookup.
    /// </summary>
    public void InitialiseArtifacts()
    {
        // Create artifact templates
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateArtifactsAndComponents", activePackages, "component_package_id").Rows)
        {
            ComponentTemplate component = artifacts.ComponentTemplateIDLookup[Convert.ToInt32(row["component_id"])];
            int aid = Convert.ToInt32(row["artifact_id"]);
            // An artifact is created from the first row seen for its id. Later rows only add
            // components, so name and description come from that first row. The rows for one
            // artifact do not need to be contiguous.
            if(!artifacts.ArtifactTemplateIDLookup.ContainsKey(aid))
            {
                ArtifactTemplate ct = new ArtifactTemplate();

                // Pull in the basic attributes
                ct.id = aid;
                ct.name = (string)row["artifact_name"];
                ct.pluralName = (string)row["artifact_plural_name"];
                ct.desc = (string)row["artifact_desc"];

                // Add this component as the first one
                ct.components.Add(component);

                // Register the template
                artifacts.RegisterArtifactTemplate(ct);
            }
            // Add this component to the existing artifact we've found
            else
            {
                // Components are appended in row order, and the same component can be added more
                // than once.
                artifacts.ArtifactTemplateIDLookup[aid].components.Add(component);
            }
        }

        // Register Artifacts with Body Compositions
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateArtifactsBodyParts").Rows)
        {
            int id = Convert.ToInt32(row["id"]);
            int bodyPartId = Convert.ToInt32(row["body_part"]);
            int bodyCompId = Convert.ToInt32(row["composition"]);

            // Rows for artifacts that were not loaded, such as those from inactive packages, are
            // skipped rather than treated as errors.
            if(artifacts.ArtifactTemplateIDLookup.ContainsKey(id))
            {
                ArtifactTemplate ct = artifacts.ArtifactTemplateIDLookup[id];

                // Add this artifact's body composition category
                ct.bodyCompositionCategory.Add(artifacts.BodyCompositionIDLookup[bodyCompId]);
                ct.bodyPartCategory = artifacts.BodyPartIDLookup[bodyPartId];
            }
        }

        // Register Artifacts with their equipment properties
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateArtifactEquipTypes").Rows)
        {
            int artifactID = Convert.ToInt32(row["artifact"]);
            ArtifactTemplateManager.EquipTypes equipType = (ArtifactTemplateManager.EquipTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.EquipTypes), (string)row["equip_short_name"], true);
            ArtifactTemplate ct;
            // Artifacts that were not loaded are skipped. Equip types accumulate, with no check
            // for duplicates.
            if(artifacts.ArtifactTemplateIDLookup.TryGetValue(artifactID, out ct))
            {
                ct.equipTypes.Add(equipType);
            }
        }

        // Register zones as per the prospective plot - these are templates for templates, the level and high security labels are just defaults for artifacts which don't have a specific one defined when partitioning. The PlotManager (or similar) supercedes the names and codes when it generates an order for actually contructing a particular partition
        foreach(System.Data.DataRow row in PullDataFromView("vwPlacesLayoutZones").Rows)
        {
            // Layout zones have to be registered before the artifact zone loop below, which
            // indexes PartitionZoneTypeLookup directly.
            PartitionZone pz = new PartitionZone();

            // Pull in the basic attributes
            pz.id = Convert.ToInt32(row["id"]);
            pz.name = (string)row["name"];
            pz.desc = (string)row["desc"];
            pz.symbol = (string)row["symbol"];

            // Assign the enum for knowing this zone
            pz.zoneType = (PlacesTemplateManager.PartitionZones)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionZones), pz.name, true);

            // Register the template
            places.PartitionZoneTypeLookup.Add(pz.zoneType, pz);
            // Symbols must be unique across zones. A repeated symbol throws from Add after the
            // zone has already gone into the type lookup.
            places.PartitionZoneSymbolLookup.Add(pz.symbol, pz.zoneType);
        }

        // Register zones for artifacts
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateArtifactsZones").Rows)
        {
            int artifactID = Convert.ToInt32(row["artifact_id"]);
            // The short name must match a PartitionZones member and have a layout zone row.
            // Otherwise the lookup below throws, even though unknown artifacts are skipped.
            PlacesTemplateManager.PartitionZones partitionLabel = (PlacesTemplateManager.PartitionZones)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionZones), (string)row["zone_short_name"], true);
            ArtifactTemplate ct;
            if(artifacts.ArtifactTemplateIDLookup.TryGetValue(artifactID, out ct))
            {
                ct.zones.Add(places.PartitionZoneTypeLookup[partitionLabel]);
            }
        }

        // Register the "Equipment Label" of artifacts, designers not programmers can associate the _label of an artifact with a set of descriptions and the programmers can easily access the enum labels assigned to an artifact template when doing the clever stuff with generating and describing them, etc.
        foreach(System.Data.DataRow row in PullDataFromView("vwTemplateArtifactEquipmentLabels").Rows)
        {
            int artifactID = Convert.ToInt32(row["artifact"]);
            // The label is parsed before the artifact check, so an invalid label throws even for
            // an artifact that is then skipped.
            EquipmentLabels label = (EquipmentLabels)System.Enum.Parse(typeof(EquipmentLabels), (string)row["label"], true);
            ArtifactTemplate ct;
            if(artifacts.ArtifactTemplateIDLookup.TryGetValue(artifactID, out ct))
            {
                // Each artifact keeps only one label. If several rows exist for it, the last one
                // read wins.
                ct.equipmentLabel = label;
            }
        }
    }
    #endregion
    #endregion
    #endregion
}
