/*
 * A relationship modifier option, available in whichever phases AssociatePhase has linked it to,
 * whether or not a character is given. Its ApplyBackstoryOption is empty, while
 * RemoveBackstoryOption strips it from every phase list on the character. The sign of its cost
 * chooses its wording in the manager's description.
 */
using System.Collections.Generic;
using System.Linq;

public class BackstoryRelMod : BackstoryOption
{
    public BackstoryRelMod(string name, string desc, int id, int cost)
    {
        this.name = name;
        this.desc = desc;
        this.cost = cost;
        this.id = id;
    }

    private string name { get; set; }
    
    public string Name => name;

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

    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
    }

    public override void RemoveBackstoryOption(AgentGameModel deadnaut)
    {
        // The keys are copied so that each phase's list is visited. List.Remove deletes only the
        // first occurrence in each list.
        var phases = deadnaut.BackstoryOptions.Keys.ToList();
        foreach (var phase in phases)
        {
            if (deadnaut.BackstoryOptions[phase].Contains(this))
            {
                deadnaut.BackstoryOptions[phase].Remove(this);
            }
        }
    }

    /// <summary>
    /// The label carries the cost with its display sign inverted by GenerateToString.
    /// </summary>
    public override string ToString()
    {
        return GenerateToString(name);
        
    }
}
