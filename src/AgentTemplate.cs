/*
 * Describes one kind of agent as data: its id and names, class and variant, attribute ranges and
 * biases, name pools, actions, body traits, and weighted damage and motility preferences. Most of
 * these are dictionaries from an option to a weight. Two methods act on that data.
 * GenerateAccessibleArtifactsFromTemplates rebuilds the artifacts the agent can reach on the
 * market, using Morphology to set quality and the offense weight tables to choose weapon methods
 * and effects, so those tables and the two capability flags must be filled before it runs.
 * GetReporter turns the fields into labeled rows for display.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;
using static ArtifactTemplateManager;

public class AgentTemplate : ModelTemplate
{
    public enum Attributes
    {
        VIGOR = 0,
        ACUITY = 1,
        WITS = 2,
        GRIT = 3
    }

    /// Determines the amount of Attributes granted by this enum. [X][X][X][X] where X = Value, total + 4.
    public enum Biases
    {
        LOW = 1, //[0-1][0-1][0-1][0-1]
        ANY = 2, //[0-3][0-3][0-3][0-3]
        HIGH = 3, //[0-2][0-2][0-2][0-2]
        GENERATE = 4, // Use the genericAttributes
        NONE = 5 // +0 All
    }

    public enum Genders
    {
        MALE,
        FEMALE,
        NONE
    }

    public enum AgentClasses
    {
        DEADNAUT,
        HOST,
        MUTANT,
        SPECTRAL,
        DEMIGOD,
        AFTERLIFE,
        BESTIAL,
    }

    public enum AgentVariants
    {
        HUMAN,
        SOPHONT,

        POSSESSED,
        DISEASED,
        ENHANCED,

        GHOST,
        POLTERGEIST,
        HORROR,

        CONTROLLER,
        ANGEL,
        DEMON,

        CRITTER,
        CREATURE,

        HYBRID
    }

    /// <summary>
    /// Starts at -1, and this class never assigns it.
    /// </summary>
    public long dbRef = -1L;

    public int id { get; set; }

    public string name { get; set; }

    private string _displayName = null;
    public List<string> AltDisplayNames = new List<string>();

    public string DisplayName
    {
        get
        {
            // A random pick from AltDisplayNames is made on the first read and kept. While the
            // cached value is null, each read picks again, and SetDisplayName can replace it at
            // any time.
            if (_displayName == null)
            {
                _displayName = NumericUtilities.Random(AltDisplayNames);
            }

            return _displayName;
        }
    }

    public void SetDisplayName(string name)
    {
        _displayName = name;
    }

    public string desc { get; set; }
    public IKnowledgeMirror Knowledge { get; set; }

    public AgentClasses baseAgentType { get; set; }
    public AgentVariants baseVariantType { get; set; }
    public bool IsBaseVariantTemplate { get; set; }
    public enum Morphologies
    {
        TYPE_A, // -1 Max VAWG
        TYPE_B, // 0 Max VAWG
        TYPE_C, // 0 Max VAWG
        TYPE_D // +1 Max VAWG
    }

    public Morphologies Morphology { get; set; }
    /// <summary>
    /// Only GetReporter reads this, and it adds a Parent row with the parent's name and id when it
    /// is set.
    /// </summary>
    public AgentTemplate ParentTemplate { get; set; }

    ///meta
    public int maxVAWGAllocation { get; set; }
    public CultureAspect DefiningCultureAspectPrimary { get; set; }
    public CultureAspect DefiningCultureAspectSecondary { get; set; }

    ///braintron

    public Dictionary<Attributes, int[]> MinMaxAttributes = new Dictionary<Attributes, int[]>
    {
        {Attributes.VIGOR, new int[] { 0, 0 } },
        {Attributes.ACUITY, new int[] { 0, 0 } },
        {Attributes.WITS, new int[] { 0, 0 } },
        {Attributes.GRIT, new int[] { 0, 0 } }
    };

    /// <summary>
    /// Starts empty, unlike MinMaxAttributes, which starts with a [0, 0] pair for each of the four
    /// attributes. GetReporter prints index 0 of that pair as the minimum and index 1 as the
    /// maximum.
    /// </summary>
    public Dictionary<Attributes, Biases> AttributeBiases = new Dictionary<Attributes, Biases>();

    public Dictionary<CultureDimension, Biases> cultureBiases = new Dictionary<CultureDimension, Biases>();
    public Dictionary<CharacteristicDimension, Biases> characteristicBiases = new Dictionary<CharacteristicDimension, Biases>();

    public Dictionary<Genders, float> genderWeights = new Dictionary<Genders, float>();

    /// <summary>
    /// First names are grouped by gender, and each name maps to an int. GetReporter reports only
    /// how many names each gender has.
    /// </summary>
    public Dictionary<Genders, Dictionary<string, int>> firstNamesByGender = new Dictionary<Genders, Dictionary<string, int>>();
    public Dictionary<string, int> secondNames = new Dictionary<string, int>();
    public bool canWieldArtifacts { get; set; }
    public bool canWearSuit { get; set; }

    /// moveset
    public Dictionary<Action, bool> activeActions = new Dictionary<Action, bool>(); //Action, CanBeDeselected
    /// <summary>
    /// Same shape as activeActions. GetReporter lists both under one "Action:" label, so its rows
    /// do not show which list an action came from.
    /// </summary>
    public Dictionary<Action, bool> passiveActions = new Dictionary<Action, bool>();

    /// aesthetics
    public Dictionary<BodyComposition, int> bodyCompositionWeights = new Dictionary<BodyComposition, int>();
    public Dictionary<BodySize, int> bodySizeWeights = new Dictionary<BodySize, int>();

    /// <summary>
    /// Each body part maps to an int array, which GetReporter joins with dashes.
    /// </summary>
    public Dictionary<BodyPart, int[]> bodyPartsMinMax = new Dictionary<BodyPart, int[]>();
    public Dictionary<BodyPart, bool> bodyPartSymmetry = new Dictionary<BodyPart, bool>();

    public Dictionary<ArtifactTemplate, int> bodyPartTemplatePreferences = new Dictionary<ArtifactTemplate, int>();
    public List<ComponentTemplate> bodyPartWeaponComponentMods = new List<ComponentTemplate>();

    public List<ComponentTemplate> bodyPartSkinComponentMods = new List<ComponentTemplate>();
    public List<DamageEffects> bodyPartSkinEffectVulnerabilities = new List<DamageEffects>();
    public List<DamageMethods> bodyPartSkinMethodVulnerabilities = new List<DamageMethods>();

    public Dictionary<ArtifactTemplate, int> bodyAugments = new Dictionary<ArtifactTemplate, int>();

    /// beats
    public Dictionary<DamageEffect, int> damageEffectOffenseWeights = new Dictionary<DamageEffect, int>();
    public Dictionary<DamageEffect, int> damageEffectDefenseWeights = new Dictionary<DamageEffect, int>();
    /// <summary>
    /// Together with damageEffectOffenseWeights, this table drives weapon choice in
    /// GenerateAccessibleArtifactsFromTemplates. AgentManager.OutputStatus also prints it.
    /// </summary>
    public Dictionary<DamageMethod, int> damageMethodOffenseWeights = new Dictionary<DamageMethod, int>();
    public Dictionary<DamageMethod, int> damageMethodDefenseWeights = new Dictionary<DamageMethod, int>();

    public Dictionary<Motility, int> motilityWeights = new Dictionary<Motility, int>();

    /// market presence
    public Dictionary<ArtifactGameModel, int> accessibleArtifacts = new Dictionary<ArtifactGameModel, int>();

    public void GenerateAccessibleArtifactsFromTemplates()
    {
        ArtifactTemplateManager atManager = Singleton<RootTemplateManager>.Instance.artifacts;

        // Morphology sets artifact quality: TYPE_A is always LOW and TYPE_D always MED, while
        // TYPE_B and TYPE_C toss a coin between LOW and MED. Any other value falls back to LOW.
        MarketManager.Quality ResolveQualityFromMorphology()
        {
            switch (Morphology)
            {
                case AgentTemplate.Morphologies.TYPE_A:
                    return MarketManager.Quality.LOW;

                case AgentTemplate.Morphologies.TYPE_B:
                    return Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED;

                case AgentTemplate.Morphologies.TYPE_C:
                    return Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED;

                case AgentTemplate.Morphologies.TYPE_D:
                    return MarketManager.Quality.MED;
            }

            return MarketManager.Quality.LOW;
        }

        var quality = ResolveQualityFromMorphology();

        // Clearing first means repeated calls replace the previous artifacts instead of adding to
        // them.
        accessibleArtifacts.Clear();
        // Generate the deadnaut their items

        if (canWieldArtifacts)
        {
            // Effect and method are drawn independently, each from its own weight table, and only
            // their labels are passed on to weapon generation.
            var effect = damageEffectOffenseWeights.RandomElementByWeight(kvp => kvp.Value).Key.label;
            var primary = damageMethodOffenseWeights.RandomElementByWeight(kvp => kvp.Value).Key.label;
            var weapon = MarketManager.GenerateNewWeapon(primary, effect, quality, true);

            /// Overcomplicated nicety
            StringBuilder sb = new StringBuilder();
            // Only MED quality gets a second effect modded onto the weapon. MED is reached by
            // TYPE_D, or by TYPE_B and TYPE_C when Coin.Toss returns false.
            if (quality != MarketManager.Quality.LOW)
            {
                // Candidates are the offense effects whose label differs from the primary effect,
                // so the mod never repeats it. If the table holds only that label, the weapon
                // stays unmodded and a note goes to sb instead.
                var otherMethods = damageEffectOffenseWeights.Where(kvp => kvp.Key.label != effect);
                if (!otherMethods.Any())
                {
                    sb.AppendLine($"Could not find secondaries for {Morphology} which has {damageEffectOffenseWeights.Keys.Select(k => k.name).JoinAsString(",")}");
                }
                else
                {
                    var dmgE = otherMethods.RandomElementByWeight(s => s.Value).Key.label;
                    sb.AppendLine($"Secondary for modding: {dmgE}");
                    weapon = MarketManager.ModWeapon(weapon, dmgE, quality);
                }

            }
            sb.AppendLine($"Weapon chosen for {Morphology}: {weapon.name}");
            accessibleArtifacts.Add(weapon, 100);

            // The melee weapon reuses the primary's effect and quality with the MELEE method. The
            // boolean argument is false here, where the primary passed true.
            var melee = MarketManager.GenerateNewWeapon(ArtifactTemplateManager.DamageMethods.MELEE, effect, quality, false);
            accessibleArtifacts.Add(melee, 100);
        }

        if (canWearSuit)
        {
            // The suit uses the same quality and the WEAPONS attachment type.
            accessibleArtifacts.Add(MarketManager.GenerateNewSuit(ArtifactTemplateManager.AttachmentTypes.WEAPONS, quality), 100);
        }
    }

    public StringUtilities.Reporter GetReporter()
    {
        // Rows are added in a fixed order, from identity and lineage through the weight tables to
        // Morphology. Each dictionary adds one row per entry, so an empty table adds none.
        StringUtilities.Reporter reporter = new StringUtilities.Reporter(name);

        reporter.AddRow("ID", id.ToString());
        reporter.AddRow("Name", name);
        reporter.AddRow("Desc", desc);
        reporter.AddRow("Base agent", baseAgentType.ToString());
        reporter.AddRow("Base variant", baseVariantType.ToString());
        if (ParentTemplate != null)
        {
            reporter.AddRow("Parent", ParentTemplate.name + "(id: " + ParentTemplate.id + ")");
        }
        reporter.AddRow("Max VAWG", maxVAWGAllocation.ToString());

        foreach (var kvp in MinMaxAttributes)
        {
            // Prints the pair as min-max, for example 0-0 for an attribute whose default pair was
            // never changed.
            reporter.AddRow("Min-max " + kvp.Key.ToString(), kvp.Value[0] + "-" + kvp.Value[1]);
        }
        foreach (var kvp in AttributeBiases)
        {
            reporter.AddRow("Bias " + kvp.Key.ToString(), kvp.Value.ToString());
        }
        foreach (var kvp in cultureBiases)
        {
            reporter.AddRow(kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in characteristicBiases)
        {
            reporter.AddRow(kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in genderWeights)
        {
            reporter.AddRow(kvp.Key.ToString(), kvp.Value.ToString());
        }
        foreach (var kvp in firstNamesByGender)
        {
            reporter.AddRow(kvp.Key + " names", kvp.Value.Count.ToString());
        }
        reporter.AddRow("Second names", secondNames.Count.ToString());
        foreach (var kvp in activeActions)
        {
            // The value shown is the boolean stored for each action, which the comment on
            // activeActions names CanBeDeselected.
            reporter.AddRow("Action: " + kvp.Key.type.ToString(), kvp.Value.ToString());
        }
        foreach (var kvp in passiveActions)
        {
            reporter.AddRow("Action: " + kvp.Key.type.ToString(), kvp.Value.ToString());
        }
        foreach (var kvp in bodyCompositionWeights)
        {
            reporter.AddRow("Body comp: " + kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in bodySizeWeights)
        {
            reporter.AddRow("Body size: " + kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in bodyPartsMinMax)
        {
            reporter.AddRow("Body part: " + kvp.Key.name, kvp.Value.JoinAsString("-", false));
        }
        foreach (var kvp in motilityWeights)
        {
            reporter.AddRow("Motility: " + kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in damageEffectOffenseWeights)
        {
            reporter.AddRow("Offense Eff: " + kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in damageMethodOffenseWeights)
        {
            reporter.AddRow("Offense Mthd: " + kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in damageEffectDefenseWeights)
        {
            reporter.AddRow("Defense Eff: " + kvp.Key.name, kvp.Value.ToString());
        }
        foreach (var kvp in damageMethodDefenseWeights)
        {
            reporter.AddRow("Defense Mthd: " + kvp.Key.name, kvp.Value.ToString());
        }
        reporter.AddRow("Morphology", Morphology.ToString());

        return reporter;
    }
}
