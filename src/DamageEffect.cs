using System.Collections.Generic;

/// <summary>
/// A kind of damage (cold, heat, ...); read from vwTemplateDamageEffects.
/// </summary>
public class DamageEffect
{
	public int id;
	public string name;
	public string desc;
	public ArtifactTemplateManager.DamageEffects label;

	/// <summary>
	/// Weight of each critical this effect can cause; empty when the effect causes none.
	/// </summary>
	public Dictionary<DamageCritical, int> criticalChance = new Dictionary<DamageCritical, int>();
}
