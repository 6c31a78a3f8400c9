/*
 * Copies each attribute boost from a template's stimulants into vawgBoosts and returns false when
 * there are none.
 */
using System.Collections.Generic;
using System.Linq;

public class StimulantProperty : ComponentProperty
{
	public Dictionary<AgentTemplate.Attributes, int> vawgBoosts = new Dictionary<AgentTemplate.Attributes, int>();

	public ComponentTemplate template { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		// The template is stored before the check, so it stays set even when false is returned.
		this.template = template;
		if (!Enumerable.Any(template.stimulants))
		{
			return false;
		}
		foreach (KeyValuePair<AgentTemplate.Attributes, int> stimulant in template.stimulants)
		{
			// Add throws if the key is already present, as on a second call on the same instance.
			vawgBoosts.Add(stimulant.Key, stimulant.Value);
		}
		return true;
	}
}
