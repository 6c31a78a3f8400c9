/*
 * Gives a component a controller power copied from its template and a set of enemies attached to
 * it. The set ignores repeat attachments, and GetAttachedEnemies returns the live set, not a copy.
 */
using System.Collections.Generic;

public class ControllerProperty : ComponentProperty
{
	private HashSet<EnemyAgentGameModel> controlledEnemies = new HashSet<EnemyAgentGameModel>();

	public ComponentTemplate template { get; set; }

	public int controllerPower { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		// Zero or negative power yields false and leaves controllerPower unset.
		if (template.controllerPower <= 0)
		{
			return false;
		}
		controllerPower = template.controllerPower;
		return true;
	}

	public void AttachEnemy(EnemyAgentGameModel enemy)
	{
		controlledEnemies.Add(enemy);
	}

	public HashSet<EnemyAgentGameModel> GetAttachedEnemies()
	{
		return controlledEnemies;
	}
}
