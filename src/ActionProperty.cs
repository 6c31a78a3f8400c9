/*
 * Holds a component's per-action bonuses and manipulation challenges, filled once from a template
 * and then adjusted by action type. FromTemplate copies the template data into two bonus maps, one
 * keyed by Action and one by its type, plus a manipulation map. The getters read these maps by
 * type. SetActionBonus keeps the two bonus maps in step, and AdjustManipulationChallenge changes
 * every manipulation of a type.
 */
using System.Collections.Generic;
using System.Linq;

public class ActionProperty : ComponentProperty
{
    public ComponentTemplate template { get; set; }
    Dictionary<Action, int> actionBonuses = new Dictionary<Action, int>();
    Dictionary<ActionManager.ACTIONS, int> actionEnumBonuses = new Dictionary<ActionManager.ACTIONS, int>(EnumComparer<ActionManager.ACTIONS>.Comparer);
    public Dictionary<Action, int> manipulations = new Dictionary<Action, int>();
    public HackableStates currentHackState;
    public HackableStates defaultHackState;
    public HashSet<HackableStates> hackStateOptions = new HashSet<HackableStates>();

    public bool SystemFunctional = true;

    public override bool FromTemplate(ComponentTemplate template)
    {
        if (template.actionMinMax.Count == 0 && template.manipulations.Count == 0)
        {
            // Returning false tells the caller to leave this property off a component whose
            // template has neither kind of action data.
            return false; 
        }
        foreach (KeyValuePair<Action, int[]> kvp in template.actionMinMax) {
            // Only index 0 of each min/max array is stored; when several Actions share a type, the
            // last one read sets that type's bonus.
            actionBonuses[kvp.Key] = kvp.Value[0];
            actionEnumBonuses[kvp.Key.type] = kvp.Value[0];
        }
        foreach (KeyValuePair<Action, int> kvp in template.manipulations)
        {
            // Add throws on a key already present, so a second FromTemplate on the same instance
            // throws.
            manipulations.Add(kvp.Key, kvp.Value);
        }
        defaultHackState = template.defaultHackableState;
        currentHackState = template.defaultHackableState;
        hackStateOptions = template.hackableOptions;
        return true;
    }

    public int GetPropertyActionBonus(ActionManager.ACTIONS action)
    {
        return actionEnumBonuses.ContainsKey(action) ? actionEnumBonuses[action] : 0;
    }

    public int GetPropertyManipulationChallenge(ActionManager.ACTIONS action)
    {
        return manipulations.Where(m => m.Key.type == action).Select(m => m.Value).Sum();
    }

    public void SetActionBonus(ActionManager.ACTIONS action, int adjustment)
    {
        // Adds to the current bonus rather than replacing it, with a floor of 1, so 3 with -5
        // gives 1; a type with no bonus yet throws here.
        int newBonus = UnityEngine.Mathf.Max(1, actionEnumBonuses[action] + adjustment);
        actionEnumBonuses[action] = newBonus;
        // ToList takes a snapshot of the keys so the loop can write to the dictionary it walks.
        foreach (Action activeAction in actionBonuses.Keys.ToList())
        {
            if (activeAction.type == action)
            {
                actionBonuses[activeAction] = newBonus;
            }
        }
    }
    public void AdjustManipulationChallenge(ActionManager.ACTIONS action, int adjustment) {
        foreach (Action activeAction in manipulations.Keys.ToList())
        {
            if (activeAction.type == action)
            {
                manipulations[activeAction] += adjustment;
                // Totals below 1 become 0, so 2 with -3 gives 0, while totals of 1 or more stay as
                // they are.
                if (manipulations[activeAction] < 1) {
                    manipulations[activeAction] = 0; 
                }
            }
        }
    }
}
