/// <summary>
/// Lets MonoBehaviourBase.IsNullOrDestroyed be called on the reference itself, including through
/// an interface such as IGameEntityHackable.
/// </summary>
public static class MonoBehaviourBaseExtensions
{
	public static bool IsNullOrDestroyed(this object obj)
	{
		return MonoBehaviourBase.IsNullOrDestroyed(obj);
	}
}
