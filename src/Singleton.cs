using UnityEngine;

/// <summary>
/// Base of the game's managers: one behaviour of type T, reached through Instance. The first use
/// takes the behaviour already in the scene, or makes a GameObject carrying it when there is none,
/// so the game can start without a scene file.
/// </summary>
public abstract class Singleton<T> : MonoBehaviourBase where T : MonoBehaviourBase
{
	private static T current;

	/// <summary>
	/// The managers' own reads of their instance: the same behaviour as Instance, found or made on
	/// first use.
	/// </summary>
	protected static T instance
	{
		get { return Instance; }
	}

	public static T Instance
	{
		get
		{
			// The engine's == also holds for a destroyed behaviour, so a destroyed manager is
			// looked up or made again.
			if (current == null)
			{
				T[] found = Object.FindObjectsOfType<T>();
				if (found.Length > 0)
				{
					current = found[0];
				}
				else
				{
					GameObject holder = new GameObject(typeof(T).Name);
					current = holder.AddComponent<T>();
				}
			}
			return current;
		}
	}
}
