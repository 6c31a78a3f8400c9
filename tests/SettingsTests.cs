using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The options screen from the main menu: its drop-downs change the settings, leaving the screen
/// saves them, and the next start loads them back.
/// </summary>
[EnginePart.NoExceptionLogged]
public class SettingsTests
{
	[Fact]
	public void DropDownsChangeTheSettingsLeavingSavesThemAndTheNextStartLoadsThem()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
		EnginePart.StartAtMainMenu(dataPath);
		DropDownButtonViewControl[] dropDowns = OptionsScreen();

		EnginePart.Click<OptionsMenuButton>();
		Assert.IsType<OptionsMenuGameState>(GameStateManager.GetActiveGameState());
		Choose(dropDowns[0], "MSAA 4x");
		Choose(dropDowns[1], "Disabled");
		Choose(dropDowns[2], "50%");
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

		// Opening the options again, the drop-downs show the saved values.
		dropDowns = OptionsScreen();
		EnginePart.Click<OptionsMenuButton>();
		EnginePart.RunGameTime(() => false, 2);
		Assert.Equal(new[] { "MSAA 4x", "Disabled", "50%" }, dropDowns.Select(dropDown => dropDown.SelectedOption));
		EngineLoop.Reset();
	}

	/// <summary>
	/// The options screen's scene objects: its world control beside the controls, the back button,
	/// and the anti-aliasing, bloom and volume drop-downs, each showing the saved value the world
	/// control hands it.
	/// </summary>
	static DropDownButtonViewControl[] OptionsScreen()
	{
		Transform ui = EnginePart.UserInterface<OptionsMenuGameState>();
		OptionsMenuWorldControl options = EnginePart.Child<OptionsMenuWorldControl>(ui, "OptionsMenuWorldControl");
		EnginePart.Button(ui, "BackButton").gameObject.AddComponent<OptionsMenuToMainMenuButton>();
		return new[]
		{
			DropDown<AntiAliasingDropDown>(ui, options, "optionsMenuAntiAliasingOnLoad", "Disabled", "MSAA 2x", "MSAA 4x", "MSAA 8x"),
			DropDown<BloomDropDown>(ui, options, "optionsMenuBloomOnLoad", "Enabled", "Disabled"),
			DropDown<VolumeDropDown>(ui, options, "optionsMenuMasterVolumeOnLoad", "100%", "50%", "0%"),
		};
	}

	/// <summary>A drop-down with its frames, its option label and highlight, and its handler.</summary>
	static DropDownButtonViewControl DropDown<T>(Transform parent, OptionsMenuWorldControl options, string savedValue, params string[] values) where T : ViewControlInputHandler
	{
		DropDownButtonViewControl dropDown = EnginePart.Child<DropDownButtonViewControl>(parent, typeof(T).Name);
		dropDown.CollisionType = ViewControl.CollisionTypes.InputOnly;
		EnginePart.SetField(dropDown, "options", values);
		EnginePart.SetField(dropDown, "buttonFrameViewControl", EnginePart.Frame(dropDown.transform, "Frame"));
		EnginePart.SetField(dropDown, "dropDownFrameViewControl", EnginePart.Frame(dropDown.transform, "Drop-down frame"));
		LabelViewControl label = EnginePart.Label(dropDown.transform, "Option");
		label.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		EnginePart.SetField(dropDown, "optionViewControl", label);
		TextureViewControl highlight = EnginePart.Child<TextureViewControl>(dropDown.transform, "Highlight");
		highlight.gameObject.AddComponent<MeshFilter>();
		highlight.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		EnginePart.SetField(dropDown, "highlightViewControl", highlight);
		EnginePart.SetField(dropDown, "defaultOptionDataProvider", savedValue);
		EnginePart.SetField(dropDown, "worldControlDataProvider", options);
		dropDown.gameObject.AddComponent<T>();
		return dropDown;
	}

	/// <summary>The drop-down clicked open, then the option clicked.</summary>
	static void Choose(DropDownButtonViewControl dropDown, string option)
	{
		EnginePart.Click(dropDown, stay: true);
		EnginePart.Click(dropDown.GetComponentsInChildren<LabelViewControl>().Last(label => label.Text == option));
	}
}
