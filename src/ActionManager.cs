using System.Collections.Generic;

/// <summary>
/// Holds the registered action templates, one per action type.
/// </summary>
public class ActionManager
{
	public enum ACTIONS
	{
		MOVE,
		ATTACK,
		DODGE,
		PROTECT,
		DETECT,
		PING,
		INVESTIGATE,
		DOWNLOAD,
		HACK
	}

	/// <summary>
	/// Filled by RootTemplateManager.InitialiseActions; Add throws if two actions share a type.
	/// </summary>
	public Dictionary<ACTIONS, Action> registeredActions = new Dictionary<ACTIONS, Action>();

	/// <summary>
	/// Throws if the action was not registered, like indexing registeredActions directly.
	/// </summary>
	public Action GetAction(ACTIONS action)
	{
		return registeredActions[action];
	}
}
