using System;
using System.Collections.Generic;

/// <summary>
/// Template of an action an agent can take; read from vwActionAttributes by
/// RootTemplateManager.InitialiseActions. Not the System.Action delegate.
/// </summary>
public class Action
{
	public int id;
	public ActionManager.ACTIONS type;
	public string desc;

	/// <summary>
	/// Bonus per point of each attribute. Every attribute starts at 0, so attributes the database
	/// gives no row for add nothing when an agent's bonus is summed over all its attributes.
	/// </summary>
	public Dictionary<AgentTemplate.Attributes, int> VAWGbonus = new Dictionary<AgentTemplate.Attributes, int>();

	public Action()
	{
		foreach (AgentTemplate.Attributes attribute in Enum.GetValues(typeof(AgentTemplate.Attributes)))
		{
			VAWGbonus[attribute] = 0;
		}
	}
}
