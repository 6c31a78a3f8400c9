/*
 * Keeps registries of backstory building blocks (phases, trainers, skills, flaws, relationship
 * mods, attribute adjustments and situation adjustments), each held as a set plus a dictionary
 * keyed by id that the Register methods fill together. GenerateBackstory walks a character forward
 * through the phases by age. At each phase it records the trainer whose skills best match the
 * character's VAWG attributes in the character's BackstoryOptions, then advances the character's
 * age. The static GenerateBackstoryDescription reads those recorded options back, sorted by phase
 * maxAge, and turns them into dated text lines. The skills-panel helpers list the character's
 * recorded flaws and mutation results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class BackstoryManager
{

    /// <summary>
    /// Each registry pairs a set with an id lookup. HashSet.Add silently ignores the same object
    /// twice, but Dictionary.Add throws ArgumentException when a second entry has an id already
    /// present.
    /// </summary>
    private readonly HashSet<BackstoryPhase> _registeredPhases = new HashSet<BackstoryPhase>();
    private readonly Dictionary<int, BackstoryPhase> _registeredPhasesIDLookup = new Dictionary<int, BackstoryPhase>();

    private readonly HashSet<BackstoryTrainer> _registeredTrainers = new HashSet<BackstoryTrainer>();
    private readonly Dictionary<int, BackstoryTrainer> _registeredTrainersIDLookup = new Dictionary<int, BackstoryTrainer>();

    private readonly HashSet<BackstorySkill> _registeredSkills = new HashSet<BackstorySkill>();
    private readonly Dictionary<int, BackstorySkill> _registeredSkillsIDLookup = new Dictionary<int, BackstorySkill>();

    private readonly HashSet<BackstoryFlaw> _registeredFlaws = new HashSet<BackstoryFlaw>();
    private readonly Dictionary<int, BackstoryFlaw> _registeredFlawsIDLookup = new Dictionary<int, BackstoryFlaw>();

    /// <summary>
    /// Filled only by RegisterFlaw and keyed by flaw type, so two flaws sharing a flawType make the
    /// second registration throw.
    /// </summary>
    public Dictionary<FLAWS, BackstoryFlaw> FlawData = new Dictionary<FLAWS, BackstoryFlaw>();

    public HashSet<BackstoryRelMod> RegisteredRelationshipMods = new HashSet<BackstoryRelMod>();

    public Dictionary<int, BackstoryRelMod> RegisteredRelationshipModsIDLookup =
        new Dictionary<int, BackstoryRelMod>();

    public HashSet<BackstoryAttribAdj> RegisteredAttribAdj = new HashSet<BackstoryAttribAdj>();

    public Dictionary<int, BackstoryAttribAdj> RegisteredAttribAdjIDLookup =
        new Dictionary<int, BackstoryAttribAdj>();

    public HashSet<BackstorySituationAdjustment> RegisteredSitPrefAdj = new HashSet<BackstorySituationAdjustment>();

    public Dictionary<int, BackstorySituationAdjustment> RegisteredSitPrefAdjIDLookup =
        new Dictionary<int, BackstorySituationAdjustment>();

    /// <summary>
    /// These properties return the private collection instances themselves, so callers that add to
    /// them change the registries directly.
    /// </summary>
    public HashSet<BackstoryPhase> RegisteredPhases => _registeredPhases;
    public Dictionary<int, BackstoryPhase> RegisteredPhasesIDLookup => _registeredPhasesIDLookup;
    public HashSet<BackstoryTrainer> RegisteredTrainers => _registeredTrainers;
    public Dictionary<int, BackstoryTrainer> RegisteredTrainersIDLookup => _registeredTrainersIDLookup;
    public HashSet<BackstorySkill> RegisteredSkills => _registeredSkills;
    public Dictionary<int, BackstorySkill> RegisteredSkillsIDLookup => _registeredSkillsIDLookup;
    public HashSet<BackstoryFlaw> RegisteredFlaws => _registeredFlaws;
    public Dictionary<int, BackstoryFlaw> RegisteredFlawsIDLookup => _registeredFlawsIDLookup;

    public void RegisterPhase(BackstoryPhase phase)
    {
        _registeredPhases.Add(phase);
        _registeredPhasesIDLookup.Add(phase.phaseId, phase);
    }

    public void RegisterTrainer(BackstoryTrainer trainer)
    {
        _registeredTrainers.Add(trainer);
        _registeredTrainersIDLookup.Add(trainer.trainerId, trainer);
    }

    public void RegisterSkill(BackstorySkill skill)
    {
        _registeredSkills.Add(skill);
        _registeredSkillsIDLookup.Add(skill.skillId, skill);
    }

    /// <summary>
    /// A flaw is indexed three ways: in the set, by flawId and by flawType.
    /// </summary>
    public void RegisterFlaw(BackstoryFlaw flaw)
    {
        _registeredFlaws.Add(flaw);
        _registeredFlawsIDLookup.Add(flaw.flawId, flaw);
        FlawData.Add(flaw.flawType, flaw);
    }
    
    public void RegisterRelmod(BackstoryRelMod relMod)
    {
        RegisteredRelationshipMods.Add(relMod);
        RegisteredRelationshipModsIDLookup.Add(relMod.id, relMod);
    }
    
    public void RegisterAttribAdj(BackstoryAttribAdj attribAdj)
    {
        RegisteredAttribAdj.Add(attribAdj);
        RegisteredAttribAdjIDLookup.Add(attribAdj.id, attribAdj);
    }
    
    public void RegisterSitPrefAdj(BackstorySituationAdjustment sitPref)
    {
        RegisteredSitPrefAdj.Add(sitPref);
        RegisteredSitPrefAdjIDLookup.Add(sitPref.id, sitPref);
    }

    /// <summary>
    /// The filter is lazy LINQ and runs again on each enumeration. BackstoryTrainer.IsAvailable
    /// also drops trainers already recorded for this phase on the character.
    /// </summary>
    public IEnumerable<BackstoryTrainer> GetTrainersForPhase(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        return RegisteredTrainers.Where(t => t.IsAvailable(phase, deadnaut));
    }

    /// <summary>
    /// Each pass picks the phase whose age band holds the character's current age and may stop at
    /// random if the phase costs anything. Otherwise it records the best-matching trainer and adds
    /// the phase's yearsAdded. For example, at age 10 with a phase of minAge 5, maxAge 12 and
    /// yearsAdded 4, one trainer is recorded and the next pass looks for a phase covering age 14.
    /// The loop stops when no phase fits, the coin flip fails, no trainer is left, or 100 passes
    /// have run.
    /// </summary>
    public void GenerateBackstory(AgentGameModel character)
    {
        // start building a backstory for the specified deadnaut
        var active = true;
        // The pass counter caps the loop at 100 iterations even if a phase keeps matching, for
        // instance one whose yearsAdded is 0.
        var maxTries = 100; // just to prevent infinite loops
        while (active && maxTries > 0)
        {
            maxTries--;
            var age = character.age;
            // The band is half-open, minAge inclusive and maxAge exclusive. If bands overlap,
            // HashSet enumeration order decides which phase comes first.
            var nextPhase = RegisteredPhases.Where(p => p.minAge <= age && p.maxAge > age).FirstOrDefault();
            if (nextPhase == null)
            {
                // we can't find the next phase of life!
                active = false;
                break;
            }

            // decide if we can afford to visit this phase or not
            var cost = nextPhase.cost;
            // Random.Range with int arguments excludes the upper bound, so it returns 0 or 1, and
            // any phase with a positive cost ends generation half of the time.
            if (cost > 0 && Random.Range(0, 2) == 0)
            {
                // no can do!
                active = false;
                break;
            }

            var trainers = GetTrainersForPhase(nextPhase, character);
            // This materialises the lazy query into a List after removing skill-less trainers, so
            // the Count and First calls below do not re-run the availability filter.
            trainers = GetTrainersOrderedByVAWGMatch(character, trainers);
            
            if (trainers.Count() == 0)
            {
                // there's nobody we can associate with!
                active = false;
                break;
            }

            if (!character.BackstoryOptions.ContainsKey(nextPhase))
            {
                character.BackstoryOptions.Add(nextPhase, new List<BackstoryOption>());
            }

            // The first element has the highest average similarity. On a tie, the stable ordering
            // of OrderByDescending keeps the registry's enumeration order.
            var bestMatch = trainers.First();
            character.BackstoryOptions[nextPhase].Add(bestMatch);
            // With yearsAdded of 0, the same phase is chosen again next pass. Because each chosen
            // trainer becomes unavailable for that phase, this keeps adding different trainers
            // until none remain or the pass cap is hit.
            character.age += nextPhase.yearsAdded;
        }
    }

    /// <summary>
    /// For each trainer, this averages the cosine similarity between the character's VAWGBase and
    /// each skill's VAWGBonuses, then sorts highest first. Trainers with no skills are removed
    /// first because Average over an empty sequence throws InvalidOperationException. For example,
    /// a trainer whose two skills score 0.9 and 0.5 averages 0.7, so it ranks below a trainer with
    /// one skill scoring 0.8.
    /// </summary>
    private List<BackstoryTrainer> GetTrainersOrderedByVAWGMatch(AgentGameModel character, IEnumerable<BackstoryTrainer> trainers)
    {
        return trainers.Where(t => t.Skills.Count > 0).OrderByDescending(t => t.Skills.Average(s =>
            NumericUtilities.CosineSimilarity(character.VAWGBase, s.VAWGBonuses))).ToList();
    }

    public static string GenerateBackstoryDescription(DeadnautAgentGameEntity dn)
    {
        return GenerateBackstoryDescription(dn.GetGameModel<AgentGameModel>());
    }

    /// <summary>
    /// Recorded phases are sorted by maxAge and read by position. Index 0 gives the assessment
    /// date, 1 the stability date, 2 the child entries and 3 the early career entries, with 4 and 5
    /// optional. Fewer than four recorded phases makes the unguarded indexing throw
    /// ArgumentOutOfRangeException. Each date is birthYear plus the phase maxAge, where birthYear
    /// is the game start year minus the character's current, already advanced age. For example, age
    /// 30 and a phase with maxAge 18 date that phase at start year minus 12.
    /// </summary>
    public static string GenerateBackstoryDescription(AgentGameModel m)
    {
        var bm = RootTemplateManager.Instance.backstory;
        var phases = bm.RegisteredPhases;

        var cb = RootTemplateManager.Instance.agents.ChatterBox;

        var orderedByAge = m.BackstoryOptions.OrderBy(p => p.Key.maxAge).ToList();

        var desc = new StringBuilder();

        // calculate the backstory

        // get year they were born
        var birthYear = Campaign.GameStartDate.Year - m.age;
        desc.AppendLine("History: " + m.FullName);

        // they should always get an initial assessment
        var attribGenDescs = new List<string>();
        // Attributes are listed highest value first. A value above 3 is described as HIGH, above 1
        // up to 3 as MED, and anything else as LOW, so 4, 2 and 1 map to HIGH, MED and LOW.
        foreach (var kvp in m.VAWGBase.OrderByDescending(kvp => kvp.Value))
        {
            var rdq = RelativeDescriptionQualifiers.LOW;
            if (kvp.Value > 3)
            {
                rdq = RelativeDescriptionQualifiers.HIGH;
            }
            else if (kvp.Value > 1)
            {
                rdq = RelativeDescriptionQualifiers.MED;
            }
            attribGenDescs.Add(cb.GetAttributeDescription(ChatFormat.BACKSTORY, rdq, kvp.Key));
        }

        // The assessment is dated by the earliest recorded phase's maxAge, not by the birth year
        // itself.
        var bornYear = birthYear + orderedByAge.First().Key.maxAge;
        desc.AppendFormat("[{0}] Initial assessment: " + attribGenDescs.JoinAsString(";", true).ToLower() + "\n\n",
            bornYear);

        // then we should get their situational preferences
        var situationYear = birthYear + orderedByAge[1].Key.maxAge;
        // The stability profile takes its date from the second recorded phase.
        desc.AppendFormat("[{0}] Stability profile: " + 
                          GetStabilityDescription(m.SituationPreference).ToLower() + "\n\n", situationYear);

        // then build the 'child' section - we just list off the options to make sure everything is in the backstory
        var childYear = birthYear + orderedByAge[2].Key.maxAge;
        // Starting the offset at 1 minus the entry count dates the entries on consecutive years
        // that end on the phase year. Three entries with a childYear of 88 are dated 86, 87 and
        // 88, in the order Shuffle returns them.
        var offset = 1 - orderedByAge[2].Value.Count;
        foreach (var childOption in orderedByAge[2].Value.Shuffle())
        {
            // An option of any other type, such as BackstorySituationAdjustment, leaves desc2
            // empty and still produces a dated line with no text.
            var desc2 = string.Empty;
            if (childOption is BackstoryTrainer bst)
            {
                desc2 = GetYASkillDescription(bst);
            }
            else if (childOption is BackstoryFlaw bsf)
            {
                desc2 = GetFlawDescription(bsf);
            }
            else if (childOption is BackstoryRelMod bsr)
            {
                desc2 = GetRelModDescription(bsr);
            }

            desc.AppendFormat("[{0}] " + desc2 + "\n\n", childYear + offset);
            offset++;
        }

        // Holds the name of the last early-career trainer visited in the shuffled order. The
        // late-career section compares against it to choose the wording, and it stays null when
        // the early phase had no trainer.
        string lastCareer = null;

        // then build the career section
        var youngAdult1Year = birthYear + orderedByAge[3].Key.maxAge;
        offset = 1 - orderedByAge[3].Value.Count;

        foreach (var childOption in orderedByAge[3].Value.Shuffle())
        {
            var desc2 = string.Empty;
            if (childOption is BackstoryTrainer bst)
            {
                desc2 = "Early " + GetCareerDescription(bst);
                lastCareer = bst.name;
            }
            else if (childOption is BackstoryFlaw bsf)
            {
                desc2 = GetFlawDescription(bsf);
            }
            else if (childOption is BackstoryRelMod bsr)
            {
                desc2 = GetRelModDescription(bsr);
            }

            desc.AppendFormat("[{0}] " + desc2 + "\n\n", youngAdult1Year + offset);
            offset++;
        }

        // we have an optional late phase of career
        if (orderedByAge.Count > 4)
        {
            var youngAdult2Year = birthYear + orderedByAge[4].Key.maxAge;
            offset = 1 - orderedByAge[4].Value.Count;
            foreach (var childOption in orderedByAge[4].Value.Shuffle())
            {
                var desc2 = string.Empty;
                if (childOption is BackstoryTrainer bst)
                {
                    // Passing lastCareer makes the text read "stayed in" when the late trainer has
                    // the same name as the last early one, "joined" when it differs, and "enrolled
                    // in" when lastCareer is null.
                    desc2 = "Late " + GetCareerDescription(bst, lastCareer);
                }
                else if (childOption is BackstoryFlaw bsf)
                {
                    desc2 = GetFlawDescription(bsf);
                }
                else if (childOption is BackstoryRelMod bsr)
                {
                    desc2 = GetRelModDescription(bsr);
                }

                desc.AppendFormat("[{0}] " + desc2 + "\n\n", youngAdult2Year + offset);
                offset++;
            }
        }

        // we have an optional adult phase
        if (orderedByAge.Count > 5)
        {
            var wisdomYear = birthYear + orderedByAge[5].Key.maxAge;
            offset = 1 - orderedByAge[5].Value.Count;
            foreach (var childOption in orderedByAge[5].Value.Shuffle())
            {
                var desc2 = string.Empty;
                if (childOption is BackstoryTrainer bst)
                {
                    desc2 = GetWisdom(bst);
                }
                else if (childOption is BackstoryFlaw bsf)
                {
                    desc2 = GetFlawDescription(bsf);
                }
                else if (childOption is BackstoryRelMod bsr)
                {
                    desc2 = GetRelModDescription(bsr);
                }

                desc.AppendFormat("[{0}] " + desc2 + "\n\n", wisdomYear + offset);
                offset++;
            }
        }

        return desc.ToString();
    }

    /// <summary>
    /// The skill list comes from the keys of SkillBonuses, lower-cased, and is joined after the
    /// trainer's unchanged name.
    /// </summary>
    private static string GetWisdom(BackstoryTrainer trainer)
    {
        var title = trainer.name;
        var skillNames = trainer.SkillBonuses
            .Select(kvp => kvp.Key.name.ToLower())
            .JoinAsString(",", true);

        var desc = "Known as " + title + ". Skills: " + skillNames;
        return desc;
    }

    /// <summary>
    /// The name comparison ignores case, so a lastCareer of "Marines" against a trainer named
    /// "marines" yields "stayed in marines". The result begins in lower case because callers prefix
    /// it with "Early " or "Late ".
    /// </summary>
    private static string GetCareerDescription(BackstoryTrainer trainer, string lastCareer = null)
    {
        var title = trainer.name;
        var skillNames = trainer.SkillBonuses
            .Select(kvp => kvp.Key.name.ToLower())
            .JoinAsString(",", true);

        if (lastCareer == null)
        {
            title = "enrolled in " + title;
        }
        else if (lastCareer.ToLower() == title.ToLower())
        {
            title = "stayed in " + title;
        }
        else
        {
            title = "joined " + title;
        }

        var desc = "career: " + title + ". Skills developed: " + skillNames;
        return desc;
    }

    /// <summary>
    /// Any trainer whose name contains "streets" in any letter case gets the fixed street-life
    /// title in place of the schooling title.
    /// </summary>
    private static string GetYASkillDescription(BackstoryTrainer trainer)
    {
        var title = trainer.name;
        var skillNames = trainer.SkillBonuses
            .Select(kvp => kvp.Key.name.ToLower())
            .JoinAsString(",", true);

        if (title.ToLower().Contains("streets"))
        {
            title = "Lived on the streets";
        }
        else
        {
            title = "Schooling: " + title;
        }

        var desc = title + ". Learned: " + skillNames;
        return desc;
    }

    private static string GetFlawDescription(BackstoryFlaw flaw)
    {
        return "Developed a character flaw: " + flaw.Name.ToLower();
    }

    /// <summary>
    /// A negative cost gives the acquaintances wording, and zero or positive gives the popular
    /// wording. GenerateToString displays a negative cost with a "+" sign.
    /// </summary>
    private static string GetRelModDescription(BackstoryRelMod relmod)
    {
        if (relmod.GetCost() < 0)
        {
            return "Described by acquaintances as " + relmod.Name.ToLower();
        }

        return "Described as popular and " + relmod.Name.ToLower();
    }

    /// <summary>
    /// A preference value of 0 is described as HIGH, and every other value, including the -1 that
    /// BackstorySituationAdjustment.RemoveBackstoryOption writes, is described as LOW. Entries
    /// follow the dictionary's enumeration order.
    /// </summary>
    private static string GetStabilityDescription(Dictionary<AgentManager.SituationFactors, int> sitPrefs)
    {
        var cb = RootTemplateManager.Instance.agents.ChatterBox;
        var situations = new List<string>();
        foreach (var kvp in sitPrefs)
        {
            var rdq = RelativeDescriptionQualifiers.LOW;
            if (kvp.Value == 0)
            {
                rdq = RelativeDescriptionQualifiers.HIGH;
            }

            situations.Add(cb.GetSituationFactorDescription(ChatFormat.BACKSTORY, kvp.Key, rdq));
        }
        
        return situations.JoinAsString(";", true);
    }

    public static string GenerateFlawTextForSkillsPanel(DeadnautAgentGameEntity dn)
    {
        return GenerateFlawTextForSkillsPanel(dn.GetGameModel<DeadnautAgentGameModel>());
    }

    /// <summary>
    /// Collects flaw options from every recorded phase and writes one description per line. A
    /// character with no flaws yields an empty string.
    /// </summary>
    public static string GenerateFlawTextForSkillsPanel(DeadnautAgentGameModel dn)
    {
        var desc = new StringBuilder();
        foreach (var item in dn.BackstoryOptions.Values.SelectMany(b => b.Where(bo => bo is BackstoryFlaw)))
        {
            var bsf = item as BackstoryFlaw;
            desc.AppendLine(bsf.GetDescription());
        }

        return desc.ToString();
    }

    public static string GenerateMutationTextForSkillsPanel(DeadnautAgentGameEntity dn)
    {
        return GenerateMutationTextForSkillsPanel(dn.GetGameModel<DeadnautAgentGameModel>());
    }

    /// <summary>
    /// Writes each mutation result on its own line, in list order.
    /// </summary>
    public static string GenerateMutationTextForSkillsPanel(DeadnautAgentGameModel dn)
    {
        var desc = new StringBuilder();
        foreach (var mr in dn.MutationResults)
        {
            desc.AppendLine(mr);
        }

        return desc.ToString();
    }
}
