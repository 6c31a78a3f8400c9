/*
 * Reads offensive bonuses, rate of fire and scatter from a template into four maps, each value
 * taken from index 0 of its min/max pair. The effect bonuses are keyed by damage effect and the
 * other three maps by damage method.
 */
using System.Collections.Generic;

public class OffensiveProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public Dictionary<DamageEffect, int> offensiveEffectBonuses = new Dictionary<DamageEffect, int>();

	public Dictionary<DamageMethod, int> offensiveMethodBonuses = new Dictionary<DamageMethod, int>();

	public Dictionary<DamageMethod, int> rateOfFire = new Dictionary<DamageMethod, int>();

	public Dictionary<DamageMethod, int> scatter = new Dictionary<DamageMethod, int>();

	public override bool FromTemplate(ComponentTemplate template)
	{
		// Only the effect and method tables decide acceptance. Rate-of-fire and scatter entries
		// are read only after one of those has passed, so a template with only those two tables
		// returns false and stores nothing.
		if (template.offensiveDamageEffectMinMax.Count + template.offensiveDamageMethodMinMax.Count == 0)
		{
			return false;
		}
		foreach (KeyValuePair<DamageEffect, int[]> item in template.offensiveDamageEffectMinMax)
		{
			offensiveEffectBonuses[item.Key] = item.Value[0];
		}
		foreach (KeyValuePair<DamageMethod, int[]> item2 in template.offensiveDamageMethodMinMax)
		{
			offensiveMethodBonuses[item2.Key] = item2.Value[0];
		}
		foreach (KeyValuePair<DamageMethod, int[]> item3 in template.rateOfFireMinMax)
		{
			rateOfFire[item3.Key] = item3.Value[0];
		}
		foreach (KeyValuePair<DamageMethod, int[]> item4 in template.scatterMinMax)
		{
			scatter[item4.Key] = item4.Value[0];
		}
		return true;
	}
}
