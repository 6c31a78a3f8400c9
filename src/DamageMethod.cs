using System.Collections.Generic;

/// <summary>
/// A way of dealing damage (ballistic, blast, beam, melee); read from vwTemplateDamageMethods.
/// </summary>
public class DamageMethod
{
	public int id;
	public string name;
	public string desc;
	public ArtifactTemplateManager.DamageMethods label;

	/// <summary>
	/// Weight of each critical this method can cause; empty when the method causes none.
	/// </summary>
	public Dictionary<DamageCritical, int> criticalChance = new Dictionary<DamageCritical, int>();
}
