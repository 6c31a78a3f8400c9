using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

	/// <summary>The state roots of the loaded scene, by state name.</summary>
	public static Dictionary<string, GameObject> Roots;

	/// <summary>The crew roster screen of the loaded scene.</summary>
	public static RosterScene Roster;

	/// <summary>
	/// A fresh scene in a fresh data folder (or the given one), the first scene loaded and run until
	/// the main menu shows. Returns what the start logged.
	/// </summary>
	public static string StartAtMainMenu(string dataPath = null)
	{
		RestoreInitialStatics();
		SetStatic(typeof(WorldControlDataDelegate<CharacterGenerationWorldControl, CharacterGenerationDataDelegate>), "dataDelegate", null);
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath ?? Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
		AddPrefabs();
		string log = Logged(() =>
		{
			Roots = Program.LoadFirstScene();
			// The update check reads the stand-in update document on this machine.
			SetField(Singleton<Game>.Instance, "updateAddress", UpdateCheckTests.DocumentPath);
			MainMenu(UserInterface<MainMenuGameState>());
			Scene();
			MapScene();
			OrdersScene();
			RunUntil(() => GameStateManager.GetActiveGameState() is MainMenuGameState && !CameraManager.IsWorldCameraRotating, 60);
			// A player's first click comes after the menu's update button has flashed.
			RunGameTime(() => false, 0.5f);
		});
		Xunit.Assert.IsType<MainMenuGameState>(GameStateManager.GetActiveGameState());
		return log;
	}

	static void Scene()
	{
		// The crew roster screen, whose panel gives the crew their default portrait (blank), and the
		// world controls and holders the universe and mid-mission states reach; a new user's first help
		// popups (mid-mission's, the map's) are empty ones.
		Roster = new RosterScene();
		Roster.Build();
		CharacterBezelWorldControl bezel = SceneObject<CharacterBezelWorldControl>(new GameObject("Character Bezel"));
		// The crew panel's four attachment icons, quads whose renderers take the icons' tints.
		foreach (string slots in new[] { "shieldSlotsTexture", "techSlotsTexture", "sensorSlotsTexture", "weaponSlotsTexture" })
		{
			TextureViewControl icon = Child<TextureViewControl>(bezel.transform, slots);
			icon.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			SetField(bezel, slots, icon);
		}
		// The five crew cards on the crew panel, found by their tag and ordered by OrderID.
		for (int order = 0; order < 5; order++)
		{
			GameObject card = Empty(bezel.transform, "Card " + order);
			card.tag = "Cards";
			SceneObject<CardViewControl>(card, control =>
			{
				SetField(control, "orderID", order);
				control.CollisionType = ViewControl.CollisionTypes.InputOnly;
			});
		}
		SceneObject<EquipmentCamera>(new GameObject("Equipment Camera"));
		SceneObject<MFDWorldControl>(new GameObject("MFD"));
		SceneObject<SignalsDelegateWorldControl>(new GameObject("Signals Delegate"));
		SceneObject<StatsPanelWorldControl>(new GameObject("Stats Panel"));
		SceneObject<CampaignReportWorldControl>(new GameObject("Campaign Report"));
		// The escape menu's exit and abandon buttons.
		Button(UserInterface<EscapeMenuGameState>(), "EscapeMenuExitButton").gameObject.AddComponent<ExitGameMenuButton>();
		Button(UserInterface<EscapeMenuGameState>(), "EscapeMenuAbandonButton").gameObject.AddComponent<AbandonGameMenuButton>();
		// The game over screen's button back to the main menu.
		Button(UserInterface<GameOverGameState>(), "ReturnButton").gameObject.AddComponent<ReturnToMainMenuFromGameOver>();
		SceneObject<PopupUIHolder>(UserInterface<PopupGameState>().gameObject, holder =>
		{
			FieldInfo field = typeof(PopupUIHolder).GetField("popupContainers", BindingFlags.Instance | BindingFlags.NonPublic);
			string[] popups = { "QEHelp", "MapHelp" };
			Array containers = Array.CreateInstance(field.FieldType.GetElementType(), popups.Length);
			for (int i = 0; i < popups.Length; i++)
			{
				object help = Activator.CreateInstance(field.FieldType.GetElementType(), true);
				SetField(help, "Name", popups[i]);
				SetField(help, "ViewControls", new ViewControl[0]);
				containers.SetValue(help, i);
			}
			field.SetValue(holder, containers);
		});
	}

	// The main menu's holder with its news and update controls, and its buttons.
	static void MainMenu(Transform ui)
	{
		MainMenuUIHolder holder = ui.gameObject.AddComponent<MainMenuUIHolder>();
		SetField(holder, "newsFrame", Frame(ui, "NewsFrame"));
		SetField(holder, "newsTextLabel", Label(ui, "NewsTextLabel"));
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
		Click(UnityEngine.Object.FindObjectsOfType<T>()[0]);
	}

	/// <summary>
	/// A click on the control (or the control a handler stands beside) as the engine delivers it:
	/// the pointer over it, the button pressed in a frame and the control's mouse-over message in
	/// that frame, then the button let go and the pointer gone (or, with stay, still over it, as over
	/// a drop-down the pointer goes on to the options from); the control takes it if it takes input
	/// in the active state.
	/// </summary>
	public static void Click(Component control, int button = 0, bool stay = false)
	{
		UserInterfaceObject target = control.GetComponent<UserInterfaceObject>();
		Input.SetMouseButton(button, true);
		EngineLoop.RunFrame();
		target.ProcessOnMouseOver(Input.mousePosition);
		Input.SetMouseButton(button, false);
		EngineLoop.RunFrame();
		if (!stay)
			target.ProcessOnMouseExit();
	}

	/// <summary>A button with the label and frame it looks up.</summary>
	public static ButtonViewControl Button(Transform parent, string name)
	{
		ButtonViewControl button = Child<ButtonViewControl>(parent, name);
		// The engine sends mouse messages to objects with a collider.
		button.CollisionType = ViewControl.CollisionTypes.InputOnly;
		Label(button.transform, "LabelViewControl");
		Frame(button.transform, "FrameViewControl");
		return button;
	}

	/// <summary>A frame: its skinned quad and the right and bottom edges that size it.</summary>
	public static FrameViewControl Frame(Transform parent, string name)
	{
		FrameViewControl frame = Child<FrameViewControl>(parent, name);
		SkinnedMeshRenderer skin = frame.gameObject.AddComponent<SkinnedMeshRenderer>();
		skin.sharedMesh = Quad();
		skin.sharedMaterial = new Material((Shader)null);
		new GameObject("RightEdge").transform.SetParent(frame.transform);
		new GameObject("BottomEdge").transform.SetParent(frame.transform);
		return frame;
	}

	/// <summary>A label with the text mesh that draws it.</summary>
	public static LabelViewControl Label(Transform parent, string name)
	{
		LabelViewControl label = Child<LabelViewControl>(parent, name);
		label.gameObject.AddComponent<TMPro.TextMeshPro>();
		return label;
	}

	public static Mesh Quad()
	{
		Mesh quad = new Mesh();
		quad.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) };
		quad.triangles = new[] { 0, 1, 2, 2, 3, 0 };
		return quad;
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
	public static void RunUntil(Func<bool> done, int seconds = 30)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed > TimeSpan.FromSeconds(seconds))
				throw new TimeoutException("The game did not reach the awaited state.");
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
		AddMapPrefabs();
		AddOrderParts();
		AddRoomFloors();
	}

	static void AddPrefab(string path, Type entity, Type userInterface = null, Action<GameObject> setup = null)
	{
		GameObject prefab = new GameObject(Path.GetFileName(path));
		prefab.SetActive(false);
		Component entityComponent = prefab.AddComponent(entity);
		if (userInterface != null)
		{
			// A blank mesh and material for the user interface object's renderer.
			prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			Wire(prefab.AddComponent(userInterface));
			AddSoundEmitter(prefab);
		}
		else
			SetField(entityComponent, "noUserInterfaceObject", true);
		Wire(entityComponent);
		setup?.Invoke(prefab);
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
	/// The crew panel's inspect controls: the gauge between the physical and mental panel and the
	/// relationships panel, the dial between the history view (its text) and the skills view, and the
	/// bio switch.
	/// </summary>
	public static GaugeWorldControl PanelGauge;
	public static GameObject PhysicalMentalPanel, RelationshipsPanel, HistoryView, SkillsView;
	public static ScrollingTextViewControl HistoryText;
	public static DialWorldControl HistoryDial;
	public static ButtonWorldControl BioSwitch;

	/// <summary>The library's campaign and comms sections, the comms section's button and its market category drop-down.</summary>
	public static GameObject CampaignSection, CommsSection;
	public static ButtonWorldControl CommsSectionButton;
	public static DropDownButtonViewControl MarketCategories;

	/// <summary>The multi-function display's mission and sector panels, the sector panel's name label and its mode button.</summary>
	public static GameObject MissionPanel, SectorPanel;
	public static LabelViewControl SectorName;
	public static ButtonWorldControl SectorModeButton;

	/// <summary>
	/// From the main menu, before the campaign: the library panel with the comms lists and buttons,
	/// the equipment screen's list, slot button and slot icons on the crew panel, the signals panel's
	/// dial with its boost lights and direct signal buttons, the crew panel's inspect controls, the
	/// library's sections and the multi-function display's modes. Run a frame so they start, as the
	/// scene's objects have started by the time a campaign begins.
	/// </summary>
	public static void ShipScreens()
	{
		// A play session starts with the screens' data delegates new.
		SetStatic(typeof(WorldControlDataDelegate<LibraryWorldControl, LibraryDataDelegate>), "dataDelegate", null);
		SetStatic(typeof(WorldControlDataDelegate<CharacterBezelWorldControl, CharacterDataDelegate>), "dataDelegate", null);

		LibraryWorldControl library = UnityEngine.Object.FindObjectsOfType<LibraryWorldControl>()[0];
		MarketList = List(library, "commsItemsList");
		MarketList.gameObject.AddComponent<MarketListBox>();
		OrderList = List(library, "commsOrderedItemsList");
		OrderList.gameObject.AddComponent<MarketListBox>();
		Button(library.transform, "Transmit order button").gameObject.AddComponent<TransmitOrderButton>();
		DeadCrewList = List(library, "commsDeadCharacterList");
		DeadCrewList.gameObject.AddComponent<DeadCharacterListBox>();
		Button(library.transform, "Clone button").gameObject.AddComponent<InitiateCloneButton>();

		CharacterBezelWorldControl bezel = UnityEngine.Object.FindObjectsOfType<CharacterBezelWorldControl>()[0];
		EquipmentList = List(bezel, "equipViewAvailableEquipment");
		// The list sits in the frame of available items, which the map hides.
		EquipmentList.transform.SetParent(((GameObject)FieldValue(bezel, "availableItemsFrame")).transform);
		EquipmentList.gameObject.AddComponent<EquipViewAvailableItemsContainer>();
		SetField(bezel, "availableItemsContainer", EquipmentList);
		EquipmentSlotButton = Button(bezel.transform, "Primary slot button").gameObject.AddComponent<ChangeEquipmentSlotButton>();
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
			SetEntries(dial, "dialPositions", new object[0], new object[0], new object[0]);
			SetField(dial.gameObject.AddComponent<SignalsDialInteractionHandler>(), "boostLights", boostLights);
		});
		foreach (GlitchManager.SignalTypes signal in dialSignals)
		{
			DirectSignalsInteractionHandler direct = Empty(signals.transform, signal + " signal button").AddComponent<DirectSignalsInteractionHandler>();
			SetField(direct, "signalType", signal);
			SetField(direct, "signalsDial", SignalsDial);
			direct.gameObject.AddComponent<ButtonWorldControl>();
		}

		InspectControls(bezel);
		LibrarySections(library);
		MFDModes(UnityEngine.Object.FindObjectsOfType<MFDWorldControl>()[0]);
		EngineLoop.RunFrame();
	}

	/// <summary>
	/// The crew panel's inspect controls: the panel gauge with the two panels it swaps and the four
	/// places the switch moves them through, the history dial with the history (a scrolling text) and
	/// skills views, and the bio switch, a toggle.
	/// </summary>
	static void InspectControls(CharacterBezelWorldControl bezel)
	{
		PhysicalMentalPanel = Empty(bezel.transform, "Physical and mental panel");
		RelationshipsPanel = Empty(bezel.transform, "Relationships panel");
		RelationshipsPanel.SetActive(false);
		SetEntries(bezel, "panels",
			new object[] { "panelMode", CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental, "panelObject", PhysicalMentalPanel },
			new object[] { "panelMode", CharacterBezelWorldControl.CharacterPanelModes.Relationships, "panelObject", RelationshipsPanel });
		string[] places = { "frontPosition", "midPosition", "downPosition", "backPosition" };
		Vector3[] spots = { new Vector3(0f, 0f, 0f), new Vector3(0f, -0.1f, 0f), new Vector3(0f, -0.2f, 0f), new Vector3(0f, 0f, 0.1f) };
		for (int i = 0; i < places.Length; i++)
		{
			GameObject place = Empty(bezel.transform, places[i]);
			place.transform.localPosition = spots[i];
			SetField(bezel, places[i], place.transform);
		}
		PanelGauge = Child<GaugeWorldControl>(bezel.transform, "Panel gauge");
		PanelGauge.gameObject.AddComponent<BoxCollider>();
		PanelGauge.gameObject.AddComponent<CharacterPanelModeInteractionHandler>();

		HistoryDial = Child<DialWorldControl>(bezel.transform, "History dial");
		HistoryDial.gameObject.AddComponent<BoxCollider>();
		SetEntries(HistoryDial, "dialPositions", new object[] { "Name", "History" }, new object[] { "Name", "Skills", "Rotation", 90f });
		HistoryAndSkillsInteractionHandler history = HistoryDial.gameObject.AddComponent<HistoryAndSkillsInteractionHandler>();
		HistoryView = Empty(bezel.transform, "History");
		HistoryText = Child<ScrollingTextViewControl>(HistoryView.transform, "History text");
		SetField(HistoryText, "textControl", Label(HistoryText.transform, "Text"));
		SetField(HistoryText, "upArrow", Child<TextureViewControl>(HistoryText.transform, "Up arrow"));
		SetField(HistoryText, "downArrow", Child<TextureViewControl>(HistoryText.transform, "Down arrow"));
		SkillsView = Empty(bezel.transform, "Skills");
		SkillsView.SetActive(false);
		SetField(history, "historyViewControl", HistoryView.AddComponent<ViewControl>());
		SetField(history, "historyText", HistoryText);
		SetField(history, "skillsViewControl", SkillsView.AddComponent<ViewControl>());

		BioSwitch = Child<ButtonWorldControl>(bezel.transform, "Bio switch");
		SetField(BioSwitch, "buttonType", ButtonWorldControl.ButtonTypes.Toggle);
		BioSwitch.gameObject.AddComponent<BioSwitchInteractionHandler>();
	}

	/// <summary>
	/// The library's campaign section, shown first, and its comms section with the button that shows
	/// it and the market's category drop-down: a button frame, the frame the options drop into, the
	/// label showing the choice (which each option copies) and the highlight.
	/// </summary>
	static void LibrarySections(LibraryWorldControl library)
	{
		CampaignSection = Empty(library.transform, "Campaign section");
		CommsSection = Empty(library.transform, "Comms section");
		CommsSection.SetActive(false);
		SetEntries(library, "categoryPanels",
			new object[] { "category", LibraryWorldControl.Categories.Campaign, "panel", CampaignSection },
			new object[] { "category", LibraryWorldControl.Categories.Comms, "panel", CommsSection });
		CommsSectionButton = Child<ButtonWorldControl>(library.transform, "Comms button");
		SetField(CommsSectionButton.gameObject.AddComponent<LibraryButtonInteractionHandler>(), "category", LibraryWorldControl.Categories.Comms);

		MarketCategories = Child<DropDownButtonViewControl>(CommsSection.transform, "Market categories");
		MarketCategories.CollisionType = ViewControl.CollisionTypes.InputOnly;
		string[] categories = { "Suits", "Primary weapons", "Side arms", "Passive", "Stims" };
		SetField(MarketCategories, "options", categories);
		SetField(MarketCategories, "buttonFrameViewControl", Frame(MarketCategories.transform, "Button frame"));
		SetField(MarketCategories, "dropDownFrameViewControl", Frame(MarketCategories.transform, "Drop-down frame"));
		// The choice's text is a tenth of a unit high, and the options are spaced by its height.
		LabelViewControl choice = Label(MarketCategories.transform, "Choice");
		choice.GetComponent<TMPro.TextMeshPro>().fontSize = 1f;
		choice.Text = categories[0];
		choice.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		SetField(MarketCategories, "optionViewControl", choice);
		TextureViewControl highlight = Child<TextureViewControl>(MarketCategories.transform, "Highlight");
		highlight.gameObject.AddComponent<MeshFilter>();
		highlight.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		SetField(MarketCategories, "highlightViewControl", highlight);
		MarketCategories.gameObject.AddComponent<MarketCategoryDropDown>();
	}

	/// <summary>
	/// The multi-function display's mission and sector panels, the sector panel showing the sector's
	/// name, and their mode buttons, radio buttons of one group.
	/// </summary>
	static void MFDModes(MFDWorldControl display)
	{
		// A play session starts with the display's data delegate new.
		SetStatic(typeof(WorldControlDataDelegate<MFDWorldControl, MFDDataDelegate>), "dataDelegate", null);
		MissionPanel = Empty(display.transform, "Mission panel");
		SectorPanel = Empty(display.transform, "Sector panel");
		SectorName = Label(SectorPanel.transform, "Sector name");
		SetField(SectorName, "dataProviderName", "sectorName");
		SetField(SectorName, "worldControlDataProvider", display);
		SetEntries(display, "panels",
			new object[] { "mode", MFDWorldControl.MFDModes.Mission, "panel", MissionPanel },
			new object[] { "mode", MFDWorldControl.MFDModes.Sector, "panel", SectorPanel });
		MFDWorldControl.MFDModes[] modes = { MFDWorldControl.MFDModes.Mission, MFDWorldControl.MFDModes.Sector };
		ButtonWorldControl[] buttons = new ButtonWorldControl[modes.Length];
		for (int i = 0; i < modes.Length; i++)
		{
			buttons[i] = Child<ButtonWorldControl>(display.transform, modes[i] + " mode button");
			SetField(buttons[i], "buttonType", ButtonWorldControl.ButtonTypes.Radio);
			SetField(buttons[i], "buttonGroupName", "MFD modes");
			SetField(buttons[i], "buttonGroup", buttons);
			SetField(buttons[i].gameObject.AddComponent<MFDButtonInteractionHandler>(), "mfdMode", modes[i]);
		}
		SectorModeButton = buttons[1];
	}

	/// <summary>A serialized array of a control's entries, each entry's fields set from name and value pairs.</summary>
	static void SetEntries(Component control, string name, params object[][] entries)
	{
		FieldInfo field = control.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
		Array array = Array.CreateInstance(field.FieldType.GetElementType(), entries.Length);
		for (int i = 0; i < entries.Length; i++)
		{
			object entry = Activator.CreateInstance(field.FieldType.GetElementType(), true);
			for (int j = 0; j < entries[i].Length; j += 2)
				SetField(entry, (string)entries[i][j], entries[i][j + 1]);
			array.SetValue(entry, i);
		}
		field.SetValue(control, array);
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
				if (click)
					Click(label.Key);
				else
					label.Key.ProcessOnMouseOver(Input.mousePosition);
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

	/// <summary>A list on the panel (or under the parent) whose entries are copies of a label template, fed by the panel's data.</summary>
	static ContainerViewControl List(WorldControl panel, string dataName, Transform parent = null)
	{
		ContainerViewControl list = Child<ContainerViewControl>(parent ?? panel.transform, dataName);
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

	#region The crew roster screen

	/// <summary>
	/// The engine's part for the crew roster screen: the first scene (the host's) run to the main menu,
	/// and the screen's panels as bare GameObjects carrying the components the screen's code gets, with
	/// their serialized fields set as the scene sets them. Clicks go to the buttons' input handlers.
	/// </summary>
	public class RosterScene
	{
		/// <summary>The data name the phases' option lists ask the world control for.</summary>
		const string OptionsDataName = "charGenOptions";

		public CharacterGenerationWorldControl Panel;
		public CrewRosterMenuButton RosterMenuButton;
		public CharGenCreateNew CreateNew;
		public CharGenEditName EditName;
		public TextInputViewControl NameBox;
		public CharGenChangeGender ChangeGender;
		public CharGenChangeStat RaiseVigor;
		public CharGenNextPhaseButton NextPhase;
		public CharGenPreviousPhaseButton PreviousPhase;
		public CharGenImportPictureButton ImportPicture;
		public ContainerViewControl FileList;
		public FileBrowserImportButton ImportFile;
		public CharGenCropPictureButton Crop;
		public CharGenToMainMenuButton ToMainMenu;
		public CharGenDelete Delete;
		public readonly Dictionary<CharacterGenerationGameState.Phases, ContainerViewControl> OptionLists = new Dictionary<CharacterGenerationGameState.Phases, ContainerViewControl>();

		/// <summary>A fresh game at the main menu in the data folder the environment names: its roster screen.</summary>
		public static RosterScene Load()
		{
			StartAtMainMenu(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"));
			return Roster;
		}

		/// <summary>Enters the roster from the main menu, once the camera has turned.</summary>
		public void EnterRoster()
		{
			Click(RosterMenuButton);
			RunUntil(() => !CameraManager.IsWorldCameraRotating);
		}

		public void LeaveRoster()
		{
			RunUntil(() => !CameraManager.IsWorldCameraRotating);
			Click(ToMainMenu);
			RunUntil(() => !CameraManager.IsWorldCameraRotating);
		}

		/// <summary>Clicks the character's crew box, which makes it the current character.</summary>
		public void Select(CharacterGenerator character)
		{
			Click(Panel.GetComponentsInChildren<CrewBoxViewControl>().Single(box => box.LinkedCharacterGenerator == character));
		}

		/// <summary>Opens the file browser, picks the file from its list and imports it.</summary>
		public void ImportPortrait(string path)
		{
			Click(ImportPicture);
			Func<CharacterGenerationDataDelegate.FileObjectWrapper> entry = () => FileList.ControlsToObjects.Values
				.Cast<CharacterGenerationDataDelegate.FileObjectWrapper>().FirstOrDefault(file => file.AbsoluteFileAndPath == path);
			RunUntil(() => entry() != null);
			Hover(FileList, file => file == entry(), click: true);
			Click(ImportFile);
		}

		/// <summary>Clears the name box opened by a click on the name and types the text.</summary>
		public void TypeName(string text)
		{
			Click(EditName);
			Input.AddInputString(new string('\b', 32) + text + "\n");
			EngineLoop.RunFrame();
		}

		internal void Build()
		{
			GameObject root = new GameObject("Character generation panel");
			root.SetActive(false);
			Panel = root.AddComponent<CharacterGenerationWorldControl>();

			ViewControl windowView = Child<ViewControl>(root.transform, "Character generation window");
			ViewControl browserView = Child<ViewControl>(root.transform, "File browser window");
			GameObject window = windowView.gameObject;
			GameObject browser = browserView.gameObject;
			browser.SetActive(false);

			SetField(Panel, "characterGenWindow", windowView);
			SetField(Panel, "fileBrowserWindow", browserView);
			SetField(Panel, "blankFrame", Frame(window.transform, "Blank frame"));
			SetField(Panel, "portraitPreview", Portrait("Portrait preview", window));
			SetField(Panel, "defaultPortrait", new Texture2D(2, 2));
			SetField(Panel, "internalPortraits", new CharacterGenerationWorldControl.InternalCharacterPortrait[0]);
			SetField(Panel, "fadedForBlankSlate", new ViewControl[0]);
			SetField(Panel, "hiddenForBlankSlate", new ViewControl[0]);
			SetField(Panel, "stabilityButtons", new CharGenStabilityOption[0]);

			NextPhase = Button<CharGenNextPhaseButton>("Next phase", window);
			PreviousPhase = Button<CharGenPreviousPhaseButton>("Previous phase", window);
			Crop = Button<CharGenCropPictureButton>("Crop", window);
			SetField(Panel, "nextPhaseButton", NextPhase.GetComponent<ButtonViewControl>());
			SetField(Panel, "previousPhaseButton", PreviousPhase.GetComponent<ButtonViewControl>());
			SetField(Panel, "cropPortraitButton", Crop.GetComponent<ButtonViewControl>());

			CrewBoxContainerViewControl crewBoxes = Child<CrewBoxContainerViewControl>(window.transform, "Crew boxes");
			SetField(crewBoxes, "upButton", EnginePart.Button(crewBoxes.transform, "Up"));
			SetField(crewBoxes, "downButton", EnginePart.Button(crewBoxes.transform, "Down"));
			CrewBoxViewControl crewBox = Child<CrewBoxViewControl>(crewBoxes.transform, "Crew box");
			crewBox.CollisionType = ViewControl.CollisionTypes.InputOnly;
			SetField(crewBox, "portraitControl", Portrait("Portrait", crewBox.gameObject));
			SetField(crewBox, "nameControl", Label(crewBox.transform, "Name"));
			SetField(crewBox, "activeButton", EnginePart.Button(crewBox.transform, "Active"));
			SetField(crewBoxes, "crewBoxTemplateControl", crewBox);
			SetField(Panel, "crewBoxContainer", crewBoxes);

			List<CharacterGenerationWorldControl.PhaseUserInterface> phases = new List<CharacterGenerationWorldControl.PhaseUserInterface>();
			foreach (CharacterGenerationGameState.Phases phase in new[] { CharacterGenerationGameState.Phases.Birth, CharacterGenerationGameState.Phases.Childhood, CharacterGenerationGameState.Phases.YoungAdult, CharacterGenerationGameState.Phases.EarlyCareer })
			{
				CharacterGenerationWorldControl.PhaseUserInterface phaseInterface = new CharacterGenerationWorldControl.PhaseUserInterface();
				ViewControl panel = Child<ViewControl>(window.transform, phase + " panel");
				ContainerViewControl options = List(Panel, OptionsDataName, panel.transform);
				options.gameObject.AddComponent<CharacterGenerationChildhoodOptions>();
				OptionLists.Add(phase, options);
				SetField(phaseInterface, "phase", phase);
				SetField(phaseInterface, "phaseFrame", Child<ViewControl>(window.transform, phase + " frame"));
				SetField(phaseInterface, "phasePanel", panel);
				SetField(phaseInterface, "optionContainer", options);
				phases.Add(phaseInterface);
			}
			SetField(Panel, "phases", phases.ToArray());

			CreateNew = Button<CharGenCreateNew>("Create new", window);
			EditName = Button<CharGenEditName>("Name", window);
			NameBox = Child<TextInputViewControl>(EditName.transform, "Name box");
			NameBox.gameObject.AddComponent<TMPro.TextMeshPro>();
			NameBox.gameObject.SetActive(false);
			SetField(EditName, "textInputControl", NameBox);
			ChangeGender = Button<CharGenChangeGender>("Gender", window);
			RaiseVigor = Button<CharGenChangeStat>("Raise vigor", window);
			SetField(RaiseVigor, "stat", CharacterGenerationGameState.Stats.Vigor);
			ImportPicture = Button<CharGenImportPictureButton>("Import picture", window);
			ToMainMenu = Button<CharGenToMainMenuButton>("Main menu", window);
			Delete = Button<CharGenDelete>("Delete", window);

			FileList = List(Panel, "charGenFiles", browser.transform);
			FileList.gameObject.AddComponent<FileBrowserListBox>();
			ImportFile = Button<FileBrowserImportButton>("Import", browser);
			foreach (ViewControlInputHandler windowSwitch in new ViewControlInputHandler[] { ImportPicture, ImportFile })
			{
				SetField(windowSwitch, "fileBrowserWindow", browserView);
				SetField(windowSwitch, "charGenWindow", windowView);
			}

			RosterMenuButton = UserInterface<MainMenuGameState>().Find("RosterButtonEnabled").GetComponent<CrewRosterMenuButton>();

			root.SetActive(true);
		}

		/// <summary>A button with its label and its input handler.</summary>
		T Button<T>(string name, GameObject parent) where T : ViewControlInputHandler
		{
			return EnginePart.Button(parent.transform, name).gameObject.AddComponent<T>();
		}

		PortraitViewControl Portrait(string name, GameObject parent)
		{
			PortraitViewControl portrait = Child<PortraitViewControl>(parent.transform, name);
			portrait.BaseQuadMesh = Quad();
			// The scene keeps the portrait's own quad, which the control builds in the editor too.
			SetField(portrait, "portraitMesh", UnityEngine.Object.Instantiate(portrait.BaseQuadMesh));
			SetField(portrait, "originalVerticies", portrait.BaseQuadMesh.vertices);
			SetField(portrait, "basePortraitMaterial", new Material((Shader)null));
			return portrait;
		}
	}

	#endregion

	#region A new process: the game's statics as they were before any test ran

	static readonly List<(FieldInfo field, object value, object[] items)> initialStatics = new List<(FieldInfo, object, object[])>();

	/// <summary>
	/// Each game in the engine starts in a new process (or a domain reload): the game's static fields
	/// hold their first values and its static collections and caches (keyed by the templates of the
	/// load before) their first contents, and no location is loaded. Recorded when the test assembly
	/// loads, before any test runs.
	/// </summary>
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void RecordInitialStatics()
	{
		foreach (Type type in typeof(GameState).Assembly.GetTypes())
		{
			if (type.ContainsGenericParameters || type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
				continue;
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsLiteral)
					continue;
				object value = field.GetValue(null);
				bool collection = value is System.Collections.IEnumerable && !(value is string) && (value is Array || value.GetType().GetMethod("Clear", Type.EmptyTypes) != null);
				initialStatics.Add((field, value, collection ? ((System.Collections.IEnumerable)value).Cast<object>().ToArray() : null));
			}
		}
	}

	/// <summary>The game's static fields set back to their first values, their collections to their first contents.</summary>
	internal static void RestoreInitialStatics()
	{
		foreach ((FieldInfo field, object value, object[] items) in initialStatics)
		{
			if (!field.IsInitOnly)
				field.SetValue(null, value);
			if (items == null)
				continue;
			if (value is Array array)
			{
				Array.Copy(items, array, items.Length);
				continue;
			}
			value.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(value, null);
			if (value is System.Collections.IDictionary dictionary)
			{
				foreach (object entry in items)
					dictionary.Add(entry.GetType().GetProperty("Key").GetValue(entry), entry.GetType().GetProperty("Value").GetValue(entry));
				continue;
			}
			// A stack enumerates from its top: pushed back from its bottom.
			MethodInfo add = value.GetType().GetMethod("Add") ?? value.GetType().GetMethod("Enqueue") ?? value.GetType().GetMethod("Push");
			foreach (object item in add.Name == "Push" ? items.Reverse() : items)
				add.Invoke(value, new[] { item });
		}
	}

	#endregion

	#region The map: the transitions' scene objects, the map's prefabs and the mission entry point

	/// <summary>
	/// A fresh game on to the first mission of a new campaign for the story: the New Campaign click,
	/// the help popup closed, the introduction's jump and the scan, the deploy button's click and the
	/// deployment, which loads the mission (MapGameState.PrepareNextMission), and the map's help popup
	/// closed. Returns in MapGameState with the crew deployed in the hatch room, and gives what the
	/// game logged from the New Campaign click on.
	/// </summary>
	public static string StartMission(DebugManager.CampaignConfigs story)
	{
		StartAtMainMenu();
		return Logged(() =>
		{
			StartNewCampaign(story);
			ClosePopup();
			Deploy();
		});
	}

	/// <summary>
	/// What the game writes to the console, both streams under one lock: the template loader's
	/// worker writes while the frames run.
	/// </summary>
	static readonly StringWriter log = new StringWriter();
	static readonly TextWriter capture = TextWriter.Synchronized(log);

	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void CaptureConsole()
	{
		Console.SetOut(capture);
		Console.SetError(capture);
	}

	/// <summary>What the game logs while the steps run.</summary>
	public static string Logged(System.Action steps)
	{
		int start;
		lock (capture)
			start = log.GetStringBuilder().Length;
		steps();
		lock (capture)
			return log.ToString().Substring(start);
	}

	/// <summary>
	/// A test that plays the game fails when the game logged an exception while it ran: the engine's
	/// loop logs an exception thrown in a frame and goes on.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class NoExceptionLoggedAttribute : Xunit.Sdk.BeforeAfterTestAttribute
	{
		public override void Before(MethodInfo test)
		{
			lock (capture)
				log.GetStringBuilder().Clear();
		}

		public override void After(MethodInfo test)
		{
			string text;
			lock (capture)
				text = log.ToString();
			int at = text.IndexOf("Exception: ");
			if (at >= 0)
				throw new Xunit.Sdk.XunitException("The game logged an exception:\n" + text.Substring(at, Math.Min(3000, text.Length - at)));
		}
	}

	/// <summary>
	/// At the ship's screens with the jump under way: the jump and the scan run, then the deploy
	/// button's click and the deployment load the mission; the map's help popup, if it shows, is closed.
	/// </summary>
	public static void Deploy()
	{
		RunGameTime(() => TransitionManager.AtDestination && !TransitionManager.PerformingScan, 120);
		Click<DeployDeadnautsButton>();
		RunGameTime(() => !TransitionManager.DoingDeployment, 60);
		ClosePopup();
		Xunit.Assert.True(GameStateManager.IsGameStateActive<MapGameState>() && LocationGameEntity.IsLocationLoaded, "The mission is not loaded");
	}

	/// <summary>The mission's enemies and sentinels taken off the map.</summary>
	public static void DeleteEnemies()
	{
		foreach (GameEntity entity in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Cast<GameEntity>().Concat(EntityManager.GetEntitiesOfType<SentinelGameEntity>()).ToList())
			entity.Delete();
	}

	/// <summary>The crew members' flaws taken out of their backstories.</summary>
	public static void ClearFlaws(IEnumerable<AgentGameModel> crew)
	{
		foreach (List<BackstoryOption> options in crew.SelectMany(member => member.BackstoryOptions.Values))
			options.RemoveAll(option => option is BackstoryFlaw);
	}

	/// <summary>A popup showing is closed as a player does, with a key once its guard time is over.</summary>
	public static void ClosePopup()
	{
		if (!GameStateManager.IsGameStateActive<PopupGameState>())
			return;
		RunGameTime(() => false, 1);
		PressKey(KeyCode.Space);
	}

	/// <summary>A key pressed for one frame.</summary>
	public static void PressKey(KeyCode key)
	{
		Input.SetKey(key, true);
		EngineLoop.RunFrame(0.1f);
		Input.SetKey(key, false);
		EngineLoop.RunFrame(0.1f);
	}

	/// <summary>Frames of a tenth of a second run until the condition holds, at most that many seconds of game time.</summary>
	public static void RunGameTime(Func<bool> done, float seconds)
	{
		for (float time = 0; time < seconds && !done(); time += 0.1f)
			EngineLoop.RunFrame(0.1f);
	}

	/// <summary>
	/// The scene objects of the jump, scan, deployment and extraction: the porthole's label, the star
	/// field and the two jump fields.
	/// </summary>
	static void MapScene()
	{
		SceneObject<TransitionManager>(new GameObject("TransitionManager"), manager =>
		{
			LabelViewControl porthole = Child<LabelViewControl>(manager.transform, "Porthole Label");
			porthole.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			SetField(manager, "portholeLabelViewControl", porthole);
			SetField(manager, "starParticleSystem", Child<ParticleSystem>(manager.transform, "Stars"));
			SetField(manager, "jumpParticleSystems", new[] { Child<ParticleSystem>(manager.transform, "Jump Tunnel"), Child<ParticleSystem>(manager.transform, "Jump Field") });
		});
		// The library's star map, with the waypoint template and the plot course button.
		SceneObject<LibraryWorldControl>(new GameObject("Library"), library =>
		{
			SetField(library, "starMap", Child<ViewControl>(library.transform, "Star Map"));
			((GameObject)FieldValue(library, "waypointTemplate")).SetActive(false);
			SetField(library, "plotCourseButton", Button(library.transform, "PlotCourseButton").gameObject.AddComponent<PlotCourseButton>().gameObject);
		});
		// The map tags' template, which every tag is cloned from, with the box it is clicked on; it
		// is attached to nothing.
		SceneObject<TagViewControl>(new GameObject("TagViewControl"), tag =>
		{
			tag.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			tag.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			tag.gameObject.AddComponent<BoxCollider>();
			Wire(tag);
			SetField(tag, "attachedGameObject", null);
		});
		// The anchor the floating texts and markers are placed against, and the interface's sounds.
		SceneObject<UserInterfaceManager>(new GameObject("UserInterfaceManager"), manager => Wire(manager));
		// The deploy and extract buttons on the multi-function display's panel.
		Transform display = UnityEngine.Object.FindObjectsOfType<MFDWorldControl>()[0].transform;
		Button(display, "DeployButton").gameObject.AddComponent<DeployDeadnautsButton>();
		Button(display, "ExtractButton").gameObject.AddComponent<ExtractDeadnautsButton>();
	}

	/// <summary>
	/// The prefabs the mission's load takes: the partitions Resources.LoadAll finds by their "WxH"
	/// names, and the map's entities GetNewGameEntityForWorld loads, each with its user interface
	/// object and its serialized fields wired to blank art.
	/// </summary>
	static void AddMapPrefabs()
	{
		AddPrefab("Prefabs/Partitions/Corridor", typeof(PartitionGameEntity), typeof(PartitionUserInterfaceObject), prefab =>
		{
			SetField(prefab.GetComponent<PartitionGameEntity>(), "isCorridor", true);
			prefab.AddComponent<BoxCollider>();
		});
		foreach (string size in new[] { "5x5", "7x5", "9x9" })
			AddPrefab("Prefabs/Partitions/Room " + size, typeof(PartitionGameEntity), typeof(PartitionUserInterfaceObject));
		AddPrefab("Prefabs/DoorPrefab", typeof(DoorGameEntity), typeof(DoorUserInterfaceObject), prefab =>
		{
			// Each hatch model carries its collider and its own user interface object.
			DoorUserInterfaceObject door = prefab.GetComponent<DoorUserInterfaceObject>();
			foreach (string hatch in new[] { "leftHatch", "rightHatch" })
			{
				GameObject model = Model(door, hatch);
				model.AddComponent<BoxCollider>();
				model.AddComponent<DoorHatchUserInterfaceObject>();
			}
		});
		AddPrefab("Prefabs/ArtifactPrefab", typeof(ArtifactGameEntity), typeof(ArtifactUserInterfaceObject));
		AddPrefab("Prefabs/HatchArtifactPrefab", typeof(ArtifactGameEntity), typeof(ArtifactUserInterfaceObject),
			prefab => SetField(prefab.GetComponent<ArtifactUserInterfaceObject>(), "isHatch", true));
		AddPrefab("Prefabs/PowerControllerPrefab", typeof(PowerControllerGameEntity), typeof(PowerControllerUserInterfaceObject));
		AddPrefab("Prefabs/AlienAgentPrefab", typeof(AlienAgentGameEntity), typeof(AlienAgentUserInterfaceObject));
		AddPrefab("Prefabs/EnemyAgentPrefab", typeof(EnemyAgentGameEntity), typeof(EnemyAgentUserInterfaceObject),
			prefab => SetField(prefab.GetComponent<EnemyAgentUserInterfaceObject>(), "enemyTypeTextures", Enum.GetValues(typeof(AgentTemplate.Morphologies)).Cast<object>().Select(type => new Texture2D(2, 2)).ToArray()));
		AddPrefab("Prefabs/EnemySpawnerPrefab", typeof(EnemySpawnerGameEntity));
		AddPrefab("Prefabs/SentinelPrefab", typeof(SentinelGameEntity), typeof(SentinelUserInterfaceObject), prefab =>
		{
			Model(prefab.GetComponent<SentinelUserInterfaceObject>(), "sentinelTurret");
			Model(prefab.GetComponent<SentinelUserInterfaceObject>(), "sentinelBase");
		});
		AddPrefab("Prefabs/WallPrefab", typeof(WallGameEntity), typeof(WallUserInterfaceObject));
		AddPrefab("Prefabs/NetworkNodePrefab", typeof(NetworkNodeGameEntity), typeof(NetworkNodeUserInterfaceObject));
		AddPrefab("Prefabs/PowerNodePrefab", typeof(PowerNodeGameEntity), typeof(PowerNodeUserInterfaceObject));
		AddPrefab("Prefabs/NetworkNodeConnectorPrefab", typeof(NetworkNodeConnectorGameEntity), typeof(NodeConnectorUserInterfaceObject));
		AddPrefab("Prefabs/PowerNodeConnectorPrefab", typeof(PowerNodeConnectorGameEntity), typeof(NodeConnectorUserInterfaceObject));
		AddPrefab("Prefabs/WatcherPrefab", typeof(WatcherGameEntity), typeof(WatcherUserInterfaceObject), prefab =>
		{
			// The watcher's model is skinned.
			UnityEngine.Object.DestroyImmediate(prefab.GetComponent<MeshRenderer>());
			SkinnedMeshRenderer model = prefab.AddComponent<SkinnedMeshRenderer>();
			model.sharedMesh = new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 0, 2, 3 } };
			model.sharedMaterial = new Material((Shader)null);
		});
		AddPrefab("Prefabs/PortalPrefab", typeof(PortalGameEntity), typeof(PortalUserInterfaceObject));
		AddPrefab("Prefabs/MysteriousArtifactPrefab", typeof(MysteriousArtifactGameEntity), typeof(MysteriousArtifactUserInterfaceObject));
	}

	/// <summary>A serialized field's value.</summary>
	static object FieldValue(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	/// <summary>The child object a serialized field holds, made a model: a blank mesh and material.</summary>
	static GameObject Model(Component owner, string field)
	{
		GameObject model = (GameObject)FieldValue(owner, field);
		model.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		model.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		return model;
	}

	/// <summary>The sound emitter with a silent effect for each sound the game plays by name.</summary>
	static void AddSoundEmitter(GameObject prefab)
	{
		string[] names = { "Alert", "CloseDoor", "Destroy", "FireBallisticsGun", "FireBallisticsScatterGun", "FireBeamGun", "FireMelee", "HackConsole",
			"HorrorTeleport", "NoPower", "OpenDoor", "PowerDown", "PowerUp", "Repair", "Spawn", "Tracking", "creak", "explode",
			"Critter", "Horror", "Zombie", "Ghost", "Super" };
		SoundEmitter emitter = prefab.AddComponent<SoundEmitter>();
		SetField(emitter, "attachedSoundEffects", names.Select(name =>
		{
			SoundEmitter.SoundEffect effect = new SoundEmitter.SoundEffect();
			SetField(effect, "name", name);
			SetField(effect, "sounds", new AudioClip[0]);
			return effect;
		}).ToArray());
	}

	/// <summary>
	/// The component's serialized fields a prefab wires: objects, transforms and components to bare
	/// children, meshes blank quads, materials, textures and sounds blank, arrays empty.
	/// </summary>
	static void Wire(Component component)
	{
		for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null)
					continue;
				Type fieldType = field.FieldType;
				object value = null;
				if (fieldType.IsArray)
					value = Array.CreateInstance(fieldType.GetElementType(), 0);
				else if (fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract))
				{
					GameObject child = new GameObject(field.Name);
					child.transform.SetParent(component.transform);
					value = fieldType == typeof(GameObject) ? child : fieldType == typeof(Transform) ? child.transform : (object)child.AddComponent(fieldType);
				}
				else if (fieldType == typeof(Mesh))
					value = new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 0, 2, 3 } };
				else if (fieldType == typeof(Material))
					value = new Material((Shader)null);
				else if (fieldType == typeof(Texture2D))
					value = new Texture2D(2, 2);
				else if (fieldType == typeof(AudioClip))
					value = new AudioClip();
				if (value != null)
					field.SetValue(component, value);
			}
		}
	}

	#endregion

	#region Orders on the map: the agents' hit spheres, things seen and tagged, the map's cursor, equipping and tags

	/// <summary>
	/// Each agent prefab carries the sphere its hits are checked against, half a grid cell across;
	/// the things the crew come upon poll their visibility, so they are seen and tagged, and the
	/// portal shows its particles when seen.
	/// </summary>
	static void AddOrderParts()
	{
		foreach (string agent in new[] { "DeadnautAgentPrefab", "EnemyAgentPrefab", "AlienAgentPrefab" })
			((GameObject)Resources.Load("Prefabs/" + agent)).AddComponent<SphereCollider>().radius = 0.1f;
		((GameObject)Resources.Load("Prefabs/PortalPrefab")).AddComponent<ParticleSystem>();
		foreach (string seen in new[] { "ArtifactPrefab", "HatchArtifactPrefab", "DoorPrefab", "PowerControllerPrefab", "EnemyAgentPrefab", "SentinelPrefab", "PortalPrefab", "MysteriousArtifactPrefab" })
			SetField(((GameObject)Resources.Load("Prefabs/" + seen)).GetComponent<UserInterfaceObject>(), "enableVisibilityUpdates", true);
	}

	/// <summary>
	/// The map's cursor, which the interaction modes take their target point from, and the blank
	/// sound of an order the crew cannot receive.
	/// </summary>
	static void OrdersScene()
	{
		SceneObject<GameEntityInteractionsRenderer>(new GameObject("GameEntityInteractionsRenderer"), renderer => Wire(renderer));
		SetField(UnityEngine.Object.FindObjectsOfType<UserInterfaceManager>()[0], "failedCommsEffects", new[] { new AudioClip() });
	}

	/// <summary>
	/// On the ship's screens (ShipScreens): the crew member's card clicked, the slot's button on the
	/// crew panel clicked and right clicked to empty it, and the item picked from the list.
	/// </summary>
	public static void Equip(CardViewControl card, ArtifactTemplateManager.EquipTypes slot, ArtifactGameModel item)
	{
		Click(card);
		CharacterBezelWorldControl bezel = UnityEngine.Object.FindObjectsOfType<CharacterBezelWorldControl>()[0];
		Transform found = bezel.transform.Find(slot + " slot button");
		ChangeEquipmentSlotButton button = found != null ? found.GetComponent<ChangeEquipmentSlotButton>() : Button(bezel.transform, slot + " slot button").gameObject.AddComponent<ChangeEquipmentSlotButton>();
		SetField(button, "slotType", slot);
		Click(button);
		Click(button, 1);
		RunGameTime(() => false, 0.5f);
		Hover(EquipmentList, entry => entry == item, click: true);
	}

	/// <summary>
	/// The tag on the object, or the option of its tag with the text, left clicked with the pointer
	/// over it, where it is drawn at the object.
	/// </summary>
	public static void ClickTag(GameObject tagged, string text = null)
	{
		TagViewControl tag = UnityEngine.Object.FindObjectsOfType<TagViewControl>().First(x => x.AttachedGameObject == tagged && (text == null || x.Text == text));
		PointAt(tagged.transform.position);
		Click(tag);
	}

	/// <summary>The pointer moved over a point of the map, as the game camera shows it.</summary>
	public static void PointAt(Vector3 position)
	{
		Input.mousePosition = CameraManager.Camera.WorldToScreenPoint(position);
	}

	#endregion

	#region A new player's first mission: the rooms' floors, clicks on the map and on controls, the stim and overlay buttons

	/// <summary>
	/// Each room prefab carries the collider of its floor, its cells 0.2 units across, its long
	/// side along z as the map lays rooms out; the corridor's collider is its floor, one cell wide,
	/// and a door's hatches are half a cell wide: the pointer's ray meets the floor of a room
	/// beyond a door, and the room takes the clicks over it.
	/// </summary>
	static void AddRoomFloors()
	{
		((GameObject)Resources.Load("Prefabs/Partitions/Corridor")).GetComponent<BoxCollider>().size = new Vector3(0.2f, 0.01f, 0.2f);
		foreach (BoxCollider hatch in ((GameObject)Resources.Load("Prefabs/DoorPrefab")).GetComponentsInChildren<BoxCollider>(true))
			hatch.size = new Vector3(0.1f, 0.2f, 0.1f);
		foreach (string size in new[] { "5x5", "7x5", "9x9" })
		{
			int[] cells = size.Split('x').Select(int.Parse).OrderBy(x => x).ToArray();
			BoxCollider floor = ((GameObject)Resources.Load("Prefabs/Partitions/Room " + size)).AddComponent<BoxCollider>();
			floor.size = new Vector3(cells[0] * 0.2f, 0.01f, cells[1] * 0.2f);
		}
	}

	/// <summary>
	/// The pointer moved over a point of the map's floor and the mouse button (0 left, 1 right, 2
	/// middle) pressed there for a frame: the map and whatever the pointer's ray meets take it.
	/// </summary>
	public static void ClickAt(Vector3 position, int button)
	{
		PointAt(new Vector3(position.x, 0f, position.z));
		EngineLoop.RunFrame(0.1f);
		Input.SetMouseButton(button, true);
		EngineLoop.RunFrame(0.1f);
		Input.SetMouseButton(button, false);
		EngineLoop.RunFrame(0.1f);
	}

	/// <summary>
	/// The cabin moved away from the map: the ship's screens (ShipScreens), the crew panel, the display and the
	/// world camera, and the user interface camera with the anchor the tags are drawn against. The
	/// blank scene has them all at the world's origin, where the hatch room lies, so the pointer's
	/// rays over the map would meet their controls and tags first.
	/// </summary>
	public static void CabinAwayFromMap()
	{
		Vector3 cabin = new Vector3(1000f, -1000f, 1000f);
		foreach (string screen in new[] { "/Library", "/Signals", "/Character Bezel", "/MFD" })
			GameObject.Find(screen).transform.position = cabin;
		CameraManager.WorldCamera.transform.position = cabin;
		CameraManager.UserInterfaceCamera.transform.position -= cabin;
		UserInterfaceManager.UserInterfaceAnchor.transform.position -= cabin;
	}

	/// <summary>The stim slot's button on the crew panel's mission frame, as the scene has it.</summary>
	public static ViewControl StimSlotButton(int slot)
	{
		CharacterBezelWorldControl bezel = UnityEngine.Object.FindObjectsOfType<CharacterBezelWorldControl>()[0];
		ViewControl button = Child<ViewControl>(((GameObject)FieldValue(bezel, "equipItemFrameOnMission")).transform, "STIM slot button " + slot);
		button.transform.localPosition = Vector3.zero;
		button.gameObject.AddComponent<BoxCollider>();
		ChangeEquipmentSlotButton handler = button.gameObject.AddComponent<ChangeEquipmentSlotButton>();
		SetField(handler, "slotType", ArtifactTemplateManager.EquipTypes.STIM);
		SetField(handler, "slotNumber", slot);
		EngineLoop.RunFrame(0.1f);
		return button;
	}

	/// <summary>An overlay's toggle button on the map's panel, as the scene has it, sounding a blank clip.</summary>
	public static ButtonWorldControl OverlayButton(OverlaysInteractionHandler.Overlays overlay)
	{
		foreach (string sounds in new[] { "worldButtonUpSounds", "worldButtonDownSounds" })
			SetField(Singleton<UserInterfaceManager>.Instance, sounds, new[] { new AudioClip() });
		GameObject holder = Empty(new GameObject("Overlay buttons").transform, overlay + " overlay button");
		SetField(holder.AddComponent<OverlaysInteractionHandler>(), "overlayMode", overlay);
		ButtonWorldControl button = holder.AddComponent<ButtonWorldControl>();
		SetField(button, "buttonType", ButtonWorldControl.ButtonTypes.Toggle);
		EngineLoop.RunFrame(0.1f);
		return button;
	}

	#endregion
}
