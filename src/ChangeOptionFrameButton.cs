/*
 * Shows one options panel (video, audio or credits) and hides the other two on a left click. This
 * happens only while the options menu is active and the world camera is not rotating.
 */
using UnityEngine;

public class ChangeOptionFrameButton : ViewControlInputHandler
{
	[SerializeField]
	private ViewControl linkedOptionsFrame;

	[SerializeField]
	private ViewControl videoOptionsFrame;
	[SerializeField]
	private ViewControl audioOptionsFrame;
	[SerializeField]
	private ViewControl creditsOptionsFrame;
	
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<OptionsMenuGameState>() && !CameraManager.IsWorldCameraRotating)
		{
			// A frame is hidden only when it is not the linked one, so the linked frame is never
			// switched off and on again in the same click.
			if (linkedOptionsFrame != videoOptionsFrame)
				videoOptionsFrame.gameObject.SetActive(false);
			
			if (linkedOptionsFrame != audioOptionsFrame)
				audioOptionsFrame.gameObject.SetActive(false);
			
			if (linkedOptionsFrame != creditsOptionsFrame)
				creditsOptionsFrame.gameObject.SetActive(false);
			
			linkedOptionsFrame.gameObject.SetActive(true);
			
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
		}
	}
}
