/*
 * Gives a component a spawn power from its template, rejecting zero or negative power, and keeps a
 * weight for each agent template.
 */
using System.Collections.Generic;

public class SpawnProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public int spawnPower { get; set; }

	public Dictionary<AgentTemplate, int> agentSpawnWeights = new Dictionary<AgentTemplate, int>();

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.spawnPower <= 0)
		{
			return false;
		}
		this.template = template;
		spawnPower = template.spawnPower;
		return true;
	}

	public void AddAgentTemplate(AgentTemplate aTemplate, int weight)
	{
		// Weights add up: adding a template with 3 and then 2 leaves it at 5. A new template
		// starts from 0.
		if (!agentSpawnWeights.ContainsKey(aTemplate))
		{
			agentSpawnWeights.Add(aTemplate, 0);
		}
		agentSpawnWeights[aTemplate] += weight;
	}
}
