/*
 * Builds a detection bonus for every detection type. The template's listed types take index 0 of
 * their min/max pair and are keyed by the type's label. Every other enum value is filled in as 0.
 * GetDetectionThreshold returns the live map.
 */
using System;
using System.Collections.Generic;

public class DetectionProperty : ComponentProperty
{
	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionBonuses = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

	public ComponentTemplate template { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.detectionTypeMinMax.Count == 0)
		{
			return false;
		}
		foreach (KeyValuePair<DetectionType, int[]> item in template.detectionTypeMinMax)
		{
			detectionBonuses[item.Key.label] = item.Value[0];
		}
		// Padding with every enum value means a lookup cannot miss a key once FromTemplate has
		// returned true.
		foreach (ArtifactTemplateManager.DetectionTypes value in Enum.GetValues(typeof(ArtifactTemplateManager.DetectionTypes)))
		{
			if (!detectionBonuses.ContainsKey(value))
			{
				detectionBonuses.Add(value, 0);
			}
		}
		return true;
	}

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThreshold()
	{
		return detectionBonuses;
	}
}
