/// <summary>
/// Victory screen state: hides its panels before activation, fades them in after, and tears down
/// units, level and domain around it.
/// </summary>
public class GameWinGameState : GameState
{
	#region Private Members

	GameWinUIHolder uiHolder;
	int fadeStage;
	bool delegateUpdated;

	#endregion

	#region GameState Pattern

	public GameWinGameState() : base () { }

	#region Pre-Activation

	public override void OnPreGameStateActivation()
	{
		if (uiHolder == null)
		{
			uiHolder = UserInterfaceNode.GetComponent<GameWinUIHolder>();
		}
		foreach (FrameViewControl frame in uiHolder.GameWinFrames)
		{
			frame.gameObject.SetActive(false);
		}
		foreach (ViewControl control in uiHolder.GameWinControls)
		{
			control.gameObject.SetActive(false);
		}

		// set CampaignReportWorldControl matrix before the world camera is switched
		CampaignReportWorldControl.SetMVP();

		// Reset per activation so the delegate refresh and the fade sequence rerun each time this
		// state is entered.
		delegateUpdated = false;
		fadeStage = 0;
	}

	#endregion

	#region Post-Activation

	public override void OnPostGameStateActivation()
	{
		foreach (FrameViewControl frame in uiHolder.GameWinFrames)
		{
			// Alpha is zeroed before the object is shown so no panel flashes at full opacity for a
			// frame.
			frame.ApplyPerMaterialProperty("_Alpha", 0.0f);
			frame.gameObject.SetActive(true);
		}
		foreach (ViewControl control in uiHolder.GameWinControls)
		{
			if (control is PortraitViewControl)
			{
				(control as PortraitViewControl).PortraitAlpha = 0f;
			}
			else
			{
				control.ApplyPerMaterialProperty("_Alpha", 0.0f);
			}
			control.gameObject.SetActive(true);
		}

        // play game win sound
        UserInterfaceManager.PlayGameWinSound();

		// stop time
		MissionClock.PauseMissionClock();

		// remove all entities
		foreach (DeadnautAgentGameEntity item in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
		{
			// Removed from the model before recycling so nothing still reaches a pooled entity
			// through the model.
			item.RemoveFromModel();
			item.Recycle();
		}
		if (LocationGameEntity.IsLocationLoaded)
		{
			LocationGameEntity.UnloadLocation();
		}

		// make the whole room glitch
		GlitchManager.SetSignalOverride(0.75f);
		GlitchManager.SetSpikeGlitchingState(false);

		// snap away non-world camera
		CameraManager.ClearValidCameraControls();

		// make "Game death" distortion
		DistortionOverlayWorldControl.SetDistortionOverlayState(false, 2.5f);

		// make the world camera do a strong zoom and blur
		CameraManager.DoBlurAndSaturationEffect(0.5f, 1f);

		// reset transition camera
		TransitionManager.ResetTransition();

		// clear selection
		UserInterfaceManager.ClearGameObjectSelection();
		UserInterfaceManager.StopStructureAlarm();
		DebugManager.SkipMainMenu = false;

		// Called after the units and level are cleared; the previous state is taken as the source
		// of the lighting blend.
		LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(GameWinGameState));

		// reset session restart file
		if(Game.IsRetail) { DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session); }

		// make camera loosely follow droid
		CameraManager.MakeWorldCameraLookAhead(0.25f);
	}

	#endregion

	#endregion

	#region Foreground Update

	public override void OnForegroundUpdate()
	{
		// wait before updating this data until after the camera had been switched;
		// otherwise the matrix array may be uninitialized / referencing null rather
		// than us setting it manually with the temp camera's worldtoscreen
		if(!delegateUpdated) {
			delegateUpdated = true;
			CampaignReportWorldControl.UpdateDataDelegate();
		}

        // don't waste time in here
        const int fadeDone = 2;
        // fadeStage goes 0 (frames only), 1 (frames and controls), 2 (all at full alpha, nothing
        // left to do).
        if (fadeStage == fadeDone) { return; }

		if (uiHolder != null)
		{
			bool fadingDone = true;
			for (int i = 0; i < uiHolder.GameWinFrames.Length; i++)
			{
				FrameViewControl frame = uiHolder.GameWinFrames[i];

				// At 0.2 per second a frame takes five seconds to reach full alpha and passes 0.35
				// after about 1.75 seconds.
				frame.Fade(0.2f * UnityEngine.Time.deltaTime, 0f, 1f);
				if (frame.MaterialBlockAlpha != 1f) { fadingDone = false; }

				// wait for windows to fade in some before showing the controls
				if(frame.MaterialBlockAlpha >= 0.35f) { fadeStage = 1; }
			}

			if(fadeStage == 1) {
				for (int i = 0; i < uiHolder.GameWinControls.Length; i++)
				{
					ViewControl control = uiHolder.GameWinControls[i];
					PortraitViewControl portrait = control as PortraitViewControl;

					if(portrait != null) {
						// Portraits are clamped by hand to 1, and at 0.5 per second they take two
						// seconds to go opaque.
						portrait.PortraitAlpha = UnityEngine.Mathf.Min(1f, portrait.PortraitAlpha + (0.5f * UnityEngine.Time.deltaTime));
						if (portrait.PortraitAlpha != 1f) { fadingDone = false; }
					} else {
						control.Fade(0.5f * UnityEngine.Time.deltaTime, 0f, 1f);
						if (control.MaterialBlockAlpha != 1f) { fadingDone = false; }
					}
				}
			}
			// Stage 2 is only set once every frame and, from stage 1 on, every control has reached
			// exactly 1.
			if(fadingDone) { fadeStage = fadeDone; }
		}
	}

	#endregion

	#region Pre-Deactivation

	public override void OnPreGameStateDeactivation()
	{
		foreach (FrameViewControl frame in uiHolder.GameWinFrames)
		{
			// A step of -100 drives the alpha to the lower bound at once, so panels vanish in a
			// single call.
			frame.Fade(-100f, 0f, float.NaN);
		}
		foreach (ViewControl control in uiHolder.GameWinControls)
		{
			if (control is PortraitViewControl)
			{
				(control as PortraitViewControl).PortraitAlpha = 0f;
			}
			else
			{
				control.Fade(-100f, 0f, float.NaN);
			}
		}

		// Undoes the signal override and spike glitch settings made on activation.
		GlitchManager.SetSignalOverride(-1.0f);
		GlitchManager.SetSpikeGlitchingState(true);
	}

	#endregion

	#region Private Methods

    string GetWinGameText()
    {
        return string.Empty;
    }

    #endregion

    #region Post-Deactivation

    public override void OnPostGameStateDeactivation()
	{
		// delete domain
		DomainGameEntity.UnloadDomain();
	}

	#endregion
}
