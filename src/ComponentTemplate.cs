/// <summary>
/// Holds the fixed description of one component type as plain data with no behaviour of its own.
/// Most stats are stored as integer arrays in dictionaries keyed by actions, attachment types,
/// consumable templates, damage kinds or detection types. Single-value stats and flat min/max pairs
/// are properties instead. Every collection is created with the instance, so a new template starts
/// with empty maps rather than null ones. Nothing here checks array lengths or that a minimum is
/// not greater than its maximum, so whatever fills these fields must keep those shapes consistent.
/// </summary>
public class ComponentTemplate
{
	public int id { get; set; }
    public int package_id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }

    /// <summary>
    /// This is a field rather than a property, so it holds the enum's zero value until set, and
    /// nothing here ties it to the hackableOptions set.
    /// </summary>
    public HackableStates defaultHackableState;

    /// <summary>
    /// Each action maps to an integer array whose layout is not enforced here, so every reader of
    /// these MinMax maps must agree on which index holds which bound.
    /// </summary>
    public System.Collections.Generic.Dictionary<Action, int[]> actionMinMax = new System.Collections.Generic.Dictionary<Action, int[]>();
    public System.Collections.Generic.Dictionary<AttachmentType, int[]> attachmentPointsRequiredMinMax = new System.Collections.Generic.Dictionary<AttachmentType, int[]>();
    public System.Collections.Generic.Dictionary<AttachmentType, int[]> attachmentPointsProvidedMinMax = new System.Collections.Generic.Dictionary<AttachmentType, int[]>();
    /// <summary>
    /// Active and passive consumable use are kept in separate maps, so one consumable can carry
    /// different values for each.
    /// </summary>
    public System.Collections.Generic.Dictionary<ConsumableTemplate, int[]> activeConsumableUseMinMax = new System.Collections.Generic.Dictionary<ConsumableTemplate, int[]>();
    public System.Collections.Generic.Dictionary<ConsumableTemplate, int[]> passiveConsumableUseMinMax = new System.Collections.Generic.Dictionary<ConsumableTemplate, int[]>();
    public System.Collections.Generic.Dictionary<ConsumableTemplate, int[]> consumableGroupSizeMinMax = new System.Collections.Generic.Dictionary<ConsumableTemplate, int[]>();
    /// <summary>
    /// Because this is a set, adding the same state twice keeps only one entry.
    /// </summary>
    public System.Collections.Generic.HashSet<HackableStates> hackableOptions = new System.Collections.Generic.HashSet<HackableStates>();
    /// <summary>
    /// These maps hold one integer per key, unlike the array-valued maps above.
    /// </summary>
    public System.Collections.Generic.Dictionary<AgentTemplate.Attributes, int> stimulants = new System.Collections.Generic.Dictionary<AgentTemplate.Attributes, int>();
    public System.Collections.Generic.Dictionary<Action, int> manipulations = new System.Collections.Generic.Dictionary<Action, int>();


    public int storageNeeded { get; set; }
    public int storageProvided { get; set; }
    public int magStorageProvided { get; set; }

    //these are the relevant stats for each action

    public int activeRangeMin { get; set; }
    public int activeRangeMax { get; set; }

    public System.Collections.Generic.Dictionary<DamageEffect, int[]> offensiveDamageEffectMinMax = new System.Collections.Generic.Dictionary<DamageEffect, int[]>();
    public System.Collections.Generic.Dictionary<DamageMethod, int[]> offensiveDamageMethodMinMax = new System.Collections.Generic.Dictionary<DamageMethod, int[]>();

    public int passiveRangeMin { get; set; }
    public int passiveRangeMax { get; set; }

    public int activePowerUseMin { get; set; }
    public int activePowerUseMax { get; set; }

    public int passivePowerUseMin { get; set; }
    public int passivePowerUseMax { get; set; }

    public int powerGenerationMin { get; set; }
    public int powerGenerationMax { get; set; }
    public int powerRegenerationRate { get; set; }

    public System.Collections.Generic.Dictionary<DamageMethod, int[]> rateOfFireMinMax = new System.Collections.Generic.Dictionary<DamageMethod, int[]>();
    public System.Collections.Generic.Dictionary<DamageMethod, int[]> scatterMinMax = new System.Collections.Generic.Dictionary<DamageMethod, int[]>();

    public System.Collections.Generic.Dictionary<DamageEffect, int[]> defensiveDamageEffectMinMax = new System.Collections.Generic.Dictionary<DamageEffect, int[]>();
    public System.Collections.Generic.Dictionary<DamageMethod, int[]> defensiveDamageMethodMinMax = new System.Collections.Generic.Dictionary<DamageMethod, int[]>();


    public System.Collections.Generic.Dictionary<DetectionType, int[]> detectionTypeMinMax = new System.Collections.Generic.Dictionary<DetectionType, int[]>();
    public System.Collections.Generic.Dictionary<DetectionType, int[]> stealthTypeMinMax = new System.Collections.Generic.Dictionary<DetectionType, int[]>();
    public int furnitureHeight { get; set; }
    public int furnitureWidth { get; set; }
    public int furnitureLength { get; set; }
    public ArtifactTemplateManager.FurnitureProfiles furnitureProfile { get; set; }

    public int spawnPower { get; set; }
    public int controllerPower { get; set; }


	/// <summary>
	/// These flags are independent, so nothing stops more than one of them from being true at once.
	/// </summary>
	public bool isCorpse { get; set; }
	public bool isTrinket { get; set; }
	public bool isStartMarker { get; set; }
    public bool isCrewLog { get; set; }

    public int travelBonus { get; set; }

    public int firewallBonus { get; set; }
    public int scrambleBonus { get; set; }
}
