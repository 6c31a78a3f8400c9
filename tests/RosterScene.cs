using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// The engine's part for the crew roster screen: the first scene (the host's) run to the main menu,
/// and the screen's panels as bare GameObjects carrying the components the screen's code gets, with
/// their serialized fields set as the scene sets them. Clicks go to the buttons' input handlers.
/// </summary>
public class RosterScene
{
	/// <summary>The data name the phases' option lists ask the world control for.</summary>
	const string OptionsDataName = "charGenOptions";

	static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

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
	public readonly Dictionary<CharacterGenerationGameState.Phases, ContainerViewControl> OptionLists = new Dictionary<CharacterGenerationGameState.Phases, ContainerViewControl>();

	/// <summary>
	/// A fresh scene with the screen, run until the main menu shows. A play session starts with the
	/// scripts' statics new, so the screen's static state of an earlier scene in this process is
	/// set back first.
	/// </summary>
	public static RosterScene Load()
	{
		EngineLoop.Reset();
		SetStatic(typeof(CrewBoxContainerViewControl), "instance", null);
		SetStatic(typeof(CrewBoxContainerViewControl), "initialised", false);
		SetStatic(typeof(WorldControlDataDelegate<CharacterGenerationWorldControl, CharacterGenerationDataDelegate>), "dataDelegate", null);
		((Dictionary<CharacterGenerationGameState.Phases, BackstoryOption[]>)GetStatic(typeof(CharacterGenerationGameState), "allPhaseOptions")).Clear();

		Program.LoadFirstScene();
		RosterScene scene = new RosterScene();
		scene.Build();
		RunUntil(() => GameStateManager.GetActiveGameState() is MainMenuGameState && !CameraManager.IsWorldCameraRotating);
		return scene;
	}

	/// <summary>
	/// A left click on the handler's control. The click comes from the engine's mouse message, so an
	/// exception is logged and the frame goes on.
	/// </summary>
	public static void Click(ViewControlInputHandler handler)
	{
		try
		{
			handler.ProcessMouseDownInput(new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		RunFrames(2);
	}

	/// <summary>Moves the mouse over the list entry holding the item, as the player picks it.</summary>
	public static void Hover(ContainerViewControl list, object item)
	{
		ViewControl label = list.ControlsToObjects.First(pair => pair.Value == item).Key;
		label.ProcessOnMouseOver(Input.mousePosition);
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
		CrewBoxViewControl crewBox = Panel.GetComponentsInChildren<CrewBoxViewControl>().Single(box => box.LinkedCharacterGenerator == character);
		CharacterGenerationWorldControl.CrewBoxContainer.OnViewControlMouseButtonDown(new UserInterfaceObject.MouseInputState { LeftMouseButton = true }, crewBox);
		RunFrames(2);
	}

	/// <summary>Opens the file browser, picks the file from its list and imports it.</summary>
	public void ImportPortrait(string path)
	{
		Click(ImportPicture);
		Func<CharacterGenerationDataDelegate.FileObjectWrapper> entry = () => FileList.ControlsToObjects.Values
			.Cast<CharacterGenerationDataDelegate.FileObjectWrapper>().FirstOrDefault(file => file.AbsoluteFileAndPath == path);
		RunUntil(() => entry() != null);
		Hover(FileList, entry());
		Click(FileList.GetComponent<FileBrowserListBox>());
		Click(ImportFile);
	}

	/// <summary>Clears the name box opened by a click on the name and types the text.</summary>
	public void TypeName(string text)
	{
		Click(EditName);
		Input.AddInputString(new string('\b', 32) + text + "\n");
		RunFrames(2);
	}

	public static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineLoop.RunFrame();
		}
	}

