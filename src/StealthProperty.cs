/*
 * Builds a stealth bonus for every detection type. Types in the template's stealth table take
 * index 0 of their min/max pair, keyed by the type's label. Every other enum value gets 0. The map
 * is private, but GetStealthProfile returns it live rather than a copy.
 */
using System;
using System.Collections.Generic;

public class StealthProperty : ComponentProperty
{
	private Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthBonuses = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

	public ComponentTemplate template { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.stealthTypeMinMax.Count == 0)
		{
			return false;
		}
		foreach (KeyValuePair<DetectionType, int[]> item in template.stealthTypeMinMax)
		{
			stealthBonuses[item.Key.label] = item.Value[0];
		}
		// After this loop every enum value has an entry, so lookups cannot miss.
		foreach (ArtifactTemplateManager.DetectionTypes value in Enum.GetValues(typeof(ArtifactTemplateManager.DetectionTypes)))
		{
			if (!stealthBonuses.ContainsKey(value))
			{
				stealthBonuses.Add(value, 0);
			}
		}
		return true;
	}

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfile()
	{
		return stealthBonuses;
	}
}
