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

	#region The ship's screens: the library's market and cloning, the crew's equipment and the signals

	/// <summary>The library's comms lists: the market's items, the order, the dead crew.</summary>
	public static ContainerViewControl MarketList, OrderList, DeadCrewList;

	/// <summary>The equipment screen's list of the items for the selected slot, and its primary slot's button.</summary>
	public static ContainerViewControl EquipmentList;
	public static ChangeEquipmentSlotButton EquipmentSlotButton;

	/// <summary>The signals panel's dial.</summary>
	public static DialWorldControl SignalsDial;

	/// <summary>
	/// From the main menu, before the campaign: the library panel with the comms lists and buttons,
	/// the equipment screen's list, slot button and slot icons on the crew panel, and the signals
	/// panel's dial with its boost lights and direct signal buttons. Run a frame so they start, as the
	/// scene's objects have started by the time a campaign begins.
	/// </summary>
	public static void ShipScreens()
	{
		// A play session starts with the screens' data delegates new.
		SetStatic(typeof(WorldControlDataDelegate<LibraryWorldControl, LibraryDataDelegate>), "dataDelegate", null);
		SetStatic(typeof(WorldControlDataDelegate<CharacterBezelWorldControl, CharacterDataDelegate>), "dataDelegate", null);

		LibraryWorldControl library = SceneObject<LibraryWorldControl>(new GameObject("Library"), control =>
			SetField(control, "starMap", Child<ViewControl>(control.transform, "Star map")));
		MarketList = List(library, "commsItemsList");
		MarketList.gameObject.AddComponent<MarketListBox>();
		OrderList = List(library, "commsOrderedItemsList");
		OrderList.gameObject.AddComponent<MarketListBox>();
		Child<ViewControl>(library.transform, "Transmit order button").gameObject.AddComponent<TransmitOrderButton>();
		DeadCrewList = List(library, "commsDeadCharacterList");
		DeadCrewList.gameObject.AddComponent<DeadCharacterListBox>();
		Child<ViewControl>(library.transform, "Clone button").gameObject.AddComponent<InitiateCloneButton>();

		CharacterBezelWorldControl bezel = UnityEngine.Object.FindObjectsOfType<CharacterBezelWorldControl>()[0];
		EquipmentList = List(bezel, "equipViewAvailableEquipment");
		EquipmentList.gameObject.AddComponent<EquipViewAvailableItemsContainer>();
		SetField(bezel, "availableItemsContainer", EquipmentList);
		foreach (string slots in new[] { "shieldSlotsTexture", "techSlotsTexture", "sensorSlotsTexture", "weaponSlotsTexture" })
			SetField(bezel, slots, Child<TextureViewControl>(bezel.transform, slots));
		EquipmentSlotButton = Child<ViewControl>(bezel.transform, "Primary slot button").gameObject.AddComponent<ChangeEquipmentSlotButton>();
		SetField(EquipmentSlotButton, "slotType", ArtifactTemplateManager.EquipTypes.PRIMARY);

		// The panel's buttons and dials sound one blank clip each.
		foreach (string sounds in new[] { "worldButtonUpSounds", "worldButtonDownSounds", "worldDialSounds" })
			SetField(Singleton<UserInterfaceManager>.Instance, sounds, new[] { new AudioClip() });
		GameObject signals = new GameObject("Signals");
		GlitchManager.SignalTypes[] dialSignals = { GlitchManager.SignalTypes.Audio, GlitchManager.SignalTypes.Video, GlitchManager.SignalTypes.Data };
		LightWorldControl[] boostLights = new LightWorldControl[dialSignals.Length];
		for (int i = 0; i < dialSignals.Length; i++)
			boostLights[i] = Child<LightWorldControl>(signals.transform, dialSignals[i] + " boost light");
		SignalsDial = SceneObject<DialWorldControl>(Empty(signals.transform, "Signals dial"), dial =>
		{
			FieldInfo field = typeof(DialWorldControl).GetField("dialPositions", BindingFlags.Instance | BindingFlags.NonPublic);
			Array positions = Array.CreateInstance(field.FieldType.GetElementType(), 3);
			for (int i = 0; i < 3; i++)
				positions.SetValue(Activator.CreateInstance(field.FieldType.GetElementType(), true), i);
			field.SetValue(dial, positions);
			SetField(dial.gameObject.AddComponent<SignalsDialInteractionHandler>(), "boostLights", boostLights);
		});
		foreach (GlitchManager.SignalTypes signal in dialSignals)
		{
			DirectSignalsInteractionHandler direct = Empty(signals.transform, signal + " signal button").AddComponent<DirectSignalsInteractionHandler>();
			SetField(direct, "signalType", signal);
			SetField(direct, "signalsDial", SignalsDial);
			direct.gameObject.AddComponent<ButtonWorldControl>();
		}

		EngineLoop.RunFrame();
	}

	/// <summary>A left click of the mouse once the popup shown takes input (half a second on), which closes it.</summary>
	public static void ClosePopup()
	{
		float shown = Time.time;
		RunUntil(() => Time.time > shown + 0.6f, 10);
		Input.SetMouseButton(0, true);
		EngineLoop.RunFrame();
		Input.SetMouseButton(0, false);
		EngineLoop.RunFrame();
		Xunit.Assert.False(GameStateManager.IsGameStateActive<PopupGameState>());
	}

	/// <summary>A direct signal button of the signals panel.</summary>
	public static ButtonWorldControl DirectSignalButton(GlitchManager.SignalTypes signal)
	{
		return GameObject.Find("Signals/" + signal + " signal button").GetComponent<ButtonWorldControl>();
	}

	/// <summary>
	/// Moves the mouse over the list entry the test picks, as the player points at it, and with a
	/// click left clicks it: the list's handler takes the click.
	/// </summary>
	public static void Hover(ContainerViewControl list, Func<object, bool> entry, bool click = false)
	{
		foreach (KeyValuePair<ViewControl, object> label in list.ControlsToObjects)
		{
			if (entry(label.Value))
			{
				label.Key.ProcessOnMouseOver(Input.mousePosition);
				if (click)
					list.GetComponent<ViewControlInputHandler>().ProcessMouseDownInput(LeftClick);
				return;
			}
		}
		throw new InvalidOperationException("No entry of " + list.name + " is the one picked.");
	}

	static GameObject Empty(Transform parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent);
		return child;
	}

	/// <summary>A list on the panel whose entries are copies of a label template, fed by the panel's data.</summary>
	static ContainerViewControl List(WorldControl panel, string dataName)
	{
		ContainerViewControl list = Child<ContainerViewControl>(panel.transform, dataName);
		SetField(list, "highlight", Child<ViewControl>(list.transform, "Highlight"));
		LabelViewControl template = Child<LabelViewControl>(list.transform, "Entry");
		template.gameObject.AddComponent<TMPro.TextMeshPro>();
		template.gameObject.AddComponent<BoxCollider>();
		SetField(list, "templateLabelViewControl", template.gameObject);
		SetField(list, "dataProviderName", dataName);
		SetField(list, "worldControlDataProvider", panel);
		return list;
	}

	static void SetStatic(Type type, string name, object value)
	{
		type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
	}

	#endregion
}
