/*
 * Runs the options menu state and holds two static groups that keep audio and video choices in
 * PlayerPrefs. Volumes are kept as floats from 0 to 1 and saved as whole percentages. Video
 * setters apply a value to Screen, QualitySettings, Application or a camera effect and then record
 * it; most getters read the stored value and fall back to the live engine value. Each LoadSettings
 * feeds every stored value back through its setter, which is how saved choices take effect at
 * startup. Leaving the menu writes PlayerPrefs to disk.
 */
using UnityEngine;
using System.Linq;

public class OptionsMenuGameState : GameState
{
	public static class AudioSettings
	{
		/// <summary>
		/// Volumes stay at 1 until LoadSettings or a setter runs.
		/// </summary>
		static float masterVolume = 1f;
		static float soundEffectVolume = 1f;
		static float musicVolume = 1f;

		public static void LoadSettings()
		{
			// Stored as integer percentages, so 75 loads as 0.75 and a missing key gives 100,
			// which is 1.
			masterVolume = PlayerPrefs.GetInt("Volume.Master", 100) / 100f;
			soundEffectVolume = PlayerPrefs.GetInt("Volume.SoundEffects", 100) / 100f;
			musicVolume = PlayerPrefs.GetInt("Volume.Music", 100) / 100f;
		}

		public static float MasterVolume
		{
			get { return masterVolume; }
			set
			{
				// Clamped, then floored on save: 1.5 becomes 1 and is stored as 100, while 0.756
				// stays 0.756 in memory but is saved as 75 and reloads as 0.75.
				masterVolume = Mathf.Clamp01(value);
				PlayerPrefs.SetInt("Volume.Master", Mathf.FloorToInt(masterVolume * 100));
			}
		}

		public static float SoundEffectVolume
		{
			get { return soundEffectVolume; }
			set
			{
				soundEffectVolume = Mathf.Clamp01(value);
				PlayerPrefs.SetInt("Volume.SoundEffects", Mathf.FloorToInt(soundEffectVolume * 100));
			}
		}

		public static float MusicVolume
		{
			get { return musicVolume; }
			set
			{
				musicVolume = Mathf.Clamp01(value);
				PlayerPrefs.SetInt("Volume.Music", Mathf.FloorToInt(musicVolume * 100));
			}
		}
	}

	public static class VideoSettings
	{
		/// <summary>
		/// The values are masterTextureLimit mip offsets, so High (0) is full-resolution textures
		/// and Low (2) is quarter size.
		/// </summary>
		public enum TextureQualityLevels { Low = 2, Medium = 1, High = 0 }
		/// <summary>
		/// Values are MSAA sample counts and are passed straight to QualitySettings.antiAliasing.
		/// </summary>
		public enum AntiAliasingModes { Disabled = 0, MSAA2x = 2, MSAA4x = 4, MSAA8x = 8 }

		/// <summary>
		/// Each setter saves the value it is given, so loading rewrites the same keys with what
		/// they already hold.
		/// </summary>
		public static void LoadSettings()
		{
			Resolution newResolution = GetResolution();
			SetResolution(newResolution.width, newResolution.height);
			SetAntiAliasingMode(GetAntiAliasingMode());
			bool windowed = GetDisplayMode();
			SetDisplayMode(windowed);
			int syncCount;
			int queueCount;
			GetVerticalSync(out syncCount, out queueCount);
			// Only on or off survives: any stored count above 0 becomes a vSyncCount of 1.
			SetVerticalSync(syncCount > 0, queueCount);
			SetFramerateLimit(GetFramerateLimit());
			SetTextureQuality(GetTextureQuality());
			SetShadowQuality(GetShadowQuality());
			SetBloomEffect(GetBloomEffect());
			SetSSAOEffect(GetSSAOEffect());
			SetVignetteEffect(GetVignettingEffect());
		}

		public static void SetResolution(int width, int height)
		{
			// Screen.SetResolution runs only when the size changes and keeps the current
			// full-screen flag; the prefs are written either way.
			if (Screen.width != width || Screen.height != height) {
				Screen.SetResolution(width, height, Screen.fullScreen);
			}

			// We use Player Prefs to cache the selected resolution because the Unity Screen class only stores what the resolution is set to currently, and not what it was previous set to exiting the game.
			PlayerPrefs.SetInt("Resolution.Width", width);
			PlayerPrefs.SetInt("Resolution.Height", height);
		}

