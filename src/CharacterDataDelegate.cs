/*
 * Publishes the selected agent's details to the user interface as named data delegates: name,
 * equipment, skills, combat and sensing stats, attachment slot counts and item descriptions.
 * InitialiseDataDelegates registers one lambda per key through CreateDataDelegate. Each lambda
 * looks up the current selection afresh through GetSelectedDeadnaut or GetSelectedDeadnautModel,
 * so values follow whatever object the interface has selected when they are read. Numeric stats
 * are divided by fixed scale factors to give fractions, and a missing selection falls back to
 * placeholder text such as "N/A", "None", "0/0" or "-". The nested ItemDescriptionGenerator turns
 * one item into a rich-text block by appending sections to a shared static builder in a fixed
 * order, then trimming separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class CharacterDataDelegate : DataDelegate
{
    /// <summary>
    /// Reused by the flaws delegate so each read does not allocate a new builder. It keeps the text
    /// from the previous call, so every use must clear it first.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder(1024);
    /// <summary>
    /// GetSkillBonuses fills this dictionary and the skill lambda then reads it back, so its
    /// contents reflect whichever agent was queried last, not any one agent.
    /// </summary>
    private Dictionary<Skills, float> sharedSkillDict = new Dictionary<Skills, float>(16);
    private Dictionary<DeadnautAgentGameEntity, string> cachedBackstories = new Dictionary<DeadnautAgentGameEntity, string>();

    public CharacterDataDelegate()
    {}

    //gets the selected agent and returns TRUE if we have one
    private bool GetSelectedDeadnaut(out DeadnautAgentGameEntity entity)
    {
        // Cleared first so callers get null in the out value on every false return.
        entity = null;

        GameObject go = UserInterfaceManager.SelectedGameObject;

        if(go != null)
        {
            // The selection can be any GameObject; it only counts as an agent if it carries a
            // DeadnautAgentGameEntity component.
            entity = go.GetComponent<DeadnautAgentGameEntity>();
            if(entity != null)
            {
                return true;
            }
        }

        return false;
    }

    //gets the selected agent's game model and returns TRUE if we have one
    private bool GetSelectedDeadnautModel(out DeadnautAgentGameModel model)
    {
        // Null on every false return, whether nothing is selected or the entity has no model of
        // this type.
        model = null;

        DeadnautAgentGameEntity entity;
        // Builds on GetSelectedDeadnaut so both helpers agree on what counts as a selection.
        if(GetSelectedDeadnaut(out entity))
        {
            model = entity.GetGameModel<DeadnautAgentGameModel>();
            if(model != null)
            {
                return true;
            }
        }

		return false;
    }

    /// <summary>
    /// Defines shared lookup lambdas first, then registers keys that call them with a fixed
    /// argument. The equip slot, skill, damage type or detection type is bound when the key is
    /// created, while the agent is resolved each time the key is read. Adding a new stat usually
    /// needs only one more CreateDataDelegate call that reuses an existing lambda with a new
    /// argument.
    /// </summary>
    public override void InitialiseDataDelegates()
    {
        //deadnaut name
        Func<string> getDeadnautName = ()=>
        {
            DeadnautAgentGameModel model;

            // With no selected agent model, the name field shows "N/A" instead of failing on a
            // null model.
            if(!GetSelectedDeadnautModel(out model))
                return "N/A";

            return model.FullName;
        };

        //deadnaut age
        Func<string> getDeadnautAge = ()=>
        {
            DeadnautAgentGameModel model;

            if(!GetSelectedDeadnautModel(out model))
                return "N/A";

            return model.age.ToString();
        };

        //deadnaut gender
        Func<string> getDeadnautGender = ()=>
        {
            DeadnautAgentGameModel model;

            if(!GetSelectedDeadnautModel(out model))
                return "N/A";

            // Keeps only the first character of the gender value's name, giving a one-letter
            // label. With no agent the label is "N/A" instead.
            return model.gender.ToString().Substring(0, 1);
        };

        //delegate for deadnaut items
        Func<ArtifactTemplateManager.EquipTypes, string> getDeadnautEquippedItem = equipType=>
        {
            // Returns the item's name, or "None" when there is no agent, the slot key is absent or
            // the slot holds null. The cancel delegates below compare against this exact "None"
            // text, so the two must change together.
            DeadnautAgentGameModel model;

            if(!GetSelectedDeadnautModel(out model))
                return "None";
            
            ArtifactGameModel artifactModel = null;
            // ContainsKey guards the indexer, because a slot never added to EquippedItems is a
            // missing key rather than a null entry, and indexing it directly would throw.
            if(model.EquippedItems.ContainsKey(equipType))
            {
                artifactModel = model.EquippedItems[equipType];
                if(artifactModel == null)
                {
                    return "None";
                }
            }
            else
            {
                return "None";
            }

            return artifactModel.name;
        };

        // Belt slots are addressed by position in EquippedStimItems, and the registrations below
        // use positions 0 and 1. The result is "None" for no agent or for an empty position,
        // matching the equip-slot lambda so the same cancel check works.
        Func<int, string> getDeadnautEquippedBeltItem = index=>
        {
            DeadnautAgentGameModel model;

            if(!GetSelectedDeadnautModel(out model))
                return "None";
            
            ArtifactGameModel artifactModel = model.EquippedStimItems[index];
            if(artifactModel == null)
            {
                return "None";
            }

            return artifactModel.name;
        };

        // Returns the skill, bonuses included, as a fraction of 75. For example, a total of 30
        // gives 30 / 75 = 0.4, a total of 75 gives 1.0, and with no agent the result is 0.
        Func<Skills, float> getDeadnautSkill = skill =>
        {  
            DeadnautAgentGameModel model;

            if(!GetSelectedDeadnautModel(out model))
                return 0.0f;

            //get attributes, first from the deadnaut model and then from the agent model
            model.GetSkillBonuses(sharedSkillDict);

            //75 is max skill (including bonuses)
            return (float)sharedSkillDict[skill] / 75;
        };

      

        //deadnaut attacks and defenses
        float attackDefenseScaling = 10.0f;
        // Attack, damage, armour and resistance values are divided by attackDefenseScaling, while
        // detection and stealth use this larger divisor. Both values are captured by the lambdas
        // below, so changing one rescales every key that uses it.
        float stealthDetectionScaling = 25.0f;

        // Looks up the penetration value for one damage method on the selected entity and scales
        // it by 10. For example, 15 becomes 1.5, and a method absent from the dictionary becomes
        // 0.
        Func<ArtifactTemplateManager.DamageMethods, float> getDeadnautAttackMethod = attackMethod =>
        {  
            DeadnautAgentGameEntity entity;

            if(!GetSelectedDeadnaut(out entity))
                return 0.0f;
            
            var attackMethods = entity.GetDamagePenetrationsForAttack(false);    
             
            int attackMethodMod = 0;
            // TryGetValue sets the out value to 0 when the key is absent, so a missing method
            // reads as zero instead of throwing.
            attackMethods.TryGetValue(attackMethod, out attackMethodMod);

            return (float)attackMethodMod / attackDefenseScaling;
        };

        // Same shape as the penetration lookup but keyed by damage effect, using
        // GetDamageEffectsForAttack, and divided by the same scale of 10.
        Func<ArtifactTemplateManager.DamageEffects, float> getDeadnautDamageTypes = damageEffect =>
        {  
            DeadnautAgentGameEntity entity;

            if(!GetSelectedDeadnaut(out entity))
                return 0.0f;        
    
            var damageEffects = entity.GetDamageEffectsForAttack(false);
                 
            int damageEffectMod = 0;                    
            damageEffects.TryGetValue(damageEffect, out damageEffectMod);            
            
            return (float)damageEffectMod / attackDefenseScaling;
        };

        // Detection thresholds are divided by 25, so a threshold of 50 reads as 2.0 and an absent
        // detection type reads as 0.
        Func<ArtifactTemplateManager.DetectionTypes, float> getDeadnautDetection = detectionType =>
        {
            DeadnautAgentGameEntity entity;

            if(!GetSelectedDeadnaut(out entity))
                return 0.0f;

            Dictionary<ArtifactTemplateManager.DetectionTypes, int> detection = entity.GetDetectionThreshold();    
         
            int detectionMod = 0;                    
            detection.TryGetValue(detectionType, out detectionMod);
            
            return (float)detectionMod / stealthDetectionScaling;            
        };

        // Armour per damage method comes from GetPenetrationResistances and is scaled by 10, like
        // the attack values, so attack and defence figures share one scale.
        Func<ArtifactTemplateManager.DamageMethods, float> getDeadnautArmour = damageMethod =>
        {
            DeadnautAgentGameEntity entity;

            if(!GetSelectedDeadnaut(out entity))
                return 0.0f;
            
            var armours = entity.GetPenetrationResistances();
                
            int armourMod = 0;
            armours.TryGetValue(damageMethod, out armourMod);
            
            return (float)armourMod / attackDefenseScaling;            
        };
            

        // Resistance per damage effect comes from GetDamageResistances and is also scaled by 10,
        // matching the damage-effect attack values.
        Func<ArtifactTemplateManager.DamageEffects, float> getDeadnautResistance = damageEffect =>
        {
            DeadnautAgentGameEntity entity;

            if(!GetSelectedDeadnaut(out entity))
                return 0.0f;
            
            var resistances = entity.GetDamageResistances();
                            
            int resistanceMod = 0;
            resistances.TryGetValue(damageEffect, out resistanceMod);

            return (float)resistanceMod / attackDefenseScaling;
        };        

        // Stealth per detection type is divided by 25, like detection, so the two can be compared
        // on one scale; for example, 20 reads as 0.8 and an absent type reads as 0.
        Func<ArtifactTemplateManager.DetectionTypes, float> getDeadnautStealth = stealthProfile =>
        {
            DeadnautAgentGameEntity entity;

            if(!GetSelectedDeadnaut(out entity))
                return 0.0f;

            var stealths = entity.GetStealthProfile(true);    
                        
            int stealthMod = 0;
            stealths.TryGetValue(stealthProfile, out stealthMod);
            
            return (float)stealthMod / stealthDetectionScaling;            
        };

			              


        //create the delegates. note the two different types here, string and float
        CreateDataDelegate("deadnautName", getDeadnautName);
        CreateDataDelegate("deadnautAge", getDeadnautAge);
        CreateDataDelegate("deadnautGender", getDeadnautGender);

        //DEADNAUT'S ITEMS
        //suit
        CreateDataDelegate("deadnautSuitItem",
            ()=>getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SUIT));

        //add a cancel icon to the item if we're in mission and there's an item equipped
        CreateDataDelegate("deadnautSuitItemCancel",
            ()=>
            {
                // The cancel marker "X" is returned only while MidMissionGameState is active,
                // TransitionManager is not doing deployment, and the suit slot holds an item.
                // Otherwise an empty string hides the marker.
                if(GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment)
                {
                    string equippedItem = getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SUIT);
                    if(equippedItem != "None")
                    {
                        return "X";
                    }
                }

                return string.Empty;
			});
            
        //primary weapon
        CreateDataDelegate("deadnautPrimaryItem",
            ()=>getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PRIMARY));

        //add a cancel icon to the item if we're in mission and there's an item equipped
        CreateDataDelegate("deadnautPrimaryItemCancel",
            ()=>
            {
                // Same rule as the suit marker, applied to the primary weapon slot.
                if(GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment)
                {
                    string equippedItem = getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PRIMARY);
                    if(equippedItem != "None")
                    {
                        return "X";
                    }
                }

                return string.Empty;
            });

        //side arm
        CreateDataDelegate("deadnautSidearmItem",
            ()=>getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SIDE_ARM));

        //add a cancel icon to the item if we're in mission and there's an item equipped
        CreateDataDelegate("deadnautSidearmItemCancel",
            ()=>
            {
                // Same rule as the suit marker, applied to the side arm slot.
                if(GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment)
                {
                    string equippedItem = getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SIDE_ARM);
                    if (equippedItem != "None")
                    {
                        return "X";
                    }
                }

                return string.Empty;
            });

        //passive item
        CreateDataDelegate("deadnautPassiveItem",
            ()=>getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PASSIVE));

        //add a cancel icon to the item if we're in mission and there's an item equipped
        CreateDataDelegate("deadnautPassiveItemCancel",
            ()=>
            {
                // Same rule as the suit marker, applied to the passive slot.
                if(GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment)
                {
                    string equippedItem = getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PASSIVE);
                    if(equippedItem != "None")
                    {
                        return "X";
                    }
                }

                return string.Empty;
            });
            
        //0 and 1
        CreateDataDelegate("deadnautBeltItem0",
            ()=>getDeadnautEquippedBeltItem(0));

        //add a cancel icon to the belt item if we're in mission and there's an item
        CreateDataDelegate("deadnautBeltItem0Cancel",
            ()=>
            {
                // Same rule applied to belt position 0, relying on the belt lambda's "None" result
                // for an empty position.
                if(GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment)
                {
                    string equippedItem = getDeadnautEquippedBeltItem(0);
                    if(equippedItem != "None")
                    {
                        return "X";
                    }
                }

                return string.Empty;
            });

        CreateDataDelegate("deadnautBeltItem1",
            ()=>getDeadnautEquippedBeltItem(1));

        //add a cancel icon to the belt item if we're in mission and there's an item
        CreateDataDelegate("deadnautBeltItem1Cancel",
            ()=>
            {
                // Same rule applied to belt position 1.
                if(GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment)
                {
                    string equippedItem = getDeadnautEquippedBeltItem(1);
                    if(equippedItem != "None")
                    {
                        return "X";
                    }
                }

                return string.Empty;
            });

        //END DEADNAUT ITEMS

        
        //other strings
        CreateDataDelegate("deadnautBackstory",
            ()=>
            {
                DeadnautAgentGameEntity deadnaut;
                // With no selection the backstory is empty text; otherwise it comes straight from
                // the model's Backstory.
                if(!GetSelectedDeadnaut(out deadnaut))
                {
                    return string.Empty;
                }

                return deadnaut.GetGameModel<DeadnautAgentGameModel>().Backstory;
            });

        CreateDataDelegate("deadnautFlaws",
            ()=>
            {
                DeadnautAgentGameEntity deadnaut;
                if(!GetSelectedDeadnaut(out deadnaut))
                {
                    return string.Empty;
                }

                DeadnautAgentGameModel model = deadnaut.GetGameModel<DeadnautAgentGameModel>();

                // Clears the shared builder, which still holds the text from the previous read.
                stringBuilder.Length = 0;
                // Flaw text for the selected agent is trimmed so that only the blank-line
                // separators below control spacing.
                stringBuilder.Append(BackstoryManager.GenerateFlawTextForSkillsPanel(deadnaut).Trim());

                // Each mutation result follows a blank line. A null list leaves just the flaw
                // text.
                if(model.MutationResults != null)
                {
                    for(int i = 0; i < model.MutationResults.Count; ++i)
                    {
                        stringBuilder.Append("\n\n");
                        stringBuilder.Append(model.MutationResults[i].Trim());
                    }
                }

                // The final Trim removes leading blank lines when the flaw text is empty. For
                // example, empty flaw text plus one mutation "Scarred" builds "\n\nScarred", which
                // trims to "Scarred".
                return stringBuilder.ToString().Trim();
            });

        //data delegates for skills to go on the character view
        CreateDataDelegate("deadnautSkillsInvestigate",
            ()=>getDeadnautSkill(Skills.INVESTIGATION));

        // Each skill key divides by the same maximum of 75, so every skill bar shares one scale.
        CreateDataDelegate("deadnautSkillsCombat",
            ()=>getDeadnautSkill(Skills.COMBAT));

        CreateDataDelegate("deadnautSkillsProtection",
            ()=>getDeadnautSkill(Skills.PROTECTION));

        CreateDataDelegate("deadnautSkillsDetection",
            ()=>getDeadnautSkill(Skills.DETECTION));

        CreateDataDelegate("deadnautSkillsIntuition",
            ()=>getDeadnautSkill(Skills.INTUITION));

        CreateDataDelegate("deadnautSkillsStealth",
            ()=>getDeadnautSkill(Skills.STEALTH));

        //ones that rarely get shown
        CreateDataDelegate("deadnautSkillsHacking",
            ()=>getDeadnautSkill(Skills.HACKING));

        CreateDataDelegate("deadnautSkillsCohesion",
            ()=>getDeadnautSkill(Skills.COHESION));



        //end skills
        //ATTACK AND DEFENSE, WOO!
        CreateDataDelegate("deadnautAttackMelee",
            ()=>getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.MELEE));

        // Attack keys for damage methods read penetration values for the four methods MELEE,
        // BALLISTIC, BEAM and BLAST.
        CreateDataDelegate("deadnautAttackBallistic",
            ()=>getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.BALLISTIC));

        CreateDataDelegate("deadnautAttackBeam",
            ()=>getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.BEAM));

        CreateDataDelegate("deadnautAttackBlast",
            ()=>getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.BLAST));   



        // Damage-effect keys use getDeadnautDamageTypes rather than the penetration lookup, even
        // though both share the "deadnautAttack" prefix.
        CreateDataDelegate("deadnautAttackCold",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.COLD));

        CreateDataDelegate("deadnautAttackHeat",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.HEAT));

        CreateDataDelegate("deadnautAttackCyber",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.CYBER));

        CreateDataDelegate("deadnautAttackNeural",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.NEURAL));

        CreateDataDelegate("deadnautAttackShock",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.SHOCK));

        CreateDataDelegate("deadnautAttackChemical",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.CHEMICAL));

        CreateDataDelegate("deadnautAttackSonic",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.SONIC));

        CreateDataDelegate("deadnautAttackSpectral",
            ()=>getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.SPECTRAL));


            
        // Detection keys, one per detection type, each scaled by 25.
        CreateDataDelegate("deadnautDetectionOptical",
            ()=>getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.OPTICAL));
                        
        CreateDataDelegate("deadnautDetectionThermal",
            ()=>getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.THERMAL));
                        
        CreateDataDelegate("deadnautDetectionSound",
            ()=>getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.SOUND));
                        
        CreateDataDelegate("deadnautDetectionScent",
            ()=>getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.SCENT));

        CreateDataDelegate("deadnautDetectionRadio",
            ()=>getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.RADIO));

        CreateDataDelegate("deadnautDetectionSpectral",
            ()=>getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.SPECTRAL));



        // Defence keys for damage methods read armour, while the effect keys further down read
        // resistances; both are scaled by 10.
        CreateDataDelegate("deadnautDefenseMelee",
            ()=>getDeadnautArmour(ArtifactTemplateManager.DamageMethods.MELEE));

        CreateDataDelegate("deadnautDefenseBallistic",
            ()=>getDeadnautArmour(ArtifactTemplateManager.DamageMethods.BALLISTIC));

        CreateDataDelegate("deadnautDefenseBeam",
            ()=>getDeadnautArmour(ArtifactTemplateManager.DamageMethods.BEAM));

        CreateDataDelegate("deadnautDefenseBlast",
            ()=>getDeadnautArmour(ArtifactTemplateManager.DamageMethods.BLAST));



        CreateDataDelegate("deadnautDefenseCold",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.COLD));
                                        
        CreateDataDelegate("deadnautDefenseHeat",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.HEAT));
                        
        CreateDataDelegate("deadnautDefenseCyber",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.CYBER));
                        
        CreateDataDelegate("deadnautDefenseNeural",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.NEURAL));

        CreateDataDelegate("deadnautDefenseShock",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.SHOCK));

        CreateDataDelegate("deadnautDefenseChemical",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.CHEMICAL));
                
        CreateDataDelegate("deadnautDefenseSonic",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.SONIC));
                        
        CreateDataDelegate("deadnautDefenseSpectral",
            ()=>getDeadnautResistance(ArtifactTemplateManager.DamageEffects.SPECTRAL));



        // Stealth keys mirror the detection keys type for type, so each sense has a matching
        // detection value and stealth value.
        CreateDataDelegate("deadnautStealthOptical",
            ()=>getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.OPTICAL));

        CreateDataDelegate("deadnautStealthThermal",
            ()=>getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.THERMAL));

        CreateDataDelegate("deadnautStealthSound",
            ()=>getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.SOUND));

        CreateDataDelegate("deadnautStealthScent",
            ()=>getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.SCENT));

        CreateDataDelegate("deadnautStealthRadio",
            ()=>getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.RADIO));

        CreateDataDelegate("deadnautStealthSpectral",
            ()=>getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.SPECTRAL));



        //equipping the agent view
        CreateDataDelegate<object[]>("equipViewAvailableEquipment",
            ()=>
            {
                // Lists the items known for CharacterBezelWorldControl.CurrentEquipSlot, copied
                // from a HashSet into an array whose order follows the set's enumeration and is
                // not sorted. With no selection it returns null, so consumers must handle a null
                // array.
                DeadnautAgentGameEntity deadnaut;
                if(GetSelectedDeadnaut(out deadnaut))
                {
                    //get all the items
                    HashSet<ArtifactGameModel> items = deadnaut.GetKnownItemsForEquipSlot(CharacterBezelWorldControl.CurrentEquipSlot);

                    //return all items
                    return items.ToArray();
                }
                return null;
            });

        // Returns the fixed text "None" whatever the selection or current item.
        CreateDataDelegate("equipViewSelectedItemName",
            ()=>
            {
                return "None";
            });

        CreateDataDelegate("equipViewSelectedItemDescAndStats",
            ()=>
            {
                //get the current equip item
                ArtifactGameModel item = CharacterBezelWorldControl.CurrentEquipItem;
                // Creates a new ItemDescriptionGenerator per read. Its text comes from a static
                // builder shared by all instances. With no current equip item the result is empty
                // text.
                if(item != null)
                {
                    ItemDescriptionGenerator itemGenerator = new ItemDescriptionGenerator();
                    return itemGenerator.GenerateDescriptionForItem(item);
                }

                return string.Empty;
            });

        //set up the "x free / y total" texts for attachment slots
        CreateDataDelegate("equipViewWeaponSlots",
            ()=>
            {
                // Shows free and total weapon attachment points from the equipped suit. For a suit
                // providing 3 weapon points with 2 remaining, the text is "2/3". No agent, no
                // suit, or a suit providing none all give "0/0".
                DeadnautAgentGameModel deadnaut;
                if(!GetSelectedDeadnautModel(out deadnaut))
                    return "0/0";

                // Indexes the SUIT key directly, so EquippedItems must contain that key, even if
                // its value is null, for any selected agent.
                if(deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
                    return "0/0";
                
                //get the number of attachment points this deadnaut can handle
                int attachTotal = 0;
                deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.WEAPONS, out attachTotal);
                // Returning early at zero also means AttachmentPointsRemaining is only indexed for
                // attachment types the suit provides.
                if(attachTotal == 0) return "0/0";
                
                //get the number free remaining
                int attachFree = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.WEAPONS];
                
                //collapse to one string                
                return string.Format("{0}/{1}", attachFree, attachTotal);                
            });


        //sensors
        CreateDataDelegate("equipViewSensorSlots",
            ()=>
            {
                // Same free/total text as the weapon slots, for the SENSORS attachment type.
                DeadnautAgentGameModel deadnaut;
                if(!GetSelectedDeadnautModel(out deadnaut))
                    return "0/0";

                if(deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
                    return "0/0";
                
                //get the number of attachment points this deadnaut can handle
                int attachTotal = 0;
                deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.SENSORS, out attachTotal);
                if(attachTotal == 0) return "0/0";
                
                //get the number free remaining
                int attachFree = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.SENSORS];
                
                //collapse to one string                
                return string.Format("{0}/{1}", attachFree, attachTotal);                
            });



        //tech
        CreateDataDelegate("equipViewTechSlots",
            ()=>
            {
                // Same free/total text as the weapon slots, for the TECH attachment type.
                DeadnautAgentGameModel deadnaut;
                if(!GetSelectedDeadnautModel(out deadnaut))
                    return "0/0";

                if(deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
                    return "0/0";
                
                //get the number of attachment points this deadnaut can handle
                int attachTotal = 0;
                deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.TECH, out attachTotal);
                if(attachTotal == 0) return "0/0";
                
                //get the number free remaining
                int attachFree = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.TECH];
                
                //collapse to one string                
                return string.Format("{0}/{1}", attachFree, attachTotal);                
            });




        CreateDataDelegate("equipViewShieldSlots",
            ()=>
            {
                // Same free/total text as the weapon slots, for the DEFENSE attachment type, shown
                // under the shield key.
                DeadnautAgentGameModel deadnaut;
                if(!GetSelectedDeadnautModel(out deadnaut))
                    return "0/0";

                if(deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
                    return "0/0";
                
                //get the number of attachment points this deadnaut can handle
                int attachTotal = 0;
                deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.DEFENSE, out attachTotal);
                if(attachTotal == 0) return "0/0";
                
                //get the number free remaining
                int attachFree = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.DEFENSE];
                
                //collapse to one string                
                return string.Format("{0}/{1}", attachFree, attachTotal);                
            });



        //equipping the attachments of a suit
        //weapons
        CreateDataDelegate("equipViewWeaponSlotsNeeded",
            ()=>
            {
                // Shows how many weapon points CurrentEquipItem requires, for example "2". It
                // shows "-" when no item is current or the item lists no weapon requirement;
                // ContainsKey is checked before the indexer for that reason.
                ArtifactGameModel item = CharacterBezelWorldControl.CurrentEquipItem;
                if(item == null)
                    return "-";
                
                //get the number of attachment points this item needs
                if(item.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.WEAPONS))
                    return item.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.WEAPONS].ToString();
                else
                    return "-";
            });

        //sensors
        CreateDataDelegate("equipViewSensorSlotsNeeded",
            ()=>
            {
                // Same as the weapon requirement, for SENSORS points.
                ArtifactGameModel item = CharacterBezelWorldControl.CurrentEquipItem;
                if(item == null)
                    return "-";
                
                //get the number of attachment points this item needs
                if(item.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.SENSORS))
                    return item.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.SENSORS].ToString();
                else
                    return "-";
            });


        CreateDataDelegate("equipViewTechSlotsNeeded",
            ()=>
            {
                // Same as the weapon requirement, for TECH points.
                ArtifactGameModel item = CharacterBezelWorldControl.CurrentEquipItem;
                if(item == null)
                    return "-";
                
                //get the number of attachment points this item needs
                if(item.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.TECH))
                    return item.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.TECH].ToString();
                else
                    return "-";
            });




        CreateDataDelegate("equipViewShieldSlotsNeeded",
            ()=>
            {
                // Same as the weapon requirement, for DEFENSE points, shown under the shield key.
                ArtifactGameModel item = CharacterBezelWorldControl.CurrentEquipItem;
                if(item == null)
                    return "-";
                
                //get the number of attachment points this item needs
                if(item.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.DEFENSE))
                    return item.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.DEFENSE].ToString();
                else
                    return "-";
            });
    }

    /// <summary>
    /// Returns a fixed rich-text timeline built from literal pieces, using colour, bold and
    /// underline tags. It does not read the selected agent or any other state.
    /// </summary>
    private string GetHistory()
    {
        string history = 
"<#ffc800><b>2063:</b></color> Born in Delhi.\n\n<#ffc800><b>2065:</b></color> Shows signs of <u>low wits</u>, <u>high acuity</u>, <u>very high grit</u>, " +
"and <u>average vigor</u>." + 
"\n\n<#ffc800><b>2067:</b></color> Attended Curiosity Cats. Learned fundamental skills in <u>investigation</u> and <u>hacking</u>." +
"\n\n<#ffc800><b>2077:</b></color> Joined the Young Detectives. Further developed skills in <u>investigation</u>." +
"\n\n<#ffc800><b>2080:</b></color> Formed a close friendship with <u>Maria Marquez</u>." +
"\n\n<#ffc800><b>2088:</b></color> Signed up to Research and Analysis, improving <u>investigation</u> skill." +
"\n\n<#ffc800><b>2092:</b></color> Suspected of stealing and selling intelligence. Flagged with <u>suspicion</u>." +
"\n\n<#ffc800><b>2100:</b></color> Changed careers and signed up to Technology and Systems. Expanded <u>hacking</u> skill. ";

        return history;
    }

    /// <summary>
    /// Builds the rich-text description shown for an item in the equip view. All instances share
    /// the static builder and action list, so each call overwrites the builder's text from the
    /// previous call, though a string already returned stays unchanged.
    /// </summary>
    public class ItemDescriptionGenerator
    {
        public ItemDescriptionGenerator()
        {
            // Fills the static cachedActions with every ActionManager.ACTIONS value the first time
            // an instance is made. Later constructions see a non-empty list and skip the loop, so
            // the values are never added twice.
            if(cachedActions.Count == 0)
            {
                foreach(var val in Enum.GetValues(typeof(ActionManager.ACTIONS)))
                {
                    cachedActions.Add((ActionManager.ACTIONS)val);
                }
            }
        }

        /// <summary>
        /// Shared by every Append method and reset at the start of GenerateDescriptionForItem. Each
        /// section adds to its end in order.
        /// </summary>
        private static readonly StringBuilder stringBuilder = new StringBuilder(256);
        private static readonly List<ActionManager.ACTIONS> cachedActions = new List<ActionManager.ACTIONS>(16);

        /// <summary>
        /// Appends a range line only for a positive range, for example "Range: 12m". The flag
        /// passed to GetRange is true for every slot except PASSIVE.
        /// </summary>
        private void AppendRange(ArtifactGameModel item, ArtifactTemplateManager.EquipTypes slot)
        {
            //get the range of the item
            int range = item.GetRange(slot != ArtifactTemplateManager.EquipTypes.PASSIVE);

            if(range > 0)
            {
                stringBuilder.Append(string.Format("Range: {0}m\n", range));
            }
        }

        /// <summary>
        /// Generation takes precedence over usage: an item generating 10kW shows only "Power: 10kW
        /// boost", even if it also uses power. Otherwise active 5 and passive 2 give "Power: 5kW
        /// active, 2kW passive", and zero for all three appends nothing.
        /// </summary>
        private void AppendPowerGenerationAndUsage(ArtifactGameModel item)
        {
            //get the power figures of the item
            int powerActive = item.GetPowerUseActive();
            int powerPassive = item.GetPowerUsePassive();
            int powerGenerated = item.GetPowerGeneration();

            if(powerGenerated > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW boost\n", powerGenerated));
            }
            else if(powerActive > 0 && powerPassive > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW active, {1}kW passive\n", powerActive, powerPassive));
            }
            else if(powerActive > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW active\n", powerActive));
            }
            else if(powerPassive > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW passive\n", powerPassive));
            }
        }

        private void AppendItemName(ArtifactGameModel item)
        {
            // Puts the name in upper case, white and bold, on its own line at the top.
            stringBuilder.Append(string.Format("<#ffffff><b>{0}</b></color>\n", item.name.ToUpper()));
        }

        private void AppendDescription(ArtifactGameModel item)
        {
            // The description ends with a blank line that separates it from the stat lines. If no
            // later section writes anything, the closing trim in GenerateDescriptionForItem
            // removes one of these two newlines.
            stringBuilder.Append(string.Format("{0}\n\n", item.desc));
        }

        private void AppendBonuses(ArtifactGameModel item)
        {
            
        }

        /// <summary>
        /// Each hacking bonus gets its own line only when it is positive; for example, a firewall
        /// bonus of 3 gives "Firewall +3". None of these lines needs trimming because each ends
        /// with a newline.
        /// </summary>
        private void AppendHackBonuses(ArtifactGameModel item)
        {
            //add bonuses
            int hackingTravelSpeed = item.GetHackingTravelSpeed();
            if(hackingTravelSpeed > 0)
            {
                stringBuilder.AppendFormat("Decryption +{0}\n", hackingTravelSpeed);
            }

            int firewallBonus = item.GetFirewallBonus();
            if(firewallBonus > 0)
            {
                stringBuilder.AppendFormat("Firewall +{0}\n", firewallBonus);
            }

            int scrambleBonus = item.GetScrambleBonus();
            if(scrambleBonus > 0)
            {
                stringBuilder.AppendFormat("Scramble +{0}\n", scrambleBonus);
            }
        }

        /// <summary>
        /// Writes one "Penetration:" line for damage methods, an optional projectile count, and a
        /// "Damage:" line for effects. Every entry ends with ", ", and when any damage was listed
        /// the last two characters are cut and replaced by a newline.
        /// </summary>
        private void AppendDamageTypes(ArtifactGameModel item)
        {
            //collate all of the damage and effect types like this        
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> damageMethods = item.GetOffensiveDamageMethodBonuses().Where(x => x.Value > 0);
            // BASE is filtered out so that it is never listed as a damage type.
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageEffects, int>> damageEffects = item.GetOffensiveDamageEffectBonuses().Where(x => x.Key != ArtifactTemplateManager.DamageEffects.BASE && x.Value > 0);
            // Only scatter entries with a positive value are kept; the first of them supplies the
            // projectile count below.
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> scatter = item.GetScatter().Where(x=>x.Value > 0);         

            // hasDamage controls both the header and the closing trim, so the trim only removes a
            // separator this method added.
            bool hasDamage = damageMethods.Count() > 0 || damageEffects.Count() > 0;
            if(hasDamage)
            {
                stringBuilder.Append("Penetration: ");            
            }

            foreach(KeyValuePair<ArtifactTemplateManager.DamageMethods, int> damageMethod in damageMethods)
            {                
                string method = damageMethod.Key.ToString();
                // Title-cases the enum name by keeping its first letter and lower-casing the rest,
                // so BALLISTIC with value 4 becomes "Ballistic +4, ".
                stringBuilder.Append(string.Format("{0}{1} +{2}, ", method.Substring(0,1), method.ToLower().Substring(1), damageMethod.Value));
            }

            if(scatter.Count() > 0)
            {
                // Only the first positive scatter entry is used, and a count of 1 is not shown, so
                // only multi-projectile items get a "Projectiles:" line.
                int scatterAmount = scatter.First().Value;
                if(scatterAmount > 1)
                {
                    stringBuilder.Append("\nProjectiles: ");
                    stringBuilder.Append(scatterAmount);
                    // When no damage line follows, two spaces pad the text so that the closing
                    // two-character trim removes them instead of the count's digits.
                    if(!damageEffects.Any())
                        stringBuilder.Append("  ");
                }
            }

            if(damageEffects.Any())
            {
                // The damage line starts on a new line, and the ", " from the last penetration
                // entry stays before it. For example, Ballistic 4 with 3 projectiles and Heat 2
                // gives "Penetration: Ballistic +4, \nProjectiles: 3\nDamage: Heat +2\n" after the
                // trim.
                stringBuilder.Append("\nDamage: ");
                foreach(KeyValuePair<ArtifactTemplateManager.DamageEffects, int> damageEffect in damageEffects)
                {
                    string effect = damageEffect.Key.ToString();
                    stringBuilder.Append(string.Format("{0}{1} +{2}, ", effect.Substring(0,1), effect.ToLower().Substring(1), damageEffect.Value));
                }
            }

            if(hasDamage)
            {
                // Removes the last ", ", or the two padding spaces, then ends the section with a
                // newline.
                stringBuilder.Length = stringBuilder.Length - 2;
                stringBuilder.Append("\n");
            }
        }

        /// <summary>
        /// Armour and resistance entries share one line. For example, armour 3 on all four methods
        /// plus heat resistance 2 gives "Armour: All +3, Resists: Heat +2" after the closing trim.
        /// </summary>
        private void AppendDefenseTypes(ArtifactGameModel item)
        {
            //collate all of the armour and reisst types like this        
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> armourMethods = item.GetDefensiveDamageMethodBonuses().Where(x => x.Value > 0);
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageEffects, int>> resistEffects = item.GetDefensiveDamageEffectBonuses().Where(x=>x.Value > 0);
            
            bool hasArmour = armourMethods.Count() > 0;
            bool hasResist = resistEffects.Count() > 0;

            if(hasArmour)
            {
                stringBuilder.Append("Armour: ");

                // "All" is used only when exactly four positive methods are present and every
                // value equals the first. Otherwise each method is listed separately.
                bool hasAllArmour = armourMethods.Count() == 4;
                bool isAllSame = true;
                // First() runs only inside the hasArmour branch, so the sequence has at least one
                // entry here.
                int value = armourMethods.First().Value;
                if(hasAllArmour) foreach (var line in armourMethods)
                {
                    if(line.Value != value)
                    {
                        isAllSame = false;
                        break;
                    }
                }
                
                if(hasAllArmour && isAllSame)
                {
                    string method = "All";
                    stringBuilder.Append(string.Format("{0}{1} +{2}, ", method.Substring(0,1), method.ToLower().Substring(1), value));
                }
                else
                {
                    foreach(KeyValuePair<ArtifactTemplateManager.DamageMethods, int> damageMethod in armourMethods)
                    {                
                        string method = damageMethod.Key.ToString();
                        stringBuilder.Append(string.Format("{0}{1} +{2}, ", method.Substring(0,1), method.ToLower().Substring(1), damageMethod.Value));
                    }
                }
            }

            if(hasResist)
            {
                stringBuilder.Append("Resists: ");

                // Same collapse to "All" for resistances, which needs exactly eight positive
                // effects that all share one value.
                bool hasAllResist = resistEffects.Count() == 8;
                bool isAllSame = true;
                int value = resistEffects.First().Value;
                if(hasAllResist) foreach (var line in resistEffects)
                {
                    if(line.Value != value)
                    {
                        isAllSame = false;
                        break;
                    }
                }

                if(hasAllResist && isAllSame)
                {
                    string effect = "All";
                    stringBuilder.Append(string.Format("{0}{1} +{2}, ", effect.Substring(0,1), effect.ToLower().Substring(1), value));
                }
                else
                {
                    foreach(KeyValuePair<ArtifactTemplateManager.DamageEffects, int> damageEffect in resistEffects)
                    {
                        string effect = damageEffect.Key.ToString();
                        stringBuilder.Append(string.Format("{0}{1} +{2}, ", effect.Substring(0,1), effect.ToLower().Substring(1), damageEffect.Value));
                    }
                }
            }

            // One trim serves both groups, because whichever group wrote last left the trailing ",
            // ".
            if(hasArmour || hasResist)
            {
                stringBuilder.Length = stringBuilder.Length - 2;
                stringBuilder.Append("\n");
            }
        }

        private void AppendAttachmentPoints(ArtifactGameModel item)
        {
            // Lists the ports the item provides, with key names lower-cased; for example, 2 weapon
            // points and 1 tech point give "Ports: 2x weapons, 1x tech" in dictionary order.
            IEnumerable<KeyValuePair<ArtifactTemplateManager.AttachmentTypes, int>> attachPoints = item.GetAttachPointsProvided().Where(x => x.Value > 0);

            if(attachPoints.Count() > 0)
            {
                stringBuilder.Append("Ports: ");
            }

            attachPoints.ForEach(x=>
            {
                stringBuilder.Append(string.Format("{0}x {1}, ", x.Value, x.Key.ToString().ToLower()));
            });
            
            if(attachPoints.Count() > 0)
            {
                stringBuilder.Length = stringBuilder.Length - 2;
                stringBuilder.Append("\n");
            }
        }

        private void AppendRequiredAttachmentPoints(ArtifactGameModel item)
        {
            // Same format as the provided ports, for the ports the item needs, under "Required
            // ports:".
            IEnumerable<KeyValuePair<ArtifactTemplateManager.AttachmentTypes, int>> attachPoints = item.GetAttachPointsRequired().Where(x => x.Value > 0);

            if(attachPoints.Count() > 0)
            {
                stringBuilder.Append("Required ports: ");
            }

            attachPoints.ForEach(x=>
            {
                stringBuilder.Append(string.Format("{0}x {1}, ", x.Value, x.Key.ToString().ToLower()));
            });
            
            if(attachPoints.Count() > 0)
            {
                stringBuilder.Length = stringBuilder.Length - 2;
                stringBuilder.Append("\n");
            }
        }

        private void AppendStimBonuses(ArtifactGameModel item)
        {
            // Lists positive stimulant attribute boosts, title-cased from the attribute names,
            // then trims the final ", " and ends the line.
            IEnumerable<KeyValuePair<AgentTemplate.Attributes, int>> boosts = item.GetStimulantBonuses().Where(x=>x.Value > 0);

            if(boosts.Count() > 0)
            {
                stringBuilder.Append("Boosts: ");
            }

            foreach(KeyValuePair<AgentTemplate.Attributes, int> boost in boosts)
            {
                string effect = boost.Key.ToString();
                stringBuilder.Append(string.Format("{0}{1} +{2}, ", effect.Substring(0,1), effect.ToLower().Substring(1), boost.Value));
            }
            
            if(boosts.Count() > 0)
            {
                stringBuilder.Length = stringBuilder.Length - 2;
                stringBuilder.Append("\n");
            }
        }

        private void AppendDetection(ArtifactGameModel item)
        {
            // Lists positive detection thresholds, title-cased; for example, THERMAL at 5 gives
            // "Detects: Thermal +5".
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DetectionTypes, int>> detects = item.GetDetectionThresholds().Where(x=>x.Value > 0);

            if(detects.Count() > 0)
            {
                stringBuilder.Append("Detects: ");
            }

            foreach(KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> detect in detects)
            {
                string effect = detect.Key.ToString();
                stringBuilder.Append(string.Format("{0}{1} +{2}, ", effect.Substring(0,1), effect.ToLower().Substring(1), detect.Value));
            }
            
            if(detects.Count() > 0)
            {
                stringBuilder.Length = stringBuilder.Length - 2;
                stringBuilder.Append("\n");
            }
        }

        /// <summary>
        /// Unlike the other sections, this one lists only negative values and prints them with
        /// their own sign, with no added "+"; for example, OPTICAL at -10 gives "Cloaks: Optical
        /// -10". A null profile writes nothing.
        /// </summary>
        private void AppendStealth(ArtifactGameModel item)
        {
            Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealths = item.GetStealthProfile();

            if(stealths == null)
            {
                return;
            }

            IEnumerable<KeyValuePair<ArtifactTemplateManager.DetectionTypes, int>> boosts = item.GetStealthProfile().Where(x=>x.Value < 0);

            if(boosts.Count() > 0)
            {
                stringBuilder.Append("Cloaks: ");
            }

            foreach(KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> boost in boosts)
            {
                string effect = boost.Key.ToString();
                stringBuilder.Append(string.Format("{0}{1} {2}, ", effect.Substring(0,1), effect.ToLower().Substring(1), boost.Value));
            }
            
            if(boosts.Count() > 0)
            {
                stringBuilder.Length = stringBuilder.Length - 2;
                stringBuilder.Append("\n");
            }
        }

        //return the formatted string
        public string GenerateDescriptionForItem(ArtifactGameModel item)
        {
            // Reset because the builder is static and still holds the previous item's text.
            stringBuilder.Length = 0;

            // The call order here is the order in which lines appear in the description. Every
            // section that writes something ends with a newline, so the final one-character cut
            // always removes a newline.
            AppendItemName(item);
            AppendDescription(item);
            AppendBonuses(item);
            AppendHackBonuses(item);
            AppendDetection(item);
            AppendStealth(item);
            AppendStimBonuses(item);
            AppendDamageTypes(item);
            AppendDefenseTypes(item);            
            AppendAttachmentPoints(item);
            AppendRequiredAttachmentPoints(item);            
            AppendPowerGenerationAndUsage(item);

            //remove the trailing newline at the end of the string
            stringBuilder.Length = stringBuilder.Length - 1;

            return stringBuilder.ToString();
        }

    }
}
