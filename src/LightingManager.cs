/*
 * Drives the scene's lights for menus and gameplay, switching them at once or fading them over
 * time as the game moves between states. Start records each serialized light's starting intensity,
 * and that value is what every later fade-in returns to. A transition is resolved into a "from"
 * coroutine and a "to" coroutine, which TransitionLights runs one after the other. Each phase
 * starts per-light fades through FadeOutLight and FadeInLight, waits until no registered light is
 * still animating, and then sets the shared transitionComplete flag. SetShadowQuality chooses
 * which of four main-light variants MainLight points to.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class LightingManager : Singleton<LightingManager>
{
	public enum ShadowQualityLevels : int
	{
		Disabled,
		Low,
		Medium,
		High,
		VeryHigh,
	}

	public enum LightingSetups : int
	{
		MainMenu,
		CharacterGeneration,
		OptionsMenu,
		InGame,
	}

	/// <summary>
	/// Fade speed for the hologram lights, in intensity units per second; a hologram at intensity 3
	/// fades out in about 0.3 s.
	/// </summary>
	private const float hologramLightSpeed = 10f;

	[SerializeField]
	private Light MainLight;

	[SerializeField]
	private Light MainLightLowQuality;
	[SerializeField]
	private Light MainLightMediumQuality;
	[SerializeField]
	private Light MainLightHighQuality;
	[SerializeField]
	private Light MainLightVeryHighQuality;

	/// <summary>
	/// Cache behind allLights: it is built on first access and reused after that, so it always
	/// holds the four quality variants and never MainLight as a separate entry.
	/// </summary>
	private Light[] lights;

	private Light[] allLights
	{
		get
		{
			if (lights == null)
			{
				lights = new Light[] {
						MainLightLowQuality,
						MainLightMediumQuality,
						MainLightHighQuality,
						MainLightVeryHighQuality,
			};
			}

			return lights;
		}
	}

	[SerializeField]
	private Light MainLightAmbience;
	[SerializeField]
	private Light MainSpotlight;
	[SerializeField]
	private Light CharacterHologramLight;
	[SerializeField]
	private Light OptionsHologramLight;
	[SerializeField]
	private Light MainMenuHologramLight;

	private ShadowQualityLevels shadowQualityLevel = ShadowQualityLevels.Medium;

	/// <summary>
	/// These four tables are keyed by Light instance and filled for registered lights in Start;
	/// FadeInLight and AreLightsAnimating(params) index them directly, so a light that Start did
	/// not register throws KeyNotFoundException.
	/// </summary>
	private Dictionary<Light, float> originalLightIntensities = new Dictionary<Light, float>();
	private Dictionary<Light, float> targetLightIntensity = new Dictionary<Light, float>();
	private Dictionary<Light, float> lightAnimationSpeed = new Dictionary<Light, float>();
	private Dictionary<Light, bool> isLightAnimating = new Dictionary<Light, bool>();

	/// <summary>
	/// Checks every registered light, not only those in the current phase, so a transition phase
	/// also waits for fades started elsewhere.
	/// </summary>
	private bool AreLightsAnimating()
	{
		foreach (KeyValuePair<Light, bool> animating in isLightAnimating)
		{
			if (animating.Value)
			{
				return true;
			}
		}

		return false;
	}

	private bool AreLightsAnimating(params Light[] lights)
	{
		for (int i = 0; i < lights.Length; i++)
		{
			if (isLightAnimating[lights[i]])
			{
				return true;
			}
		}
		return false;
	}

	void Start()
	{
		// Points MainLight at the medium variant to match the default shadowQualityLevel, before
		// reflection registers the lights. Because MainLight is then the same object as
		// MainLightMediumQuality, the ContainsKey checks keep it from being added twice.
		Instance.MainLight = MainLightMediumQuality;

		FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo field = fields[i];

			// Picks every instance field, public or private, whose type is Light and which carries
			// SerializeField; each of these lights gets a base intensity and an animating flag.
			if (field.FieldType == typeof(Light) && !field.FieldType.IsArray && field.GetCustomAttributes(typeof(SerializeField), true).Length > 0)
			{
				Light light = field.GetValue(this) as Light;
				if (!originalLightIntensities.ContainsKey(light))
				{
					// The intensity recorded here is the target for every later FadeInLight, so
					// changing a light's intensity in the editor changes what fade-ins restore.
					originalLightIntensities.Add(light, light.intensity);
				}

				if (!isLightAnimating.ContainsKey(light))
				{
					isLightAnimating.Add(light, false);
				}
			}
		}
	}

	public static void SetShadowQuality(ShadowQualityLevels level)
	{
		// The enabled state is copied from the old variant onto the new one at the end. For
		// example, with Medium lit in game and High selected, all variants are switched off,
		// MainLight becomes the High variant, and that variant is switched back on.
		bool wasEnabled = Instance.MainLight.enabled;

		switch (level)
		{
			// Disabled still keeps a main light, the low variant, but with no shadows and zero
			// cascades; the other levels use soft shadows with 2 or 4 cascades.
			case ShadowQualityLevels.Disabled:
				Instance.allLights.ForEach(x => x.enabled = false);
				Instance.MainLight = Instance.MainLightLowQuality;
				QualitySettings.shadowCascades = 0;
				Instance.MainLight.shadows = LightShadows.None;
				break;
			case ShadowQualityLevels.Low:
				Instance.allLights.ForEach(x => x.enabled = false);
				Instance.MainLight = Instance.MainLightLowQuality;
				QualitySettings.shadowCascades = 2;
				Instance.MainLight.shadows = LightShadows.Soft;
				break;
			case ShadowQualityLevels.Medium:
				Instance.allLights.ForEach(x => x.enabled = false);
				Instance.MainLight = Instance.MainLightMediumQuality;
				QualitySettings.shadowCascades = 2;
				Instance.MainLight.shadows = LightShadows.Soft;
				break;
			case ShadowQualityLevels.High:
				Instance.allLights.ForEach(x => x.enabled = false);
				Instance.MainLight = Instance.MainLightHighQuality;
				QualitySettings.shadowCascades = 2;
				Instance.MainLight.shadows = LightShadows.Soft;
				break;
			case ShadowQualityLevels.VeryHigh:
				Instance.allLights.ForEach(x => x.enabled = false);
				Instance.MainLight = Instance.MainLightVeryHighQuality;
				QualitySettings.shadowCascades = 4;
				Instance.MainLight.shadows = LightShadows.Soft;
				break;
		}
		Instance.MainLight.enabled = wasEnabled;

		// Only the stored level changes here; GetShadowQuality reports this value and does not
		// read it back from QualitySettings.
		Instance.shadowQualityLevel = level;
	}

	public static ShadowQualityLevels GetShadowQuality()
	{
		return Instance.shadowQualityLevel;
	}

	/// <summary>
	/// Only toggles enabled flags and leaves intensities alone, so a light that a fade left at 0
	/// stays dark even when it is enabled. Each menu setup lights exactly one hologram; InGame
	/// lights the three main lights and no hologram.
	/// </summary>
	public static void SetLightingSetup(LightingSetups setup)
	{
		switch (setup)
		{
			case LightingSetups.MainMenu:
				Instance.MainLight.enabled = false;
				Instance.MainLightAmbience.enabled = false;
				Instance.MainSpotlight.enabled = false;
				Instance.CharacterHologramLight.enabled = false;
				Instance.OptionsHologramLight.enabled = false;
				Instance.MainMenuHologramLight.enabled = true;
				break;
			case LightingSetups.CharacterGeneration:
				Instance.MainLight.enabled = false;
				Instance.MainLightAmbience.enabled = false;
				Instance.MainSpotlight.enabled = false;
				Instance.MainMenuHologramLight.enabled = false;
				Instance.OptionsHologramLight.enabled = false;
				Instance.CharacterHologramLight.enabled = true;
				break;
			case LightingSetups.OptionsMenu:
				Instance.MainLight.enabled = false;
				Instance.MainLightAmbience.enabled = false;
				Instance.MainSpotlight.enabled = false;
				Instance.MainMenuHologramLight.enabled = false;
				Instance.CharacterHologramLight.enabled = false;
				Instance.OptionsHologramLight.enabled = true;
				break;
			case LightingSetups.InGame:
				Instance.MainMenuHologramLight.enabled = false;
				Instance.CharacterHologramLight.enabled = false;
				Instance.OptionsHologramLight.enabled = false;
				Instance.MainLight.enabled = true;
				Instance.MainSpotlight.enabled = true;
				Instance.MainLightAmbience.enabled = true;
				break;
		}
	}

	/// <summary>
	/// Passes the compile-time state types to the Type overload.
	/// </summary>
	public static void TransitionBetweenGameStates<T, X>()
		where T : GameState
		where X : GameState
	{
		Type fromState = typeof(T);
		Type toState = typeof(X);

		TransitionBetweenGameStates(fromState, toState);
	}

	/// <summary>
	/// Uses the runtime types of the two state objects, so a subclass instance that has no entry of
	/// its own in the mapping below produces no transition.
	/// </summary>
	public static void TransitionBetweenGameStates(GameState fromState, GameState toState)
	{
		Type fromType = fromState.GetType();
		Type toType = toState.GetType();

		TransitionBetweenGameStates(fromType, toType);
	}

	public static void TransitionBetweenGameStates(Type fromState, Type toState)
	{
		// A request made while a transition is running is dropped, not queued.
		if (IsTransitioning)
		{
			return;
		}

		IEnumerator fromEnumerator = null;
		IEnumerator toEnumerator = null;

		if (fromState == typeof(MainMenuGameState))
		{
			fromEnumerator = Instance.FromMainMenu();
		}
		else if (fromState == typeof(UniverseGameState))
		{
			// The universe state uses the main-menu exit, which fades out the main-menu hologram.
			fromEnumerator = Instance.FromMainMenu();
		}
		else if (fromState == typeof(MidMissionGameState))
		{
			fromEnumerator = Instance.FromMidMissionGameState();
		}
		else if (fromState == typeof(OptionsMenuGameState))
		{
			fromEnumerator = Instance.FromOptionsMenu();
		}
		else if (fromState == typeof(EscapeMenuGameState))
		{
			fromEnumerator = Instance.FromEscapeMenu();
		}
		else if (fromState == typeof(MapGameState))
		{
			fromEnumerator = Instance.FromMapGameState();
		}
		else if (fromState == typeof(StartupGameState))
		{
			fromEnumerator = Instance.FromStartup();
		}
		else if (fromState == typeof(CharacterGenerationGameState))
		{
			fromEnumerator = Instance.FromCharacterGenScreen();
		}
		else if (fromState == typeof(GameWinGameState))
		{
			fromEnumerator = Instance.FromGameWin();
		}

		if (toState == typeof(MidMissionGameState))
		{
			toEnumerator = Instance.ToMidMissionGameState();
		}
		else if (toState == typeof(EscapeMenuGameState))
		{
			toEnumerator = Instance.ToEscapeMenu();
		}
		else if (toState == typeof(OptionsMenuGameState))
		{
			toEnumerator = Instance.ToOptionsMenu();
		}
		else if (toState == typeof(MapGameState))
		{
			toEnumerator = Instance.ToMapGameState();
		}
		else if (toState == typeof(MainMenuGameState))
		{
			toEnumerator = Instance.ToMainMenu();
		}
		else if (toState == typeof(CharacterGenerationGameState))
		{
			toEnumerator = Instance.ToCharacterGenScreen();
		}
		else if (toState == typeof(GameOverGameState))
		{
			toEnumerator = Instance.ToGameOver();
		}
		else if (toState == typeof(GameWinGameState))
		{
			toEnumerator = Instance.ToGameWin();
		}

		// Pairs with no mapping, such as leaving GameOverGameState or entering StartupGameState,
		// start no coroutine, and the lighting stays as it is.
		if (fromEnumerator == null || toEnumerator == null)
		{
			return;
		}

		Instance.StartCoroutine(Instance.TransitionLights(fromEnumerator, toEnumerator));
	}

	static bool isTransitioning = false;
	bool transitionComplete = false;

	/// <summary>
	/// Runs the two phases in order. Each phase signals that it has finished by setting
	/// transitionComplete, and the flag is cleared before each phase starts, so a phase must set it
	/// or this coroutine waits forever. The predicate given to TransitionManager reports completion
	/// once isTransitioning is cleared at the end.
	/// </summary>
	IEnumerator TransitionLights(IEnumerator from, IEnumerator to)
	{
		isTransitioning = true;
		TransitionManager.AddRunningTransitionEffect("lights", () => !IsTransitioning);

		transitionComplete = false;

		StartCoroutine(from);
		while (!transitionComplete)
		{
			yield return null;
		}

		transitionComplete = false;

		StartCoroutine(to);
		while (!transitionComplete)
		{
			yield return null;
		}

		isTransitioning = false;
	}

	public static bool IsTransitioning
	{
		get
		{
			return isTransitioning;
		}
	}

	IEnumerator FromEscapeMenu()
	{
		// Leaving the escape menu fades out the main-menu hologram, which ToEscapeMenu had faded
		// in.
		FadeOutLight(Instance.MainMenuHologramLight, hologramLightSpeed, 0);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
		yield return null;
	}

	IEnumerator FromMidMissionGameState()
	{
		transitionComplete = true;
		yield return null;
	}

	IEnumerator FromMapGameState()
	{
		transitionComplete = true;
		yield return null;
	}

	IEnumerator FromStartup()
	{
		transitionComplete = true;
		yield return null;
	}

	IEnumerator FromMainMenu()
	{
		FadeOutLight(Instance.MainMenuHologramLight, hologramLightSpeed, 0);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator FromOptionsMenu()
	{
		FadeOutLight(Instance.OptionsHologramLight, hologramLightSpeed, 0);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator FromCharacterGenScreen()
	{
		FadeOutLight(Instance.CharacterHologramLight, hologramLightSpeed, 0);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator FromGameWin()
	{
		// Main and ambience fade at speed 1, while the spotlight at speed 100 goes out almost at
		// once; an intensity of 2 reaches 0 in 0.02 s.
		FadeOutLight(Instance.MainLight, 1f, 0);
		FadeOutLight(Instance.MainLightAmbience, 1, 0);
		FadeOutLight(Instance.MainSpotlight, 100);
		FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator ToMapGameState()
	{
		FadeInLight(Instance.MainLight, 4);
		FadeInLight(Instance.MainSpotlight, 4);
		FadeInLight(Instance.MainLightAmbience, 4);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator ToMainMenu()
	{
		FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator ToEscapeMenu()
	{
		// The main lights dim to zero while the main-menu hologram comes up, and the animator
		// switches each dimmed light off once it reaches 0.
		FadeOutLight(Instance.MainLight, 4, 0);
		FadeOutLight(Instance.MainLightAmbience, 4, 0);
		FadeOutLight(Instance.MainSpotlight, 100);
		FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator ToGameOver()
	{
		// During cinematics the fades are slower, and the hologram waits half a second before it
		// begins to fade in.
		if (SimpleSmoothMouseLook.DoingCinematics)
		{
			FadeOutLight(Instance.MainLight, 1, 0);
			FadeOutLight(Instance.MainLightAmbience, 1, 0);
			FadeOutLight(Instance.MainSpotlight, 1);

			yield return new WaitForSeconds(0.5f);

			FadeInLight(Instance.MainMenuHologramLight, 1f);
		}
		else
		{
			FadeOutLight(Instance.MainLight, 4, 0);
			FadeOutLight(Instance.MainLightAmbience, 4, 0);
			FadeOutLight(Instance.MainSpotlight, 100);
			FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);
		}

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator ToGameWin()
	{
		// Dims to 20% of the current intensity at 0.2 units per second; from intensity 1, the
		// target is 0.2 and the 0.8 drop takes 4 s.
		FadeOutLight(Instance.MainLight, 0.2f, Instance.MainLight.intensity * 0.2f);
		FadeOutLight(Instance.MainLightAmbience, 0.2f, Instance.MainLightAmbience.intensity * 0.2f);
		FadeOutLight(Instance.MainSpotlight, 100);
		FadeInLight(Instance.MainMenuHologramLight, 1f);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator ToOptionsMenu()
	{
		FadeInLight(Instance.OptionsHologramLight, hologramLightSpeed);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	IEnumerator ToCharacterGenScreen()
	{
		FadeInLight(Instance.CharacterHologramLight, hologramLightSpeed);

		while (AreLightsAnimating())
		{
			yield return new WaitForSeconds(0.1f);
		}

		transitionComplete = true;
	}

	void FadeOutLight(Light light, float speed, float min = 0)
	{
		// Exact equality means a light already at the target starts no animation and is not
		// switched off here.
		if (light.intensity == min)
		{
			return;
		}

		targetLightIntensity[light] = min;
		lightAnimationSpeed[light] = speed;

		// An animator that is already running reads the new target and speed on its next frame, so
		// a fade can be redirected, even reversed, without a second coroutine.
		if (isLightAnimating[light])
		{
			return;
		}

		isLightAnimating[light] = true;
		StartCoroutine(LightAnimator(light));
	}

	void FadeInLight(Light light, float speed)
	{
		float originalIntensity = originalLightIntensities[light];
		// A light that is at its base intensity but disabled is still handled, so that it gets
		// switched back on.
		if (light.intensity == originalIntensity && light.enabled)
		{
			return;
		}

		targetLightIntensity[light] = originalLightIntensities[light];
		lightAnimationSpeed[light] = speed;

		if (isLightAnimating[light])
		{
			return;
		}

		// Enabling happens only when a new animator starts; a light that is already animating is
		// still enabled, since the animator disables a light only once it ends at 0.
		light.enabled = true;
		isLightAnimating[light] = true;
		StartCoroutine(LightAnimator(light));
	}

	/// <summary>
	/// Each frame, moves intensity toward the current target by deltaTime times speed, reading both
	/// values fresh. For example, from 1.5 toward 0 at speed 10 with 0.016 s frames, each step is
	/// 0.16, so it takes about 10 frames. The light is switched off only when it ends at exactly 0,
	/// and then its animating flag is cleared.
	/// </summary>
	IEnumerator LightAnimator(Light light)
	{
		while (true)
		{
			float intensity = light.intensity;
			float target = targetLightIntensity[light];

			if (intensity == target)
			{
				break;
			}

			float speed = lightAnimationSpeed[light];
			light.intensity = Mathf.MoveTowards(intensity, target, Time.deltaTime * speed);

			yield return null;
		}

		if (light.intensity == 0)
		{
			light.enabled = false;
		}

		isLightAnimating[light] = false;
	}

	IEnumerator ToMidMissionGameState()
	{
		// Outside the introduction, the three main lights fade back to their recorded intensities
		// at speed 4, and CameraManager is asked to undo its blur and saturation effect with a
		// value of 5.
		if (!MidMissionGameState.DoingIntroduction)
		{
			FadeInLight(Instance.MainLight, 4);
			FadeInLight(Instance.MainLightAmbience, 4);
			FadeInLight(Instance.MainSpotlight, 4);
			CameraManager.UndoBlurAndSaturationEffect(5);
			
			while (AreLightsAnimating())
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		else
		{
			// The introduction sequence drives intensities by hand rather than through
			// LightAnimator, so these lights never show as animating and AreLightsAnimating does
			// not wait for them.
			float mainLightIntensity = originalLightIntensities[Instance.MainLight];
			float mainSpotlightIntensity = originalLightIntensities[instance.MainSpotlight];

			Instance.MainLight.intensity = 0;
			Instance.MainSpotlight.intensity = 0;
			Instance.MainLightAmbience.intensity = 0;

			Instance.MainLight.enabled = true;
			Instance.MainSpotlight.enabled = true;
			Instance.MainLightAmbience.enabled = true;

			// The main light flickers through these fractions of its base intensity before
			// settling at full. With a base of 2, the targets are 0.9, 0.2, 1.7, 1.3 and then 2.
			float[] mainLightTargets = new float[] {
				mainLightIntensity * 0.45f,
				mainLightIntensity * 0.1f,
				mainLightIntensity * 0.85f,
				mainLightIntensity * 0.65f,
				mainLightIntensity,
			};
			float[] mainLightTargetSpeeds = new float[] {
				1.0f,
				2.0f,
				2.5f,
				1.0f,
				3.0f,
			};

			float lightTarget = mainLightTargets[0];
			float lightSpeed = mainLightTargetSpeeds[0];
			// Starts at 1 because the first target and speed are already loaded.
			int i = 1;

			float worldCamSaturation = 0;
			float worldCamBlur = 0;
			CameraManager.GetWorldCameraBlurAndSaturation(out worldCamBlur, out worldCamSaturation);

			while (true)
			{
				// Each speed is halved, so the first leg from 0 to 0.9 at 1.0 × 0.5 takes 1.8 s.
				Instance.MainLight.intensity = Mathf.MoveTowards(Instance.MainLight.intensity, lightTarget, lightSpeed * Time.deltaTime * 0.5f);
				Instance.MainSpotlight.intensity = Mathf.MoveTowards(Instance.MainSpotlight.intensity, mainSpotlightIntensity, 1f * Time.deltaTime * 0.5f);

				// Ambience follows the main light's fraction of its base intensity, and Lerp
				// clamps that fraction to the range 0 to 1. With the main light at 1.3 of 2,
				// ambience sits at 65% of its own base.
				Instance.MainLightAmbience.intensity = Mathf.Lerp(0, originalLightIntensities[Instance.MainLightAmbience], Instance.MainLight.intensity / mainLightIntensity);

				worldCamBlur = Mathf.MoveTowards(worldCamBlur, 0, 1f * Time.deltaTime);
				worldCamSaturation = Mathf.MoveTowards(worldCamSaturation, 1, 1f * Time.deltaTime);

				// The camera values keep easing while a popup is active but are not applied, so
				// the popup's own camera effect stays in place.
				if (!GameStateManager.IsGameStateActive<PopupGameState>())
				{
					CameraManager.SetWorldCameraBlurAndSaturation(worldCamBlur, worldCamSaturation);
				}

				// The next target is loaded only when the current one is reached exactly. The loop
				// ends only after the last target is reached and blur, saturation and the
				// spotlight have all arrived at their final values.
				if (Instance.MainLight.intensity == lightTarget)
				{
					if (i < mainLightTargets.Length)
					{
						lightTarget = mainLightTargets[i];
						lightSpeed = mainLightTargetSpeeds[i];
						i++;
					}
					else if (worldCamBlur == 0 && worldCamSaturation == 1 && Instance.MainSpotlight.intensity == mainSpotlightIntensity)
					{
						if (!GameStateManager.IsGameStateActive<PopupGameState>())
						{
							CameraManager.ToggleWorldCameraBlurAndSaturation(false);
						}
						break;
					}
				}

				yield return null;
			}
		}

		transitionComplete = true;
	}
}
