/*
 * Models a deadnaut agent: it builds and caches backstory text, equips a starting loadout, moves
 * the agent between dead and alive, and applies random mutations. AutoEquipBestGuess throws unless
 * BackstoryOptions already has entries, and it chooses the suit from the skills in SkillBonuses.
 * Kill and Revive report each change to the current sector, and Kill also adds to the death stat.
 * Mutate revives a dead agent, then changes VAWGBase, SkillBonuses and Relationships, and adds a
 * summary line to MutationResults when anything changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class DeadnautAgentGameModel : AgentGameModel
{
    public List<string> MutationResults = new List<string>();
    public List<string> DeathStrings = new List<string>();
    private string _backstory;
    private string agentHash;
    public string PortraitFileName { get; set; }
    public float Mutation { get; set; }
    /// <summary>
    /// Returns null while DeathStrings is empty.
    /// </summary>
    public string MostRecentDeath { get { return DeathStrings.LastOrDefault(); } }

    public string Backstory
    {
        get
        {
            if (_backstory == null)
            {
                // The backstory is generated once, on the first read, and then cached.
                _backstory = BackstoryManager.GenerateBackstoryDescription(this);
            }

            // Death strings are appended directly after the cached text on every read, so deaths
            // recorded later still appear.
            return _backstory + DeathStrings.JoinAsString("\n");
        }
    }
	public Dictionary<ArtifactGameModel, int> Arsenal(KnowledgeManager km)
    {
        // storedItems is a copy of the template's dictionary, so entries added or set to 100 below
        // do not change template.accessibleArtifacts.
        Dictionary<ArtifactGameModel, int> storedItems = new Dictionary<ArtifactGameModel, int>(template.accessibleArtifacts, template.accessibleArtifacts.Comparer);

        // Pairs each known item with each stored entry and keeps the known item once for every
        // entry whose name differs. An empty storedItems therefore yields nothing. With stored
        // {A,B} and known {A,C}, the result is [A,C,C], giving A=100 and C=100, with B unchanged.
        var filteredPriors = km.GetKnownItems().SelectMany(a1 => storedItems, (a1, a2) => new
            {
                a1,
                a2
            }).Where(a => a.a1.name != a.a2.Key.name).Select(a => a.a1).ToList();
            
        foreach(var item in filteredPriors)
        {
            if (!storedItems.ContainsKey(item))
                storedItems.Add(item,1);

             // Duplicates in filteredPriors are harmless because the add is guarded and setting
             // 100 twice has the same effect.
             storedItems[item] = 100;
        }

        return storedItems;
    }
        

    public void AutoEquipBestGuess(KnowledgeManager km)
    {
        if (!BackstoryOptions.Any())
        {
            throw new Exception("Cannot auto equip, no backstory options found");
        }

        // Only skills with a non-empty attachmentBias can influence the suit choice.
        var suitInfluencers = Singleton<RootTemplateManager>.Instance.backstory.RegisteredSkills.Where(skill => skill.attachmentBias.Any());
        // When no skill qualifies, FirstOrDefault returns a default pair whose Key is null, which
        // the check below catches.
        var topSkill = SkillBonuses.Where(kvp => suitInfluencers.Contains(kvp.Key)).OrderByDescending(kvp => kvp.Value).FirstOrDefault();
        if (topSkill.Key == null)
        {
            throw new Exception("Could not find a top skill for suit choice.");
        }

        // Picks one attachment preference at random, weighted by the bias values of the top skill.
        var attachSuitPreference = topSkill.Key.attachmentBias.RandomElementByWeight(kvp => kvp.Value).Key;
        // The suit comes from Arsenal, which includes known items, while the other slots below
        // draw only on template.accessibleArtifacts.
        var bestSuit = Arsenal(km).Keys.ToList().ArtifactsOrderedBySlotProvision(attachSuitPreference).FirstOrDefault();

        // if the bestSuit is still null...
        if (bestSuit == null)
        {
            throw new Exception("Could not find best suit for attach bias: " + attachSuitPreference);
        }

        ArtifactGameModel chosenSuit = bestSuit.Clone(false);
        inventory.Add(chosenSuit);
        // The suit is equipped first because the primary and passive filters below rely on the
        // attachment points that remain after it.
        EquipItem(ArtifactTemplateManager.EquipTypes.SUIT, chosenSuit, true);

        var filteredItems = template.accessibleArtifacts.Keys.SplitIntoEquipTypes();
        var sideArm = filteredItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM].Random().Clone(false);
        EquipItem(ArtifactTemplateManager.EquipTypes.SIDE_ARM, sideArm, true);

        // Takes the first primary that fits the attachment points left after the suit and side arm
        // are equipped.
        var primary = filteredItems[ArtifactTemplateManager.EquipTypes.PRIMARY].FilterToSatisfyAttachRequirements(AttachmentPointsRemaining()).FirstOrDefault();
        if (primary == null)
        {
            throw new Exception("Could not find primary template.");
        }

        EquipItem(ArtifactTemplateManager.EquipTypes.PRIMARY, primary.Clone(false), true);

        // The passive slot is optional, and nothing is equipped there if no passive fits.
        if (filteredItems.ContainsKey(ArtifactTemplateManager.EquipTypes.PASSIVE))
        {
            var passive = filteredItems[ArtifactTemplateManager.EquipTypes.PASSIVE].FilterToSatisfyAttachRequirements(AttachmentPointsRemaining()).FirstOrDefault();
            if (passive != null)
            {
                EquipItem(ArtifactTemplateManager.EquipTypes.PASSIVE, passive.Clone(false), true);
            }
        }

        // Shuffles the stims, keeps only those with stimulant bonuses, and takes one or two of
        // them by coin toss; fewer are taken if fewer qualify.
        var availableStims = filteredItems[ArtifactTemplateManager.EquipTypes.STIM].Shuffle().Where(a => a.GetStimulantBonuses().Count > 0).Take(Coin.Toss() ? 1 : 2).ToList();
        for (int i = 0; i < availableStims.Count(); i++)
        {
            // The index i chooses the stim slot, so the stims fill slots 0 and 1 in order.
            EquipItem(ArtifactTemplateManager.EquipTypes.STIM, availableStims[i].Clone(false), i, true);
        }
    }

    public void GenerateBackstory(bool generateVAWG = false)
    {
        // The generator is created before the optional VAWG generation.
        var generator = new CharacterGenerator(this);
        if (generateVAWG)
        {
            GenerateVAWG();
        }

        // Birth
        var firstRound = NumericUtilities.Random(generator.GetAvailableOptions());
        if(firstRound == null)
        {
            throw new Exception("Could not find generic vawg option for birth phase");
        }

        generator.AddOptionToCurrentPhase(firstRound);
        generator.EndCurrentPhase();

        var secondRound = NumericUtilities.Random(generator.GetAvailableOptions());
        if(secondRound == null)
        {
            throw new Exception("Could not find best option for childhood phase");
        }

        generator.AddOptionToCurrentPhase(secondRound);
        generator.EndCurrentPhase();

        // Young Adulthood
        var thirdRound = generator.GetTrainersOrderedByVAWGMatch().FirstOrDefault();
        if(thirdRound == null)
        {
            throw new Exception("Could not find best option for young adulthood phase");
        }

        generator.AddOptionToCurrentPhase(thirdRound);
        generator.EndCurrentPhase();

        // Counts only options whose exact type is BackstoryTrainer, so subclasses are excluded.
        // Average throws when none exist. For example, costs 2 and 3 average to 2.5, which rounds
        // up to 3.
        float avgVAWGCost = (float)generator.GetAllOptions().Where(bo => bo.GetType() == typeof(BackstoryTrainer)).Average(bt => bt.GetCost());

        // The negative traits are applied after the young adulthood phase ends and before the
        // early career trainer is chosen.
        generator.ApplyRandomNegativeTraitsToScore(Mathf.CeilToInt(avgVAWGCost));

        var fourthRound = generator.GetTrainersOrderedByVAWGMatch().FirstOrDefault();
        if(fourthRound == null)
        {
            throw new Exception("Could not find best option for early career phase");
        }

        generator.AddOptionToCurrentPhase(fourthRound);
        generator.EndCurrentPhase();
    }

    public void Kill()
    {
        if (IsDead)
        {
            throw new Exception("Can't kill agent, already dead");
        }

        // IsDead is set before the reset and the sector notification, so the guard above rejects
        // any second Kill.
        IsDead = true;
        RemoveAllBonuses();
        ResetAgent();

        // Passing true to KillDeadnaut is the only difference from the Revive path, apart from the
        // stat update.
        SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().KillDeadnaut(this, true);

        DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this, StatTracker.Stats.DEATHS, 1);
    }

    public void Revive()
    {
        if (!IsDead)
        {
            throw new Exception("Can't revive agent, not dead");
        }

        IsDead = false;
        ResetAgent();
        SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().ReviveDeadnaut(this);
    }

    public void Mutate(float amount)
    {
        if (IsDead)
        {
            Revive();
        }

        // Clamping keeps Mutation between 0.01 and 1, so at least one attribute roll always
        // happens.
        Mutation = Mathf.Clamp(Mutation + amount, 0.01f, 1f);

        // Sets the number of attribute rolls: Mutation 0.3 gives 0.3*8 = 2.4, which rounds up to 3
        // rolls, and the maximum is 8.
        float drops = Mathf.Ceil(Mutation * 8);
        HashSet<string> VAWGdrops = new HashSet<string>();
        HashSet<string> VAWGincreases = new HashSet<string>();

        for(int i = 0; i < drops; i++)
        {
            // A roll of 5 or more takes the increase branch; any other roll takes the decrease
            // branch.
            if(Dice.RollD6() >= 5)
            {
                // If increasing
                var eligibleAttributes = VAWGBase.Where(kvp => kvp.Value < 5 && !VAWGdrops.Contains(kvp.Key.ToString())).Select(kvp => kvp.Key);

                if(eligibleAttributes.Any())
                {
                    var choice = eligibleAttributes.Random();
                    VAWGBase[choice]++;
                    VAWGincreases.Add(choice.ToString());
                }
            }
            else
            {
                // If lowering
                var eligibleAttributes = VAWGBase.Where(kvp => kvp.Value > 1 && !VAWGincreases.Contains(kvp.Key.ToString())).Select(kvp => kvp.Key);

                if(eligibleAttributes.Any())
                {
                    var choice = eligibleAttributes.Random();
                    VAWGBase[choice]--;
                    VAWGdrops.Add(choice.ToString());
                }
            }
        }

        HashSet<string> SkillDrops = new HashSet<string>();
        HashSet<string> SkillIncreases = new HashSet<string>();
        // Sets the number of skill rolls: Mutation 0.3 gives 0.3*16 = 4.8, which rounds up to 5
        // rolls, and the maximum is 16.
        var skillDrops = Mathf.Ceil(Mutation * 16);

        for(int i = 0; i < skillDrops; i++)
        {
            if(Dice.RollD6() >= 5)
            {
                // If increasing
                var eligibleSkills = SkillBonuses.Where(kvp => kvp.Value < 80 && !SkillDrops.Contains(kvp.Key.name.ToString())).Select(kvp => kvp.Key);

                if(eligibleSkills.Any())
                {
                    var choice = eligibleSkills.Random();
                    ApplySkillMutation(choice, 1.25f); // 1.25x gain
                    SkillIncreases.Add(choice.name.ToString());
                }
            }
            else
            {
                // If lowering
                UnityEngine.Debug.Log("Trying to skill drop...");
                // Skills are reduced only above 10, and never after being boosted in this call.
                var eligibleSkills = SkillBonuses.Where(kvp => kvp.Value > 10 && !SkillIncreases.Contains(kvp.Key.name.ToString())).Select(kvp => kvp.Key);

                if(eligibleSkills.Any())
                {
                    var choice = eligibleSkills.Random();
                    ApplySkillMutation(choice, 0.75f); // 25% loss
                    SkillDrops.Add(choice.name.ToString());
                }
            }
        }

        // The keys are copied with ToList before the loop because AdjustRelationship may change
        // the dictionary. Each relationship drops by 1 or 2.
        foreach(var relation in Relationships.Keys.ToList())
        {
            AdjustRelationship(relation, Coin.Toss() ? -2 : -1);
        }

        // Mutation is shown as a percentage, so 0.3 is written as 30%.
        string mutationResult = "Mutation occurred at " + (Mutation * 100f) + "%. ";
        string results = string.Empty;

        if(VAWGdrops.Any())
        {
            results += "Attribute loss: " + VAWGdrops.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
        }

        if(VAWGincreases.Any())
        {
            results += "Attribute boost: " + VAWGincreases.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
        }

        if(SkillDrops.Any())
        {
            results += "Memory loss: " + SkillDrops.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
        }

        if(SkillIncreases.Any())
        {
            results += "Aptitude gain: " + SkillIncreases.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
        }

        if(results != string.Empty) // only add mutation if something actually happened
        {
            MutationResults.Add(mutationResult + results);
        }
        
        // The clone stat is incremented even when no change was recorded.
        DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this, StatTracker.Stats.CLONES, 1);
    }

    public string GetHash()
    {
        if(agentHash == null)
        {
            // The hash is built on the first call and never rebuilt, so later changes to name or
            // age do not affect it. The parts are joined with no separator.
            agentHash = gender + SecondName + FirstName + age;
        }

        return agentHash;
    }

    public string GetInfo()
    {
        StringBuilder sb = new StringBuilder();
        // Builds a multi-line text dump with the attributes, skills and every backstory option,
        // grouped by phase key.
        sb.AppendLine("DEADNAUT: " + FullName + " (" + gender + ") > " + VAWGBase.Select(kvp => kvp.Key + ": " + kvp.Value).JoinAsString(" |"));
        sb.AppendLine(".. skills: " + SkillBonuses.Select(s => s.Key.name + "=" + s.Value).JoinAsString(","));
        sb.AppendLine(".. backstory options ");

        foreach(var kvp in BackstoryOptions)
        {
            foreach(var option in kvp.Value)
            {
                sb.AppendLine(kvp.Key.name + ": " + option.GetDescription());
            }
        }

        return sb.ToString();
    }
}
