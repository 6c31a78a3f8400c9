/*
 * Builds a knowledge-gated description of one enemy species from an AgentTemplate. The constructor
 * registers each readable public property as a knowable, finds or creates an example enemy entity,
 * and copies its combat profiles and equipment text. It also composes a speed, health and
 * awareness summary, then recycles the entity if it created one. Each public property returns its
 * value only when its own PropertyInfo is in knownProps, and null otherwise. Text properties that
 * are not set in the constructor are built on their first known read and then cached.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Uses the knowables and knownProps collections, which are not declared here and so come from the
/// base class; the getters read knownProps but never change it.
/// </summary>
public class EnemySpeciesMirror : Mirror, IKnowledgeMirror
{
    /// <summary>
    /// Template being described; the lazy text getters read it after construction, and
    /// GetReferenceTemplate hands it out.
    /// </summary>
    private AgentTemplate referenceModel;
    /// <summary>
    /// These lazily built strings use null to mean "not built yet"; once set, a value is never
    /// rebuilt.
    /// </summary>
    private string _speciesName;
    private string _characteristicDescription;
    private string _bodyComposition;
    private string _bodySize;
    private string _bodyParts;
    private string _motility;
    /// <summary>
    /// Unlike the other strings, this one is filled in the constructor, so it is never null after
    /// construction.
    /// </summary>
    private string _attributesDescription;
    /// <summary>
    /// These profile dictionaries are copied once from the example entity and never refreshed. The
    /// getters return the stored references themselves.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> _penetration;
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _effects;
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> _armour;
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _resistances;
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> _stealth;
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> _detection;
    private string _equipment;
    
    public EnemySpeciesMirror(AgentTemplate model, KnowledgeManager km)
    {
        // Keys are the reflected PropertyInfo objects, each with value 100, added in the order
        // Shuffle yields. Every getter below looks itself up with GetProperty by name, so renaming
        // a property without changing its string makes it permanently unknown.
        foreach (var prop in typeof (EnemySpeciesMirror).GetProperties().Where(p=>p.CanRead).Shuffle())
            this.knowables.Add(prop, 100);
        this.referenceModel = model;
        this.KnowledgeManager = km;
        // Any existing threat of this template serves as the sample; only the first one is used.
        var enemyGameModel = (this.KnowledgeManager.GetIndividualThreats(referenceModel).FirstOrDefault());
        EnemyAgentGameEntity entity = null;
        bool entityMade = false;
        // There are three cases: no model (create model and entity), a model with no deployed
        // entity (create entity), or a model with an entity (reuse it). entityMade records whether
        // the entity belongs to this constructor.
        if (enemyGameModel == null)
        { // There is no instance of this enemy species, so we make one
            enemyGameModel = new EnemyAgentGameModel(model);
            entity = EntityManager.GetNewGameEntityForWorld<EnemyAgentGameEntity>(null, Vector3.zero, enemyGameModel);
            entityMade = true;
        } else
        { // there is an instance of this enemy species
            // we check if there is an entity of this enemy deployed to the world yet.
            entity = EntityManager.ModelToEntity<EnemyAgentGameEntity>(enemyGameModel);
            if (entity == null)
            { // if there isn't, we make one.
                entity = EntityManager.GetNewGameEntityForWorld<EnemyAgentGameEntity>(null, Vector3.zero, enemyGameModel);
                entityMade = true;
            }
        }
        // The profiles below can only be read from an entity, so construction fails with an
        // exception rather than leaving the snapshots null.
        if (entity == null)
            throw new Exception("Could not create example enemy for enemy species mirror: " + model.baseAgentType + " " + model.Morphology);
        
        // The equipment text is taken from the game model, not from the entity.
        this._equipment = RootTemplateManager.Instance.agents.ChatterBox.GetArmamentDescription(ChatFormat.LIBRARY, enemyGameModel);
        this._detection = entity.GetDetectionThreshold();
        this._stealth = entity.GetStealthProfile(true);
        this._resistances = entity.GetDamageResistances();
        this._armour = entity.GetPenetrationResistances();
        this._effects = entity.GetDamageEffectsForAttack(false);
        this._penetration = entity.GetDamagePenetrationsForAttack(false);

        var attributeOverview = new StringBuilder();
        // interpret combat speed and health
        var speed = enemyGameModel.SpeedModifier;
        // Speed bands, upper bounds exclusive: <0.5, <0.75, <1.25, <2, else. For example, 0.6
        // gives "Moves slowly." and exactly 1.25 gives "Moves fast."
        if (speed < 0.5f)
        {
            attributeOverview.Append("Very slow. ");
        } else if (speed < 0.75f)
        {
            attributeOverview.Append("Moves slowly. ");
        } else if (speed < 1.25f)
        {
            attributeOverview.Append("Moderately fast. ");
        } else if (speed < 2f)
        {
            attributeOverview.Append("Moves fast. ");
        } else
        {
            attributeOverview.Append("Very fast. ");
        }
        // Health uses the same band edges as speed. For example, 1.0 gives "Average vitality." and
        // 2.0 gives "Very strong."
        var health = enemyGameModel.HealthModifier;
        if (health < 0.5f)
        {
            attributeOverview.Append("Very weak. ");
        } else if (health < 0.75f)
        {
            attributeOverview.Append("Somewhat weak. ");
        } else if (health < 1.25f)
        {
            attributeOverview.Append("Average vitality. ");
        } else if (health < 2f)
        {
            attributeOverview.Append("Strong and hardy. ");
        } else
        {
            attributeOverview.Append("Very strong. ");
        }
        // interpret awareness
        var numNonBlind = this._detection.Values.Count(v => v > 1);
        // The divisor is the number of DetectionTypes enum values, not the dictionary count, so
        // types missing from the dictionary pull the average toward zero. For example, a sum of 24
        // over 4 enum values gives 6, which reads as "Moderate reaction speed."
        var avgWariness = (float) this._detection.Values.Sum() / Enum.GetValues(typeof (ArtifactTemplateManager.DetectionTypes)).Length;
        // With 0 non-blind types the text is the "almost blind" sentence, with 1 or 2 it is the
        // "blindspots" sentence, and with 3 or more it is "Broad perceptive powers."
        if (numNonBlind == 0)
        { // all blind
            attributeOverview.Append("Very slow to react, almost blind");
        } else if (numNonBlind < 3)
        {
            attributeOverview.Append("Perceptive in some situations, but may have blindspots. ");
        } else
        {
            attributeOverview.Append("Broad perceptive powers. ");
        }
        // The reaction-speed sentence is skipped when every type is blind, because the blind
        // sentence already covers it. The bands are avg<5, avg<10, else.
        if (numNonBlind > 0)
        {
            if (avgWariness < 5)
            {
                attributeOverview.Append("Generally slow to react. ");
            } else if (avgWariness < 10)
            {
                attributeOverview.Append("Moderate reaction speed. ");
            } else
            {
                attributeOverview.Append("Quick to reack. ");
            }
        }
        
        this._attributesDescription = attributeOverview.ToString();
        
        // Only an entity created above is recycled. An entity that was already deployed is left
        // untouched.
        if (entityMade)
            entity.Recycle(true);
    }
    
    public String SpeciesName
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("SpeciesName")))
            {
                // Built on the first known read by joining the display name and the morphology
                // name with a space, then cached.
                return this._speciesName == null ? this._speciesName = referenceModel.DisplayName + " " + ChatterBox.MorphologyToName[referenceModel.Morphology] : this._speciesName;
            }
            return null;
        }
    }

    public string CharacteristicDescription
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("CharacteristicDescription")))
            {
                // The text is built once. An empty result is cached as an empty string, so it is
                // not rebuilt.
                if (_characteristicDescription == null)
                {
                    var chatterBox = RootTemplateManager.Instance.agents.ChatterBox;
                    var sb = new StringBuilder();
                    // Only the four listed variant types add an opening sentence; any other
                    // variant starts straight with the bias sentences.
                    if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.ENHANCED)
                    {
                        sb.Append("Modified, violent variant of the host species. ");
                    } else if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.DISEASED)
                    {
                        sb.Append("Infected variants of the host species. Biologically unstable. Atmospheric contagion heals wounds. ");
                    } else if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.GHOST)
                    {
                        sb.Append("Unknown properties. Can move through objects. ");
                    } else if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.POSSESSED)
                    {
                        sb.Append("Psychologically unstable members of the host species. ");
                    }
                    foreach (var bias in referenceModel.characteristicBiases)
                    {
                        // Biases of NONE add nothing. HIGH and LOW map to the matching qualifier,
                        // and any other bias value becomes VARIES.
                        if (bias.Value != AgentTemplate.Biases.NONE)
                        {
                            RelativeDescriptionQualifiers magnitude = RelativeDescriptionQualifiers.VARIES;
                            if (bias.Value == AgentTemplate.Biases.HIGH)
                            {
                                magnitude = RelativeDescriptionQualifiers.HIGH;
                            }
                            else if (bias.Value == AgentTemplate.Biases.LOW)
                            {
                                magnitude = RelativeDescriptionQualifiers.LOW;
                            }
                            // COORDINATION, PATTERN and VULNERABILITY are included at any
                            // magnitude. BRUTALITY, REGENERATION, DRAGGING and MYSTERY are
                            // included only when HIGH. Any other dimension is never described. For
                            // example, a LOW REGENERATION bias is skipped.
                            bool include = false;
                            if (bias.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.BRUTALITY &&
                                magnitude == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            } else if (bias.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.COORDINATION)
                            {
                                include = true;
                            }  else if (bias.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.PATTERN)
                            {
                                include = true;
                            }  else if (bias.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.REGENERATION &&
                                       magnitude == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            }  else if (bias.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.DRAGGING &&
                                       magnitude == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            }  else if (bias.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.MYSTERY &&
                                       magnitude == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            } else if (bias.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.VULNERABILITY)
                            {
                                include = true;
                            }

                            if (include)
                            {
                                var description = chatterBox.GetCharacteristicDescription(ChatFormat.LIBRARY, magnitude, bias.Key.dimensionType);
                                // Dimensions with no text from the ChatterBox are dropped, so no
                                // empty ". " fragment is added.
                                if (!String.IsNullOrEmpty(description))
                                    sb.Append(description + ". ");
                            }
                        }
                    }
                    this._characteristicDescription = sb.ToString();
                }
                return this._characteristicDescription;
            }
            return null;
        }
    }

    public String BodyComposition
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("BodyComposition")))
            {
                if (this._bodyComposition == null)
                {
                    var bodyCompositions = referenceModel.bodyCompositionWeights;
                    var sb = new StringBuilder();
                    var chatterBox = RootTemplateManager.Instance.agents.ChatterBox;
                    // Adds one sentence per composition key in dictionary order; the weights
                    // themselves are not used.
                    foreach (var bodyComp in bodyCompositions)
                        sb.Append(chatterBox.GetCompositionDescription(ChatFormat.LIBRARY, bodyComp.Key.type) + ". ");
                    this._bodyComposition = sb.ToString();
                }
                return this._bodyComposition;
            }
            return null;
        }
    }
    
    public String BodySize
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("BodySize")))
            {
                if (this._bodySize == null)
                {
                    var bodySizes = referenceModel.bodySizeWeights;
                    var sb = new StringBuilder();
                    // Lists each body size entry's name as a sentence, ignoring the weights.
                    foreach (var bodyComp in bodySizes)
                        sb.Append(bodyComp.Key.name + ". ");
                    this._bodySize = sb.ToString();
                }
                return this._bodySize;
            }
            return null;
        }
    }

    public string BodyParts
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("BodyParts")))
            {
                if (_bodyParts == null)
                {
                    // The overview is cached with ". " always appended, even if the returned text
                    // is empty.
                    _bodyParts = RootTemplateManager.Instance.agents.ChatterBox.GetBodyPartOverview(ChatFormat.LIBRARY, referenceModel, false) + ". ";
                }
                return this._bodyParts;
            }
            return null;
        }
    }

    public string Motility
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Motility")))
            {
                if (_motility == null)
                {
                    var motility = RootTemplateManager.Instance.agents.ChatterBox.GetMotilityDescription(ChatFormat.LIBRARY, referenceModel);
                    // A null description is cached as an empty string, so it is not requested
                    // again and no bare ". " appears.
                    if (motility == null)
                        _motility = String.Empty;
                    else
                        _motility = motility + ". ";
                }
                return this._motility;
            }
            return null;
        }
    }

    public String AttributesDescription
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("AttributesDescription")))
            {
                // The value was already computed in the constructor, so no lazy build is needed
                // here; only the knowledge gate applies.
                return this._attributesDescription;
            }
            return null;
        }
    }

    /// <summary>
    /// The profile getters return the stored snapshot references when known, so a caller that
    /// changes a returned dictionary changes the cached profile.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> Penetration
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Penetration")))
            {
                return this._penetration;
            }
            return null;
        }
    }

    public Dictionary<ArtifactTemplateManager.DamageEffects, int> Effects
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Effects")))
            {
                return this._effects;
            }
            return null;
        }
    }

    public Dictionary<ArtifactTemplateManager.DamageMethods, int> Armour
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Armour")))
            {
                return this._armour;
            }
            return null;
        }
    }

    public Dictionary<ArtifactTemplateManager.DamageEffects, int> Resistances
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Resistances")))
            {
                return this._resistances;
            }
            return null;
        }
    }

    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> Stealth
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Stealth")))
            {
                return this._stealth;
            }
            return null;
        }
    }

    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> Detection
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Detection")))
            {
                return this._detection;
            }
            return null;
        }
    }

    public String Equipment
    {
        get
        {
            if (this.knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Equipment")))
            {
                return this._equipment;
            }
            return null;
        }
    }

    /// <summary>
    /// Unlike the properties, this method is not gated by knownProps, and reflection over
    /// properties does not make it a knowable.
    /// </summary>
    public AgentTemplate GetReferenceTemplate()
    {
        return this.referenceModel;
    }
}
