/*
 * A backstory option that adjusts attributes. It is offered only in the phases it has been
 * associated with and is recorded on an agent per phase. Its availability ignores what the agent
 * already holds, so it can be taken more than once.
 */
using System.Collections.Generic;
using System.Linq;

public class BackstoryAttribAdj : BackstoryOption
{
    private string name { get; set; }
    
    private string desc { get; set; }
    
    public int id { get; set; }

    public BackstoryAttribAdj(string name, string desc, int id, int cost) {
        this.name = name;
        this.desc = desc;
        this.cost = cost;
        this.id = id;
    }
    /// <summary>
    /// phases and cost are inherited from BackstoryOption, and this method and the constructor fill
    /// them.
    /// </summary>
    public void AssociatePhase(BackstoryPhase phase) {
        phases.Add(phase);
    }

    public override bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut) {
        // The agent is not consulted, so an option already taken stays available.
        return IsAvailable(phase);
    }

    public override bool IsAvailable(BackstoryPhase phase) {
        return phases.Contains(phase);
    }

    public override string GetDescription() {
        return name + ": " + desc;
    }

    /// <summary>
    /// Makes sure the phase has a list on the agent and records this option in it.
    /// </summary>
    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut) {
        if (!deadnaut.BackstoryOptions.ContainsKey(phase)) {
            deadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
        }
        deadnaut.BackstoryOptions[phase].Add(this);
    }

    /// <summary>
    /// Removes this option from every phase list that holds it. For each such phase it also sets
    /// all four VAWGBase attributes to 1, whatever they were before.
    /// </summary>
    public override void RemoveBackstoryOption(AgentGameModel deadnaut) {
        foreach (BackstoryPhase phase in deadnaut.BackstoryOptions.Keys.ToList()) {
            if (deadnaut.BackstoryOptions[phase].Contains(this)) {
                deadnaut.BackstoryOptions[phase].Remove(this);
                deadnaut.VAWGBase[AgentTemplate.Attributes.VIGOR] = 1;
                deadnaut.VAWGBase[AgentTemplate.Attributes.ACUITY] = 1;
                deadnaut.VAWGBase[AgentTemplate.Attributes.WITS] = 1;
                deadnaut.VAWGBase[AgentTemplate.Attributes.GRIT] = 1;
            }
        }
    }
    
    public override string ToString() {
        return name;
    }
}
