using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine's part for the tests: the host's first scene (Program.LoadFirstScene) and the scene
/// objects the game looks up and the scene file would hold, here bare GameObjects carrying the
/// components the code gets, each button carrying its handler as the scene assigns it.
/// </summary>
public static class FirstScene
{
	public static readonly UserInterfaceObject.MouseInputState LeftClick = new UserInterfaceObject.MouseInputState { LeftMouseButton = true };

	/// <summary>The state roots of the loaded scene, by state name.</summary>
	public static Dictionary<string, GameObject> Roots;

	/// <summary>
	/// Loads the first scene in a fresh data folder (or the given one) and runs frames until the
	/// main menu is active; returns what the start logged.
	/// </summary>
	public static string StartToMainMenu(string dataPath = null)
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath ?? Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")));
		EngineLoop.Reset();
		TextWriter consoleOut = Console.Out;
		TextWriter consoleError = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(log));
		Console.SetError(TextWriter.Synchronized(log));
		try
		{
			Roots = Program.LoadFirstScene();
			MainMenu(UserInterface<MainMenuGameState>());
			Stopwatch watch = Stopwatch.StartNew();
			while (!(GameStateManager.GetActiveGameState() is MainMenuGameState) && watch.Elapsed < TimeSpan.FromSeconds(60))
			{
				EngineLoop.RunFrame();
				Thread.Sleep(5);
			}
		}
		finally
		{
			Console.SetOut(consoleOut);
			Console.SetError(consoleError);
		}
		Assert.IsType<MainMenuGameState>(GameStateManager.GetActiveGameState());
		return log.ToString();
	}

	/// <summary>The "0. User Interface" node of a game state's root.</summary>
	public static Transform UserInterface<T>() where T : GameState
	{
		return Roots[typeof(T).Name].transform.Find("0. User Interface");
	}

	/// <summary>A left click on the first button carrying the handler.</summary>
	public static void Click<T>() where T : ViewControlInputHandler
	{
		UnityEngine.Object.FindObjectsOfType<T>()[0].ProcessMouseDownInput(LeftClick);
	}

	/// <summary>Runs frames while the world camera turns, as a player waits for it.</summary>
	public static void WhileTheCameraTurns()
	{
		for (int frame = 0; frame < 600 && CameraManager.IsWorldCameraRotating; frame++)
		{
			EngineLoop.RunFrame();
		}
	}

	// The main menu's holder with its news and update controls, and its buttons.
	static void MainMenu(Transform ui)
	{
		MainMenuUIHolder holder = ui.gameObject.AddComponent<MainMenuUIHolder>();
		Set(holder, "newsFrame", Child<FrameViewControl>(ui, "NewsFrame"));
		Set(holder, "newsTextLabel", Child<LabelViewControl>(ui, "NewsTextLabel"));
		Set(holder, "updateAvailableButton", Button(ui, "UpdateAvailableButton"));
		Button(ui, "ContinueButtonEnabled").gameObject.AddComponent<ContineGameMenuButton>();
		Button(ui, "ContinueButtonDisabled");
		Button(ui, "RosterButtonEnabled").gameObject.AddComponent<CrewRosterMenuButton>();
		Button(ui, "RosterButtonDisabled");
		Button(ui, "NewGameButton").gameObject.AddComponent<NewCampaignMenuButton>();
		Button(ui, "OptionsButton").gameObject.AddComponent<OptionsMenuButton>();
	}

	/// <summary>A button with the label and frame it looks up.</summary>
	public static ButtonViewControl Button(Transform parent, string name)
	{
		ButtonViewControl button = Child<ButtonViewControl>(parent, name);
		Child<LabelViewControl>(button.transform, "LabelViewControl");
		Child<FrameViewControl>(button.transform, "FrameViewControl");
		return button;
	}

	public static T Child<T>(Transform parent, string name) where T : Component
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent);
		return child.AddComponent<T>();
	}

	/// <summary>Sets a serialized field, as the scene file does.</summary>
	public static void Set(object target, string field, object value)
	{
		Type type = target.GetType();
		System.Reflection.FieldInfo info = null;
		for (; info == null && type != null; type = type.BaseType)
		{
			info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
		}
		info.SetValue(target, value);
	}
}
