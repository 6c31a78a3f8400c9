using UnityEngine;

/// <summary>
/// Base for the scripts that act when a world control on the same object is used. The control
/// asks IsInteractionValid first, then calls OnInteraction on a press and OnInteractionMouseUp on a
/// release.
/// </summary>
public abstract class WorldControlInteractionScript : MonoBehaviourBase
{
	#region Unity callbacks

	/// <summary>
	/// Start is private so subclasses do not hide it. They override OnStart instead.
	/// </summary>
	private void Start()
	{
		this.OnStart();
	}

	#endregion

	public virtual void OnStart()
	{
	}

	/// <summary>
	/// A script that refuses the interaction stops the control from reacting at all.
	/// </summary>
	public virtual bool IsInteractionValid()
	{
		return true;
	}

	public abstract void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments);

	public virtual void OnInteractionMouseUp(WorldControl sender, UserInterfaceObject.MouseInputState inputState)
	{
	}
}
