using System;
using UnityEngine;

/// <summary>
/// Multi-function display: shows one panel of MFDDataDelegate values at a time, picked by the radio
/// buttons of its MFDButtonInteractionHandlers, and flashes its navigation buttons to prompt the
/// player.
/// </summary>
public class MFDWorldControl : WorldControlDataDelegate<MFDWorldControl, MFDDataDelegate>
{
	public enum MFDModes
	{
		Location,
		Sector,
		Mission
	}

	[Serializable]
	public class MFDPanel
	{
		[SerializeField]
		private MFDModes mode;
		public MFDModes Mode
		{
			get
			{
				return mode;
			}
		}

		[SerializeField]
		private GameObject panel;
		public GameObject Panel
		{
			get
			{
				return panel;
			}
		}
	}

	[SerializeField]
	private MFDPanel[] panels;

	[SerializeField]
	private MFDModes startingMode = MFDModes.Mission;

	[SerializeField]
	private ButtonViewControl deployButton;

	[SerializeField]
	private ButtonViewControl equipButton;

	[SerializeField]
	private ButtonViewControl extractButton;

	/// <summary>
	/// Shown while the crew is out on a mission, on the map.
	/// </summary>
	[SerializeField]
	private GameObject[] onMissionTabObjects;

	/// <summary>
	/// Shown between missions, while the crew is equipped and deployed.
	/// </summary>
	[SerializeField]
	private GameObject[] offMissionTabObjects;

	public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
	{
		// The sector is read when the delegate is initialised, so it waits for the universe of a
		// new game; the arrival countdown needs a short refresh.
		updateRate = 0.1f;
		initialiseAfterGameState = typeof(UniverseGameState);
		suspendOnGameState = new System.Type[] { typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState) };
	}

	protected override void OnWorldControlDataDelegateStart()
	{
		ShowPanel(startingMode);
	}

	/// <summary>
	/// With pressButton the mode's radio button is pressed as well, so the panel buttons match a
	/// mode chosen by the game; a press made by the player passes false.
	/// </summary>
	public static void SetActiveMFDMode(MFDModes mode, bool pressButton)
	{
		if (Instance == null)
		{
			return;
		}

		if (pressButton)
		{
			ButtonWorldControl button = Instance.GetModeButton(mode);

			// A radio button that is already on stays as it is.
			if (button != null && !button.IsButtonOn && button.gameObject.activeInHierarchy)
			{
				button.SendButtonDown();
			}
		}

		Instance.ShowPanel(mode);

		// Updated at once so the new panel does not show stale values until the next tick.
		if (Instance.IsDataDelegateInitialised)
		{
			DataDelegate.Update();
		}
	}

	/// <summary>
	/// Back to the starting mode with the tab set for between missions, as at the start of a game.
	/// </summary>
	public static void ResetMFD()
	{
		if (Instance == null)
		{
			return;
		}

		SetOnMissionTabState(false);
		SetActiveMFDMode(Instance.startingMode, true);
	}

	public static void SetOnMissionTabState(bool onMission)
	{
		if (Instance == null)
		{
			return;
		}

		SetObjectsActive(Instance.onMissionTabObjects, onMission);
		SetObjectsActive(Instance.offMissionTabObjects, !onMission);
	}

	/// <summary>
	/// A duration of zero or less flashes until the mouse is over the button.
	/// </summary>
	public static void FlashDeployButton()
	{
		if (Instance != null)
		{
			FlashButton(Instance.deployButton, -1f);
		}
	}

	public static void FlashEquipButton(float duration = -1f)
	{
		if (Instance != null)
		{
			FlashButton(Instance.equipButton, duration);
		}
	}

	public static void FlashExtractButton()
	{
		if (Instance != null)
		{
			FlashButton(Instance.extractButton, -1f);
		}
	}

	private static void FlashButton(ButtonViewControl button, float duration)
	{
		// A hidden button cannot run its flash, and FlashButton ignores it.
		if (button != null)
		{
			button.FlashButton(duration);
		}
	}

	private static void SetObjectsActive(GameObject[] objects, bool active)
	{
		if (objects == null)
		{
			return;
		}

		for (int i = 0; i < objects.Length; ++i)
		{
			if (objects[i] != null)
			{
				objects[i].SetActive(active);
			}
		}
	}

	/// <summary>
	/// The mode buttons are the panel's buttons whose MFD handler names the mode.
	/// </summary>
	private ButtonWorldControl GetModeButton(MFDModes mode)
	{
		MFDButtonInteractionHandler[] handlers = GetComponentsInChildren<MFDButtonInteractionHandler>(true);

		for (int i = 0; i < handlers.Length; ++i)
		{
			if (handlers[i].MFDMode == mode)
			{
				return handlers[i].GetComponent<ButtonWorldControl>();
			}
		}

		return null;
	}

	/// <summary>
	/// Only the mode's panel stays on.
	/// </summary>
	private void ShowPanel(MFDModes mode)
	{
		if (panels != null)
		{
			for (int i = 0; i < panels.Length; ++i)
			{
				if (panels[i] != null && panels[i].Panel != null)
				{
					panels[i].Panel.SetActive(panels[i].Mode == mode);
				}
			}
		}
	}
}
