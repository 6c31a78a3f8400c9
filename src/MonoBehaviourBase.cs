using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the game's behaviours: null checks that also catch destroyed engine objects, a shared
/// random number source, and coroutines that outlive the object being switched off.
/// </summary>
public class MonoBehaviourBase : MonoBehaviour
{
	private static System.Random numericsRandom = new System.Random();

	/// <summary>
	/// Runs the coroutines started with StartSelfEnablingCoroutine, whichever behaviour they
	/// belong to.
	/// </summary>
	private static MonoBehaviourBase selfEnablingCoroutineHost;

	/// <summary>
	/// Coroutines started with StartSelfEnablingCoroutine that have not ended or been stopped.
	/// </summary>
	private readonly HashSet<IEnumerator> selfEnablingCoroutines = new HashSet<IEnumerator>();

	/// <summary>
	/// One generator shared by every behaviour, for code that draws with a System.Random rather
	/// than the engine's Random.
	/// </summary>
	public static System.Random NumericsRandom
	{
		get
		{
			return numericsRandom;
		}
	}

	/// <summary>
	/// True for a null reference, and for an engine object that has been destroyed but is still
	/// referenced. Interfaces and other objects are tested as plain references.
	/// </summary>
	public static bool IsNullOrDestroyed(object obj)
	{
		if (obj == null)
		{
			return true;
		}
		if (obj is UnityEngine.Object)
		{
			// The engine's == reports a destroyed object as equal to null.
			return (UnityEngine.Object)obj == null;
		}
		return false;
	}

	/// <summary>
	/// Runs the coroutine while this behaviour is enabled and its GameObject active. Switching the
	/// object off halts it at its current step and switching it back on resumes it from there,
	/// where the engine would have ended a plain coroutine for good. It ends when the coroutine
	/// finishes, when StopSelfEnablingCoroutine is called with the same enumerator, or when this
	/// behaviour is destroyed. Starting an enumerator that is already running does nothing.
	/// </summary>
	public void StartSelfEnablingCoroutine(IEnumerator coroutine)
	{
		if (coroutine == null || !selfEnablingCoroutines.Add(coroutine))
		{
			return;
		}
		// Driven from a behaviour of its own that stays on, so the switched-off object can be
		// waited out.
		if (selfEnablingCoroutineHost == null)
		{
			GameObject holder = new GameObject("Self Enabling Coroutines");
			selfEnablingCoroutineHost = holder.AddComponent<MonoBehaviourBase>();
		}
		selfEnablingCoroutineHost.StartCoroutine(RunSelfEnablingCoroutine(coroutine));
	}

	/// <summary>
	/// Ends a coroutine started with StartSelfEnablingCoroutine before its next step.
	/// </summary>
	public void StopSelfEnablingCoroutine(IEnumerator coroutine)
	{
		if (coroutine != null)
		{
			selfEnablingCoroutines.Remove(coroutine);
		}
	}

	private IEnumerator RunSelfEnablingCoroutine(IEnumerator coroutine)
	{
		while (selfEnablingCoroutines.Contains(coroutine))
		{
			if (this == null)
			{
				// Destroyed.
				break;
			}
			if (!enabled || !gameObject.activeInHierarchy)
			{
				yield return null;
				continue;
			}
			if (!coroutine.MoveNext())
			{
				break;
			}
			// Waits such as WaitForSeconds are passed on to the engine unchanged.
			yield return coroutine.Current;
		}
		selfEnablingCoroutines.Remove(coroutine);
	}
}
