/*
 * A named backstory flaw that carries a FLAWS type and a cost. It is offered in its associated
 * phases and recorded on an agent under the phase where it was applied. Availability rules out a
 * flaw the agent already has in any phase.
 */
using System.Collections.Generic;
using System.Linq;

public class BackstoryFlaw : BackstoryOption {
    public int flawId;

    private string name { get; set; }

    public string Name {
        get { return name; }
    }

    private string desc { get; set; }
    public FLAWS flawType { get; set; }

    public BackstoryFlaw(string name, string desc, int id, FLAWS flawType, int cost) {
        this.name = name;
        this.desc = desc;
        this.flawId = id;
        this.flawType = flawType;
        this.cost = cost;
    }
    public void AssociatePhase(BackstoryPhase phase) {
        phases.Add(phase);
    }

    public override bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut) {
        if (IsAvailable(phase)) {
            // Flattens the lists of every phase, so a flaw taken in one phase is no longer offered
            // in any other.
            if (!deadnaut.BackstoryOptions.SelectMany(phaseList => phaseList.Value).Contains(this)) {
                return true;
            }
        }
        return false;
    }

    public override bool IsAvailable(BackstoryPhase phase) {
        return phases.Contains(phase);
    }

    public override string GetDescription() {
        return name + ": " + desc;
    }

    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut) {
        // Creates the phase's list on first use. The duplicate check lives in IsAvailable, not
        // here.
        if (!deadnaut.BackstoryOptions.ContainsKey(phase)) {
            deadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
        }
        deadnaut.BackstoryOptions[phase].Add(this);
    }

    public override void RemoveBackstoryOption(AgentGameModel deadnaut) {
        // Iterates over a copy of the keys and removes this flaw from every phase list that holds
        // it, leaving any emptied lists in place.
        foreach (BackstoryPhase phase in deadnaut.BackstoryOptions.Keys.ToList()) {
            if (deadnaut.BackstoryOptions[phase].Contains(this)) {
                deadnaut.BackstoryOptions[phase].Remove(this);
            }
        }
    }

    public override string ToString() {
        return GenerateToString(name);
    }
}
