using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// World control that owns a DataDelegate and refreshes it on a timer. The derived control sets the
/// refresh rate, the game state after which the delegate is initialised and the states that suspend
/// it in ConfigureDelegate. View controls that name this control as their data provider receive the
/// delegate's values through RegisterViewControlForData.
/// </summary>
public class WorldControlDataDelegate<TWorldControl, TDataDelegate> : WorldControl, IDataDelegateHandler
	where TWorldControl : WorldControlDataDelegate<TWorldControl, TDataDelegate>
	where TDataDelegate : DataDelegate, new()
{
	private static TWorldControl instance;

	/// <summary>
	/// One delegate per control type, made on first use so view controls can register receivers
	/// before the values exist.
	/// </summary>
	private static TDataDelegate dataDelegate;

	private float updateRate = 1f;
	private Type initialiseAfterGameState;
	private Type[] suspendOnGameState;

	private bool initialised;
	private bool postInitialisationDone;
	private bool initialisationRequested;
	private bool suspendedByRequest;
	private bool suspendedByGameState;

	public static TWorldControl Instance
	{
		get
		{
			return instance;
		}
	}

	protected bool IsDataDelegateInitialised
	{
		get
		{
			return initialised;
		}
	}

	public static TDataDelegate DataDelegate
	{
		get
		{
			if (dataDelegate == null)
			{
				dataDelegate = new TDataDelegate();
			}

			return dataDelegate;
		}
	}

	protected override void OnUserInterfaceObjectAwake()
	{
		instance = (TWorldControl)this;
	}

	/// <summary>
	/// Sealed so derived controls start through OnWorldControlDataDelegateStart, which runs once the
	/// delegate is configured.
	/// </summary>
	protected sealed override void OnWorldControlStart()
	{
		if (instance == null)
		{
			instance = (TWorldControl)this;
		}

		float rate = updateRate;
		Type initialiseAfter = null;
		Type[] suspendOn = null;
		ConfigureDelegate(ref rate, ref initialiseAfter, ref suspendOn);

		updateRate = rate;
		initialiseAfterGameState = initialiseAfter;
		suspendOnGameState = suspendOn;

		// With no state to wait for, the delegate is initialised straight away; otherwise it is
		// initialised each time that state is activated, which also brings back a delegate that was
		// suspended by request.
		if (initialiseAfterGameState == null || initialiseAfterGameState.IsInstanceOfType(GameStateManager.GetActiveGameState()))
		{
			initialisationRequested = true;
		}

		GameStateManager.OnPostGameStateActivation += OnGameStateActivated;

		OnWorldControlDataDelegateStart();

		StartSelfEnablingCoroutine(UpdateDataDelegateOnTimer());
	}

	private void OnGameStateActivated(GameState gameState)
	{
		if (initialiseAfterGameState != null && initialiseAfterGameState.IsInstanceOfType(gameState))
		{
			initialisationRequested = true;
		}
	}

	/// <summary>
	/// Each pass initialises the delegate if asked to, follows the suspending game states, and
	/// updates the delegate when the control says an update is needed.
	/// </summary>
	private IEnumerator UpdateDataDelegateOnTimer()
	{
		while (true)
		{
			if (initialisationRequested)
			{
				InitialiseDataDelegate();
			}

			if (initialised)
			{
				bool suspend = IsSuspendingGameStateActive();

				if (suspend && !suspendedByGameState)
				{
					suspendedByGameState = true;
					DataDelegate.Suspend();
				}
				else if (!suspend && suspendedByGameState)
				{
					suspendedByGameState = false;

					if (!suspendedByRequest)
					{
						DataDelegate.Resume();
					}
				}

				// The update check is only asked while the delegate runs, so a change it reports is
				// not lost to a suspended update.
				if (!suspendedByGameState && !suspendedByRequest && DataDelegateUpdateRequired())
				{
					DataDelegate.Update();
				}
			}

			yield return new WaitForSeconds(updateRate);
		}
	}

	private bool IsSuspendingGameStateActive()
	{
		if (suspendOnGameState == null || suspendOnGameState.Length == 0)
		{
			return false;
		}

		GameState activeState = GameStateManager.GetActiveGameState();
		for (int i = 0; i < suspendOnGameState.Length; ++i)
		{
			if (suspendOnGameState[i] != null && suspendOnGameState[i].IsInstanceOfType(activeState))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Builds the delegate's values again, which also picks up a new domain or sector, and resumes
	/// it. The post-initialisation hook runs only the first time.
	/// </summary>
	private void InitialiseDataDelegate()
	{
		initialisationRequested = false;
		initialised = true;
		suspendedByRequest = false;

		DataDelegate.InitialiseDataDelegates();

		if (!suspendedByGameState)
		{
			DataDelegate.Resume();
		}

		if (!postInitialisationDone)
		{
			postInitialisationDone = true;
			OnPostDataDelegateInitialisation();
		}
	}

	/// <summary>
	/// Initialises the delegate now if it has not been yet, without waiting for its game state.
	/// </summary>
	public void ForceDataDelegateInitialisation()
	{
		if (!initialised)
		{
			InitialiseDataDelegate();
		}
	}

	/// <summary>
	/// Stops the delegate until ResumeDataDelegate or its game state's next activation, so it does
	/// not read game data that is about to be torn down.
	/// </summary>
	public void SuspendDataDelegate()
	{
		suspendedByRequest = true;
		DataDelegate.Suspend();
	}

	/// <summary>
	/// Lifts a suspension by request; the delegate runs again unless one of its suspending game
	/// states is active.
	/// </summary>
	public void ResumeDataDelegate()
	{
		suspendedByRequest = false;

		if (!suspendedByGameState)
		{
			DataDelegate.Resume();
		}
	}

	public void RegisterViewControlForData<T>(string dataName, Action<T> receiver)
	{
		DataDelegate.RegisterDataReceiver<T>(dataName, receiver);
	}

	/// <summary>
	/// Sets how often, in seconds, the delegate is updated, the game state after which it is
	/// initialised (null for at once) and the game states during which it is suspended.
	/// </summary>
	public virtual void ConfigureDelegate(ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState)
	{
	}

	public virtual void OnPostDataDelegateInitialisation()
	{
	}

	/// <summary>
	/// Asked before each timed update; the default updates every time.
	/// </summary>
	public virtual bool DataDelegateUpdateRequired()
	{
		return true;
	}

	protected virtual void OnWorldControlDataDelegateStart()
	{
	}
}
