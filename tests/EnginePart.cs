using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// The engine's part for the tests that play the game: the entity prefabs as bare objects carrying
/// the entity's components, handed to the engine's Resources; the first scene (the host's); the main
/// menu's holder and buttons, each button carrying its handler as the scene assigns it; the five
/// "Cards" objects; and the scene objects the states look up. Art stays blank.
/// Entry points: StartAtMainMenu (a fresh game at the main menu), then StartNewCampaign (the menu's
/// New Campaign click for a story), Click for a button's handler, and RunUntil to let frames run.
/// </summary>
public static class EnginePart
{
	static bool prefabsAdded;

	public static readonly UserInterfaceObject.MouseInputState LeftClick = new UserInterfaceObject.MouseInputState { LeftMouseButton = true };

	/// <summary>The state roots of the loaded scene, by state name.</summary>
	public static Dictionary<string, GameObject> Roots;

	/// <summary>
	/// A fresh scene in a fresh data folder (or the given one), the first scene loaded and run until
	/// the main menu shows. Returns what the start logged.
	/// </summary>
	public static string StartAtMainMenu(string dataPath = null)
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath ?? Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
		AddPrefabs();
		TextWriter consoleOut = Console.Out;
		TextWriter consoleError = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(log));
		Console.SetError(TextWriter.Synchronized(log));
		try
		{
			Roots = Program.LoadFirstScene();
			MainMenu(UserInterface<MainMenuGameState>());
			Scene();
			RunUntil(() => GameStateManager.GetActiveGameState() is MainMenuGameState, 60);
		}
		finally
		{
			Console.SetOut(consoleOut);
			Console.SetError(consoleError);
		}
		Xunit.Assert.IsType<MainMenuGameState>(GameStateManager.GetActiveGameState());
		return log.ToString();
	}

	static void Scene()
	{
		// The five crew cards, found by their tag and ordered by OrderID.
		for (int order = 0; order < 5; order++)
		{
			GameObject card = new GameObject("Card " + order);
			card.tag = "Cards";
			SceneObject<CardViewControl>(card, control => SetField(control, "orderID", order));
		}
		// The world controls and holders the universe and mid-mission states reach: the crew get the
		// default portrait (blank), and a new user's first help popup is an empty one.
		SceneObject<CharacterGenerationWorldControl>(new GameObject("Character Generation"), control => SetField(control, "defaultPortrait", new Texture2D(2, 2)));
		SceneObject<CharacterBezelWorldControl>(new GameObject("Character Bezel"));
		SceneObject<EquipmentCamera>(new GameObject("Equipment Camera"));
		SceneObject<PopupUIHolder>(GameObject.Find("PopupGameState/0. User Interface"), holder =>
		{
			FieldInfo field = typeof(PopupUIHolder).GetField("popupContainers", BindingFlags.Instance | BindingFlags.NonPublic);
			Array containers = Array.CreateInstance(field.FieldType.GetElementType(), 1);
			object help = Activator.CreateInstance(field.FieldType.GetElementType(), true);
			SetField(help, "Name", "QEHelp");
			SetField(help, "ViewControls", new ViewControl[0]);
			containers.SetValue(help, 0);
			field.SetValue(holder, containers);
		});
	}

	// The main menu's holder with its news and update controls, and its buttons.
	static void MainMenu(Transform ui)
	{
		MainMenuUIHolder holder = ui.gameObject.AddComponent<MainMenuUIHolder>();
		SetField(holder, "newsFrame", Child<FrameViewControl>(ui, "NewsFrame"));
		SetField(holder, "newsTextLabel", Child<LabelViewControl>(ui, "NewsTextLabel"));
		SetField(holder, "updateAvailableButton", Button(ui, "UpdateAvailableButton"));
		Button(ui, "ContinueButtonEnabled").gameObject.AddComponent<ContineGameMenuButton>();
		Button(ui, "ContinueButtonDisabled");
		Button(ui, "RosterButtonEnabled").gameObject.AddComponent<CrewRosterMenuButton>();
		Button(ui, "RosterButtonDisabled");
		Button(ui, "NewGameButton").gameObject.AddComponent<NewCampaignMenuButton>();
		Button(ui, "OptionsButton").gameObject.AddComponent<OptionsMenuButton>();
	}

	/// <summary>The "0. User Interface" node of a game state's root.</summary>
	public static Transform UserInterface<T>() where T : GameState
	{
		return Roots[typeof(T).Name].transform.Find("0. User Interface");
	}

	/// <summary>A left click on the first active button carrying the handler.</summary>
	public static void Click<T>() where T : ViewControlInputHandler
	{
		UnityEngine.Object.FindObjectsOfType<T>()[0].ProcessMouseDownInput(LeftClick);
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

	/// <summary>
	/// From the main menu: the story chosen in the debug switches, and the New Campaign button's click,
	/// which builds the universe and the campaign and goes on to MidMission.
	/// </summary>
	public static void StartNewCampaign(DebugManager.CampaignConfigs story)
	{
		Singleton<DebugManager>.Instance.MiscDebugOptions.CampaignConfig = story;
		Click<NewCampaignMenuButton>();
		EngineLoop.RunFrame();
	}

	/// <summary>Runs frames until the condition holds, at most that many seconds of real time.</summary>
	public static void RunUntil(Func<bool> done, int seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
		{
			EngineLoop.RunFrame();
			Thread.Sleep(5);
		}
	}

	/// <summary>The prefabs GetNewGameEntityForWorld loads ("Prefabs/" + name): the entity and its user interface object.</summary>
	static void AddPrefabs()
	{
		if (prefabsAdded)
			return;
		prefabsAdded = true;
		AddPrefab("Prefabs/DomainPrefab", typeof(DomainGameEntity));
		AddPrefab("Prefabs/SectorPrefab", typeof(SectorGameEntity));
		AddPrefab("Prefabs/LocationPrefab", typeof(LocationGameEntity), typeof(LocationUserInterfaceObject));
		AddPrefab("Prefabs/DeadnautAgentPrefab", typeof(DeadnautAgentGameEntity), typeof(DeadnautAgentUserInterfaceObject));
	}

	static void AddPrefab(string path, Type entity, Type userInterface = null)
	{
		GameObject prefab = new GameObject(Path.GetFileName(path));
		prefab.SetActive(false);
		Component entityComponent = prefab.AddComponent(entity);
		if (userInterface != null)
		{
			// A blank mesh and material for the user interface object's renderer.
			prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			prefab.AddComponent(userInterface);
		}
		else
			SetField(entityComponent, "noUserInterfaceObject", true);
		Resources.Add(path, prefab);
	}

	/// <summary>
	/// A scene object carrying the control, its object fields wired to bare child objects and its
	/// arrays empty, as a blank scene would wire them.
	/// </summary>
	static T SceneObject<T>(GameObject holder, Action<T> setup = null) where T : Component
	{
		holder.SetActive(false);
		T control = holder.AddComponent<T>();
		for (Type type = typeof(T); type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField))) || field.GetValue(control) != null)
					continue;
				if (field.FieldType.IsArray)
				{
					field.SetValue(control, Array.CreateInstance(field.FieldType.GetElementType(), 0));
				}
				else if (field.FieldType == typeof(GameObject))
				{
					GameObject child = new GameObject(field.Name);
					child.transform.SetParent(holder.transform);
					field.SetValue(control, child);
				}
			}
		}
		setup?.Invoke(control);
		holder.SetActive(true);
		return control;
	}

	/// <summary>A serialized field, set as the scene or prefab sets it.</summary>
	public static void SetField(object target, string name, object value)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				field.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}
}
