/*
 * Reads defensive bonuses from a template into two maps, one keyed by damage effect and one by
 * damage method. Each value is index 0 of the template's min/max pair. When both template tables
 * are empty, the method returns false and adds no bonuses.
 */
using System.Collections.Generic;

public class DefensiveProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public Dictionary<DamageEffect, int> defensiveEffectBonuses = new Dictionary<DamageEffect, int>();

	public Dictionary<DamageMethod, int> defensiveMethodBonuses = new Dictionary<DamageMethod, int>();

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.defensiveDamageEffectMinMax.Count + template.defensiveDamageMethodMinMax.Count == 0)
		{
			return false;
		}
		foreach (KeyValuePair<DamageEffect, int[]> item in template.defensiveDamageEffectMinMax)
		{
			defensiveEffectBonuses[item.Key] = item.Value[0];
		}
		foreach (KeyValuePair<DamageMethod, int[]> item2 in template.defensiveDamageMethodMinMax)
		{
			defensiveMethodBonuses[item2.Key] = item2.Value[0];
		}
		return true;
	}
}