		public static Resolution GetResolution()
		{
			Resolution result = new Resolution();
			Resolution screenResolution = GetHighestResolution();
			// When no resolution is stored, the highest listed resolution is used.
			result.width = PlayerPrefs.GetInt("Resolution.Width", screenResolution.width);
			result.height = PlayerPrefs.GetInt("Resolution.Height", screenResolution.height);
			return result;
		}

		public static string[] GetAvailableResolutions()
		{
			using (PooledList<string> resolutionStrings = new PooledList<string>(Screen.resolutions.Length)) {
				bool manualInclusionI = false;
				for (int i = 0; i < Screen.resolutions.Length; i++) {
					Resolution resolution = Screen.resolutions[i];
					resolutionStrings.Add(string.Format("{0} x {1}", resolution.width, resolution.height));
					// The extra entry goes right after the first resolution with width 1280, and
					// only once. For example, 1024x768, 1280x720, 1280x1024 becomes 1024x768,
					// 1280x720, 1280x768, 1280x1024.
					if (!manualInclusionI && resolution.width == 1280) {
						resolutionStrings.Add("1280 x 768"); // Manually add a recommended resolution in between the 720 and 1024 res
						manualInclusionI = true;
					}
				}

				return resolutionStrings.ToArray();
			}
		}

		public static Resolution GetHighestResolution()
		{
			Resolution result = new Resolution();
			result.width = Screen.width;
			result.height = Screen.height;
			Resolution[] resolutions = Screen.resolutions;
			// Takes the last listed resolution as the highest; with an empty list the current
			// screen size is returned.
			if (resolutions.Length > 0) {
				result.width = resolutions.Last().width;
				result.height = resolutions.Last().height;
			}
			return result;
		}

		public static void SetAntiAliasingMode(AntiAliasingModes aaMode)
		{
			QualitySettings.antiAliasing = (int)aaMode;
			PlayerPrefs.SetInt("QualitySettings.antiAliasing", (int)aaMode);
		}

		public static AntiAliasingModes GetAntiAliasingMode()
		{
			return (AntiAliasingModes)PlayerPrefs.GetInt("QualitySettings.antiAliasing", QualitySettings.antiAliasing);
		}

		public static void SetDisplayMode(bool windowed)
		{
			// fullScreen is assigned only when it differs from the requested mode.
			if ((Screen.fullScreen && windowed) || (!Screen.fullScreen && !windowed)) {
				Screen.fullScreen = !windowed;
			}

			PlayerPrefs.SetInt("Windowed", windowed ? 1 : 0);
		}

		public static bool GetDisplayMode()
		{
			return PlayerPrefs.GetInt("Windowed", 0) == 1;
		}

		public static void SetVerticalSync(bool enabled, int frameQueue)
		{
			// Enabling always sets vSyncCount to 1 whatever count was stored; disabling also sets
			// the frame queue to 0.
			if (enabled) {
				QualitySettings.vSyncCount = 1;
				QualitySettings.maxQueuedFrames = frameQueue;
			} else {
				QualitySettings.vSyncCount = 0;
				QualitySettings.maxQueuedFrames = 0;
			}

			// Saves the values read back from QualitySettings after they were assigned, not the
			// arguments.
			PlayerPrefs.SetInt("QualitySettings.vSyncCount", QualitySettings.vSyncCount);
			PlayerPrefs.SetInt("QualitySettings.maxQueuedFrames", QualitySettings.maxQueuedFrames);
		}

		public static void GetVerticalSync(out int vSyncCount, out int maxQueuedFrames)
		{
			vSyncCount = PlayerPrefs.GetInt("QualitySettings.vSyncCount", QualitySettings.vSyncCount);
			maxQueuedFrames = PlayerPrefs.GetInt("QualitySettings.maxQueuedFrames", QualitySettings.maxQueuedFrames);
		}

		public static void SetFramerateLimit(int limit)
		{
			Application.targetFrameRate = limit;
			// Saves the value read back from Application after assignment.
			PlayerPrefs.SetInt("Application.targetFrameRate", Application.targetFrameRate);
		}

