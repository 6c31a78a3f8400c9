/*
 * Serves as the base for choosable backstory entries, holding a cost and the set of phases the
 * entry belongs to. Its virtual availability checks return false, and its apply and remove hooks
 * do nothing until a subclass overrides them. GenerateToString builds a display label from the
 * signed cost, the name and a kind suffix.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BackstoryOption
{
    protected int cost;

    protected HashSet<BackstoryPhase> phases = new HashSet<BackstoryPhase>();

    /// <summary>
    /// This single builder is shared by every instance and cleared at the start of each
    /// GenerateToString call.
    /// </summary>
    private static StringBuilder nameBuilder = new StringBuilder();

    public virtual bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        return false;
    }

    public virtual bool IsAvailable(BackstoryPhase phase)
    {
        return false;
    }

    public int GetCost()
    {
        return cost;
    }

    public virtual string GetDescription()
    {
        return string.Empty;
    }

    public virtual void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
    }

    public virtual void RemoveBackstoryOption(AgentGameModel deadnaut)
    {
    }

    public string GenerateToString(string name)
    {
        nameBuilder.Length = 0;
        // The sign is inverted for display: a cost of -2 shows "+2 | name", a cost of 3 shows "-3
        // | name", and 0 shows "-0".
        nameBuilder.Append(cost < 0 ? "+" : "-");
        nameBuilder.Append(Mathf.Abs(cost));
        nameBuilder.Append(" | ");
        nameBuilder.Append(name);
        if (this is BackstoryTrainer)
        {
            nameBuilder.Append(" | Career");
        }
        else if (this is BackstoryFlaw)
        {
            nameBuilder.Append(" | Flaw");
        }

        return nameBuilder.ToString();
    }
}
