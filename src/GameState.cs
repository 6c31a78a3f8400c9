using UnityEngine;

/// <summary>
/// Represents a specific state that game data, user interface, and the way the user controls the game can be in.
/// </summary>
public abstract class GameState
{
	/// <summary>
	/// Filled in from outside this class; the node properties below look up fixed child names under
	/// this object.
	/// </summary>
	[RootGameStateObject]
	private GameObject rootGameObject;
	public GameObject RootGameObject
	{
		get { return rootGameObject; }
	}

	private GameObject userInterfaceNode;
	public GameObject UserInterfaceNode
	{
		get
		{
			// Looked up once and cached; a missing child throws here on first access.
			if (userInterfaceNode == null)
			{
				userInterfaceNode = rootGameObject.transform.Find("0. User Interface").gameObject;
			}
			return userInterfaceNode;
		}
	}

	private GameObject worldNode;
	public GameObject WorldNode
	{
		get
		{
			if (worldNode == null)
			{
				worldNode = rootGameObject.transform.Find("1. World").gameObject;
			}
			return worldNode;
		}
	}

	/// <summary>
	/// Specifies whether this gamestate should be kept alive. This value is used at runtime and not saved, so do not try to serialise it.
	/// </summary>
	public bool KeepAlive;

	#region virtual functions

	/// <summary>
	/// Used to perform one time initialisation of the gamestate (i.e. creation of game and UI objects at load-time)
	/// </summary>
	public virtual void OnInitialisation()
	{
	}

	/// <summary>
	/// Used primarily to perform GUI functions
	/// </summary>
	public virtual void OnForegroundUpdate()
	{
	}

	/// <summary>
	/// Used primarily to perform game state logic
	/// </summary>
	public virtual void OnBackgroundUpdate()
	{
	}

	public virtual void OnForegroundFixedUpdate()
	{
	}

	public virtual void OnInput()
	{
	}

	/// <summary>
	/// Called just before this gamestate is activated.
	/// </summary>
	public virtual void OnPreGameStateActivation()
	{
	}
	/// <summary>
	/// Called just after this gamestate is activated.
	/// </summary>
	public virtual void OnPostGameStateActivation()
	{
	}

	/// <summary>
	/// Called just before this gamestate is deactivated.
	/// </summary>
	public virtual void OnPreGameStateDeactivation()
	{
	}
	/// <summary>
	/// Called just after this gamestate is deactivated.
	/// </summary>
	public virtual void OnPostGameStateDeactivation()
	{
	}

	#endregion virtual functions
}
