using UnityEngine;

public class PopupGameState : GameState
{
	PopupUIHolder popupUIHolder;

	static string popupToShow;

	/// <summary>
	/// Set from Time.time, not TimeManager, so the delay still runs while game time is stopped.
	/// </summary>
	float stopInputDelay;

	public static void SetPopupsToShow(string popupKey)
	{
		popupToShow = popupKey;
	}

	public override void OnPostGameStateActivation()
	{
		SetPopupUIHolderInstance();

		popupUIHolder.SetupPopupContainer(popupToShow);

		// For a short amount of time, user cannot accidentally drop out of this state, saw 
		// sometimes they would carry on pressing Escape/clicking to get through all the state.
		stopInputDelay = Time.time + 0.5f;

		CameraManager.ClearValidCameraControls();
		CameraManager.DoBlurAndSaturationEffect(5f, 0.4f);
	}

	public override void OnInput()
	{
		if (Time.time > stopInputDelay) {
			// After the 0.5 s guard, any key or left click closes the popup.
			if (Input.anyKeyDown || Input.GetMouseButtonDown(0)) {
				GameStateManager.BackUpGameState();
			}
		}
	}

	public override void OnPostGameStateDeactivation()
	{
		CameraManager.UndoBlurAndSaturationEffect(5f);
	}

	void SetPopupUIHolderInstance()
	{
		// The holder is looked up once and cached per instance.
		if (popupUIHolder == null){
			popupUIHolder = UserInterfaceNode.GetComponent<PopupUIHolder>();
		}
	}
}
