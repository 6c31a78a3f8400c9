using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The options screen from the main menu: its drop-down handlers change the settings, leaving the
/// screen saves them, and the next start loads them back.
/// </summary>
public class SettingsTests
{
	[Fact]
	public void DropDownsChangeTheSettingsLeavingSavesThemAndTheNextStartLoadsThem()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
		EnginePart.StartAtMainMenu(dataPath);
		Transform optionsUI = OptionsScreen();

		EnginePart.Click<OptionsMenuButton>();
		Assert.IsType<OptionsMenuGameState>(GameStateManager.GetActiveGameState());
		DropDown<AntiAliasingDropDown>(optionsUI, "MSAA 4x");
		DropDown<BloomDropDown>(optionsUI, "Disabled");
		DropDown<VolumeDropDown>(optionsUI, "50%");
		Assert.Equal(4, QualitySettings.antiAliasing);
		Assert.False(((MonoBehaviour)CameraManager.WorldCamera.GetComponent("FastBloom")).enabled);
		Assert.Equal(0.5f, OptionsMenuGameState.AudioSettings.MasterVolume);

		EnginePart.RunUntil(() => !CameraManager.IsWorldCameraRotating, 10);
		EnginePart.Click<OptionsMenuToMainMenuButton>();
		Assert.IsType<MainMenuGameState>(GameStateManager.GetActiveGameState());

		// The next start, in a folder holding only the saved settings file.
		string nextPath = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(nextPath);
		File.Copy(Path.Combine(dataPath, "PlayerPrefs.json"), Path.Combine(nextPath, "PlayerPrefs.json"));
		QualitySettings.antiAliasing = 0;
		EnginePart.StartAtMainMenu(nextPath);
		Assert.Equal(4, QualitySettings.antiAliasing);
		Assert.False(((MonoBehaviour)CameraManager.WorldCamera.GetComponent("FastBloom")).enabled);
		Assert.Equal(0.5f, OptionsMenuGameState.AudioSettings.MasterVolume);

		// Opening the options again, the drop-downs are handed the saved values.
		OptionsScreen();
		string antiAliasing = null, bloom = null, volume = null;
		OptionsMenuWorldControl.Instance.RegisterViewControlForData<string>("optionsMenuAntiAliasingOnLoad", x => antiAliasing = x);
		OptionsMenuWorldControl.Instance.RegisterViewControlForData<string>("optionsMenuBloomOnLoad", x => bloom = x);
		OptionsMenuWorldControl.Instance.RegisterViewControlForData<string>("optionsMenuMasterVolumeOnLoad", x => volume = x);
		EnginePart.Click<OptionsMenuButton>();
		for (int frame = 0; frame < 5; frame++)
		{
			EngineLoop.RunFrame();
		}
		Assert.Equal(("MSAA 4x", "Disabled", "50%"), (antiAliasing, bloom, volume));
		EngineLoop.Reset();
	}

	// The options screen's scene objects: its world control and the back button.
	static Transform OptionsScreen()
	{
		Transform ui = EnginePart.UserInterface<OptionsMenuGameState>();
		ui.gameObject.AddComponent<OptionsMenuWorldControl>();
		EnginePart.Button(ui, "BackButton").gameObject.AddComponent<OptionsMenuToMainMenuButton>();
		return ui;
	}

	// A drop-down whose option label shows the player's choice, then its handler's click.
	static void DropDown<T>(Transform parent, string option) where T : ViewControlInputHandler
	{
		DropDownButtonViewControl dropDown = EnginePart.Child<DropDownButtonViewControl>(parent, typeof(T).Name);
		LabelViewControl label = EnginePart.Child<LabelViewControl>(dropDown.transform, "Option");
		label.Text = option;
		EnginePart.SetField(dropDown, "optionViewControl", label);
		dropDown.gameObject.AddComponent<T>().ProcessMouseDownInput(EnginePart.LeftClick);
	}
}