	/// <summary>Runs frames until the condition holds; the update timers tick with the game clock.</summary>
	public static void RunUntil(Func<bool> condition)
	{
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.Elapsed > Timeout)
			{
				throw new TimeoutException("The scene did not reach the awaited state.");
			}
			EngineLoop.RunFrame();
			Thread.Sleep(1);
		}
		RunFrames(10);
	}

	void Build()
	{
		GameObject root = new GameObject("Character generation panel");
		root.SetActive(false);
		Panel = root.AddComponent<CharacterGenerationWorldControl>();

		ViewControl windowView = Add<ViewControl>("Character generation window", root);
		ViewControl browserView = Add<ViewControl>("File browser window", root);
		GameObject window = windowView.gameObject;
		GameObject browser = browserView.gameObject;
		browser.SetActive(false);

		Set(Panel, "characterGenWindow", windowView);
		Set(Panel, "fileBrowserWindow", browserView);
		Set(Panel, "blankFrame", Frame("Blank frame", window));
		Set(Panel, "portraitPreview", Portrait("Portrait preview", window));
		Set(Panel, "defaultPortrait", new Texture2D(2, 2));
		Set(Panel, "internalPortraits", new CharacterGenerationWorldControl.InternalCharacterPortrait[0]);
		Set(Panel, "fadedForBlankSlate", new ViewControl[0]);
		Set(Panel, "hiddenForBlankSlate", new ViewControl[0]);
		Set(Panel, "stabilityButtons", new CharGenStabilityOption[0]);

		NextPhase = Button<CharGenNextPhaseButton>("Next phase", window);
		PreviousPhase = Button<CharGenPreviousPhaseButton>("Previous phase", window);
		Crop = Button<CharGenCropPictureButton>("Crop", window);
		Set(Panel, "nextPhaseButton", NextPhase.GetComponent<ButtonViewControl>());
		Set(Panel, "previousPhaseButton", PreviousPhase.GetComponent<ButtonViewControl>());
		Set(Panel, "cropPortraitButton", Crop.GetComponent<ButtonViewControl>());

		CrewBoxContainerViewControl crewBoxes = Add<CrewBoxContainerViewControl>("Crew boxes", window);
		Set(crewBoxes, "upButton", Button("Up", crewBoxes.gameObject));
		Set(crewBoxes, "downButton", Button("Down", crewBoxes.gameObject));
		CrewBoxViewControl crewBox = Add<CrewBoxViewControl>("Crew box", crewBoxes.gameObject);
		Set(crewBox, "portraitControl", Portrait("Portrait", crewBox.gameObject));
		Set(crewBox, "nameControl", Label("Name", crewBox.gameObject));
		Set(crewBox, "activeButton", Button("Active", crewBox.gameObject));
		Set(crewBoxes, "crewBoxTemplateControl", crewBox);
		Set(Panel, "crewBoxContainer", crewBoxes);

		List<CharacterGenerationWorldControl.PhaseUserInterface> phases = new List<CharacterGenerationWorldControl.PhaseUserInterface>();
		foreach (CharacterGenerationGameState.Phases phase in new[] { CharacterGenerationGameState.Phases.Birth, CharacterGenerationGameState.Phases.Childhood, CharacterGenerationGameState.Phases.YoungAdult, CharacterGenerationGameState.Phases.EarlyCareer })
		{
			CharacterGenerationWorldControl.PhaseUserInterface phaseInterface = new CharacterGenerationWorldControl.PhaseUserInterface();
			ViewControl panel = Add<ViewControl>(phase + " panel", window);
			ContainerViewControl options = List(phase + " options", panel.gameObject, OptionsDataName);
			options.gameObject.AddComponent<CharacterGenerationChildhoodOptions>();
			OptionLists.Add(phase, options);
			Set(phaseInterface, "phase", phase);
			Set(phaseInterface, "phaseFrame", Add<ViewControl>(phase + " frame", window));
			Set(phaseInterface, "phasePanel", panel);
			Set(phaseInterface, "optionContainer", options);
			phases.Add(phaseInterface);
		}
		Set(Panel, "phases", phases.ToArray());

		CreateNew = Button<CharGenCreateNew>("Create new", window);
		EditName = Button<CharGenEditName>("Name", window);
		NameBox = Add<TextInputViewControl>("Name box", EditName.gameObject);
		NameBox.gameObject.AddComponent<TMPro.TextMeshPro>();
		NameBox.gameObject.SetActive(false);
		Set(EditName, "textInputControl", NameBox);
		ChangeGender = Button<CharGenChangeGender>("Gender", window);
		RaiseVigor = Button<CharGenChangeStat>("Raise vigor", window);
		Set(RaiseVigor, "stat", CharacterGenerationGameState.Stats.Vigor);
		ImportPicture = Button<CharGenImportPictureButton>("Import picture", window);
		ToMainMenu = Button<CharGenToMainMenuButton>("Main menu", window);

		FileList = List("Files", browser, "charGenFiles");
		FileList.gameObject.AddComponent<FileBrowserListBox>();
		ImportFile = Button<FileBrowserImportButton>("Import", browser);
		foreach (ViewControlInputHandler windowSwitch in new ViewControlInputHandler[] { ImportPicture, ImportFile })
		{
			Set(windowSwitch, "fileBrowserWindow", browserView);
			Set(windowSwitch, "charGenWindow", windowView);
		}

		// The main menu's roster entry sits on the main menu's own panel.
		RosterMenuButton = Button<CrewRosterMenuButton>("Crew roster", new GameObject("Main menu panel"));

		root.SetActive(true);
	}

	/// <summary>A list whose entries are copies of a label template, fed by the panel's data.</summary>
	ContainerViewControl List(string name, GameObject parent, string dataName)
	{
		ContainerViewControl list = Add<ContainerViewControl>(name, parent);
		Set(list, "highlight", Add<ViewControl>("Highlight", list.gameObject));
		LabelViewControl template = Label("Entry", list.gameObject);
		template.gameObject.AddComponent<BoxCollider>();
		Set(list, "templateLabelViewControl", template.gameObject);
		Set(list, "dataProviderName", dataName);
		Set(list, "worldControlDataProvider", Panel);
		return list;
	}

	/// <summary>A button with its label and its input handler.</summary>
	T Button<T>(string name, GameObject parent) where T : ViewControlInputHandler
	{
		return Button(name, parent).gameObject.AddComponent<T>();
	}

	ButtonViewControl Button(string name, GameObject parent)
	{
		ButtonViewControl button = Add<ButtonViewControl>(name, parent);
		Label("LabelViewControl", button.gameObject);
		Frame("FrameViewControl", button.gameObject);
		return button;
	}

	/// <summary>A frame: its skinned quad and the right and bottom edges that size it.</summary>
	FrameViewControl Frame(string name, GameObject parent)
	{
		FrameViewControl frame = Add<FrameViewControl>(name, parent);
		SkinnedMeshRenderer skin = frame.gameObject.AddComponent<SkinnedMeshRenderer>();
		skin.sharedMesh = Quad();
		skin.sharedMaterial = new Material((Shader)null);
		new GameObject("RightEdge").transform.SetParent(frame.transform);
		new GameObject("BottomEdge").transform.SetParent(frame.transform);
		return frame;
	}

	LabelViewControl Label(string name, GameObject parent)
	{
		LabelViewControl label = Add<LabelViewControl>(name, parent);
		label.gameObject.AddComponent<TMPro.TextMeshPro>();
		return label;
	}

	PortraitViewControl Portrait(string name, GameObject parent)
	{
		PortraitViewControl portrait = Add<PortraitViewControl>(name, parent);
		portrait.BaseQuadMesh = Quad();
		// The scene keeps the portrait's own quad, which the control builds in the editor too.
		Set(portrait, "portraitMesh", UnityEngine.Object.Instantiate(portrait.BaseQuadMesh));
		Set(portrait, "originalVerticies", portrait.BaseQuadMesh.vertices);
		Set(portrait, "basePortraitMaterial", new Material((Shader)null));
		return portrait;
	}

	static Mesh Quad()
	{
		Mesh quad = new Mesh();
		quad.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) };
		quad.triangles = new[] { 0, 1, 2, 2, 3, 0 };
		return quad;
	}

	static T Add<T>(string name, GameObject parent) where T : Component
	{
		GameObject gameObject = new GameObject(name);
		gameObject.transform.SetParent(parent.transform);
		return gameObject.AddComponent<T>();
	}

	static void Set(object target, string field, object value)
	{
		ReflectionUtilities.SetPrivateFieldOnObject(target, field, value);
	}

	static object GetStatic(Type type, string field)
	{
		return type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
	}

	static void SetStatic(Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
	}
}
