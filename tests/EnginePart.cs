using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// The engine's part for the tests that play the game: the entity prefabs as bare objects carrying
/// the entity's components, handed to the engine's Resources; the first scene (the host's); the five
/// "Cards" objects; and the scene objects the states look up. Art stays blank.
/// Entry points: StartAtMainMenu (a fresh game at the main menu), then StartNewCampaign (the menu's
/// New Campaign click for a story), and RunUntil to let frames run.
/// </summary>
public static class EnginePart
{
	static bool prefabsAdded;

	/// <summary>A fresh scene and data folder, the first scene loaded and run until the main menu shows.</summary>
	public static void StartAtMainMenu()
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
		AddPrefabs();
		Program.LoadFirstScene();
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
		RunUntil(() => GameStateManager.GetActiveGameState() is MainMenuGameState, 60);
	}

	/// <summary>
	/// From the main menu: the story chosen in the debug switches, and the New Campaign button's click,
	/// which builds the universe and the campaign and goes on to MidMission.
	/// </summary>
	public static void StartNewCampaign(DebugManager.CampaignConfigs story)
	{
		Singleton<DebugManager>.Instance.MiscDebugOptions.CampaignConfig = story;
		GameObject button = new GameObject("New Campaign");
		button.AddComponent<NewCampaignMenuButton>().ProcessMouseDownInput(new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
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
	static void SetField(object target, string name, object value)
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
