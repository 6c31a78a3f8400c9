/*
 * A trainer, or career, option linked to phases and to skills, each skill carrying a bonus. The
 * availability check that takes a character excludes a trainer already recorded under that phase,
 * which keeps GenerateBackstory from choosing the same trainer twice in one phase. Applying
 * records it under the phase, and removing deletes it from every phase list. Its skills drive the
 * VAWG ranking, and its SkillBonuses keys supply the skill names in descriptions.
 */
using System.Collections.Generic;
using System.Linq;

public class BackstoryTrainer : BackstoryOption
{
    private HashSet<int> availableToAgentIds = new HashSet<int>();
    private HashSet<BackstorySkill> _skills = new HashSet<BackstorySkill>();
    public Dictionary<BackstorySkill, int> SkillBonuses = new Dictionary<BackstorySkill, int>();

    public BackstoryTrainer(string name, string desc, int trainerId, int cost)
    {
        this.name = name;
        this.desc = desc;
        this.trainerId = trainerId;
        this.cost = cost;
    }

    public int trainerId { get; set; }

    public string name { get; set; }
    public string desc { get; set; }

    public HashSet<BackstorySkill> Skills => _skills;

    public void AssociateToPhase(BackstoryPhase phase)
    {
        phases.Add(phase);
    }

    /// <summary>
    /// The set ignores a repeated skill, while the indexer overwrites its bonus, so associating a
    /// skill again only updates the bonus.
    /// </summary>
    public void AssociateSkill(BackstorySkill skill, int bonus)
    {
        _skills.Add(skill);
        SkillBonuses[skill] = bonus;
    }

    public void AssociateToAgentID(int id)
    {
        availableToAgentIds.Add(id);
    }

    public override string GetDescription()
    {
        return name + ". Skills: " + Skills.Select(s => s.name).JoinAsString(",", true);
    }

    /// <summary>
    /// The trainer is available if it is linked to the phase and not yet in the character's list
    /// for that phase. A missing phase entry means nothing has been recorded there yet.
    /// </summary>
    public override bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (IsAvailable(phase))
        {
            if (!deadnaut.BackstoryOptions.ContainsKey(phase))
            {
                return true;
            }

            if (!deadnaut.BackstoryOptions[phase].Contains(this))
            {
                return true;
            }
        }

        return false;
    }

    public override bool IsAvailable(BackstoryPhase phase)
    {
        return phases.Contains(phase);
    }

    /// <summary>
    /// The phase's list is created on first use, so the first option applied to a phase does not
    /// hit a missing key.
    /// </summary>
    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (!deadnaut.BackstoryOptions.ContainsKey(phase))
        {
            deadnaut.BackstoryOptions.Add(phase, new System.Collections.Generic.List<BackstoryOption>());
        }

        deadnaut.BackstoryOptions[phase].Add(this);
    }

    public override void RemoveBackstoryOption(AgentGameModel deadnaut)
    {
        var phases = deadnaut.BackstoryOptions.Keys.ToList();
        foreach (var phase in phases)
        {
            if (deadnaut.BackstoryOptions[phase].Contains(this))
            {
                deadnaut.BackstoryOptions[phase].Remove(this);
            }
        }
    }

    public override string ToString()
    {
        return GenerateToString(name);
    }
}
