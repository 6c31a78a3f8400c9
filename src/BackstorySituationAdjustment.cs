/*
 * A situation-preference adjustment option that is available in the phases linked through
 * AssociatePhase. Applying it records it under the given phase. Removing it deletes it from every
 * phase list and resets every situation preference on the character to -1.
 */
using System.Linq;

public class BackstorySituationAdjustment : BackstoryOption
{
    public BackstorySituationAdjustment(string name, string desc, int id, int cost)
    {
        this.name = name;
        this.desc = desc;
        this.cost = cost;
        this.id = id;
    }

    private string name { get; set; }
    private string desc { get; set; }
    public int id { get; set; }

    public void AssociatePhase(BackstoryPhase phase)
    {
        phases.Add(phase);
    }

    public override bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        return IsAvailable(phase);
    }

    public override bool IsAvailable(BackstoryPhase phase)
    {
        return phases.Contains(phase);
    }

    public override string GetDescription()
    {
        return name + ": " + desc;
    }

    /// <summary>
    /// Makes sure the phase has an entry and records this adjustment in it.
    /// </summary>
    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (!deadnaut.BackstoryOptions.ContainsKey(phase))
        {
            deadnaut.BackstoryOptions.Add(phase, new System.Collections.Generic.List<BackstoryOption>());
        }
        deadnaut.BackstoryOptions[phase].Add(this);
    }

    /// <summary>
    /// The reset runs once for each phase list that held this adjustment. It relies on the
    /// assumption, stated in the existing comment, that only one item sets the preferences.
    /// GetStabilityDescription then reports every factor as LOW, since only a value of 0 reads as
    /// HIGH.
    /// </summary>
    public override void RemoveBackstoryOption(AgentGameModel deadnaut)
    {
        var phases = deadnaut.BackstoryOptions.Keys.ToList();
        foreach (var phase in phases)
        {
            if (deadnaut.BackstoryOptions[phase].Contains(this))
            {
                deadnaut.BackstoryOptions[phase].Remove(this);
                // we know that the situation preferences can only be adjusted by one item, so reset the dict
                var factors = deadnaut.SituationPreference.Keys.ToList();
                foreach (var factor in factors)
                {
                    deadnaut.SituationPreference[factor] = -1;
                }
            }
        }
    }

    /// <summary>
    /// This returns the bare name, unlike trainers and relationship mods, whose ToString adds the
    /// signed cost through GenerateToString.
    /// </summary>
    public override string ToString()
    {
        return name;
    }
}