		public static int GetFramerateLimit()
		{
			return PlayerPrefs.GetInt("Application.targetFrameRate", Application.targetFrameRate);
		}

		public static void SetTextureQuality(TextureQualityLevels level)
		{
			QualitySettings.masterTextureLimit = (int)level;
			PlayerPrefs.SetInt("QualitySettings.masterTextureLimit", QualitySettings.masterTextureLimit);
		}

		public static TextureQualityLevels GetTextureQuality()
		{
			return (TextureQualityLevels)PlayerPrefs.GetInt("QualitySettings.masterTextureLimit", QualitySettings.masterTextureLimit);
		}

		public static void SetShadowQuality(LightingManager.ShadowQualityLevels level)
		{
			LightingManager.SetShadowQuality(level);
			PlayerPrefs.SetInt("LightingManager.SetShadowQuality", (int)level);
		}

		public static LightingManager.ShadowQualityLevels GetShadowQuality()
		{
			return (LightingManager.ShadowQualityLevels)PlayerPrefs.GetInt("LightingManager.SetShadowQuality", (int)LightingManager.GetShadowQuality());
		}

		public static void SetBloomEffect(bool enabled)
		{
			// Bloom and vignette are found on the world camera by component name string, SSAO by
			// its type.
			MonoBehaviour bloom = CameraManager.WorldCamera.GetComponent("FastBloom") as MonoBehaviour;
			bloom.enabled = enabled;
			PlayerPrefs.SetInt("Bloom", enabled ? 1 : 0);
		}

		public static bool GetBloomEffect()
		{
			// With no stored key, bloom and vignette default to on and SSAO to off.
			return PlayerPrefs.GetInt("Bloom", 1) == 1 ? true : false;
		}

		public static void SetSSAOEffect(bool enabled)
		{
			SSAOPro ssao = CameraManager.WorldCamera.GetComponent<SSAOPro>();
			ssao.enabled = enabled;
			PlayerPrefs.SetInt("SSAO", enabled ? 1 : 0);
		}

		public static bool GetSSAOEffect()
		{
			return PlayerPrefs.GetInt("SSAO", 0) == 1 ? true : false;
		}

		public static void SetVignetteEffect(bool enabled)
		{
			MonoBehaviour vignette = CameraManager.WorldCamera.GetComponent("Vignetting") as MonoBehaviour;
			vignette.enabled = enabled;
			PlayerPrefs.SetInt("Vignette", enabled ? 1 : 0);
		}

		public static bool GetVignettingEffect()
		{
			return PlayerPrefs.GetInt("Vignette", 1) == 1 ? true : false;
		}
	}

	/// <summary>
	/// Static, so the logo noise effect plays only the first time the options menu opens in a
	/// session.
	/// </summary>
	static bool gameLogoActivitySet = false;

	public override void OnPostGameStateActivation()
	{
		// Dirty find all Game Logo Tags and play Effect if it exists
		if (!gameLogoActivitySet) {
			gameLogoActivitySet = true;
			GameObject[] logos = GameObject.FindGameObjectsWithTag("GameLogo");
			for (int i = 0; i < logos.Length; i++) {
				UserInterfaceObject objCtrl = logos[i].GetComponent<UserInterfaceObject>();
				objCtrl.PlayUISpecialEffect(new NoiseUISpecialEffect(), false);
			}
		}

		// Deactivation turns the view left by the same 0.55, so entering and leaving the menu
		// cancel out.
		CameraManager.Commands.TurnWorldViewRight(0.55f);
		LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(OptionsMenuGameState));
	}

	public override void OnPostGameStateDeactivation()
	{
		SaveSettings();

		CameraManager.Commands.TurnWorldViewLeft(0.55f);
	}

	public override void OnInput()
	{
		// Escape is ignored while the world camera is still turning, so leaving cannot start
		// before the entry turn has finished.
		if (Input.GetKeyDown(KeyCode.Escape) && !CameraManager.IsWorldCameraRotating) {
			GameStateManager.BackUpGameState();
		}
	}

	public static void SaveSettings()
	{
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Applies video settings, then audio, from the stored values.
	/// </summary>
	public static void LoadSettings()
	{
		VideoSettings.LoadSettings();
		AudioSettings.LoadSettings();
	}
}
