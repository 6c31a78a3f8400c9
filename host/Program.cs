// The start program: what the engine does when the game's first scene loads, and the frame loop.
// Usage: Host [frames] [update address]   (no count: runs until the game quits; its exit button's
// UnityEvents.Quit ends the process)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
		if (args.Length > 1)
		{
			// Game's serialized field, set as the scene would set it.
			typeof(Game).GetField("updateAddress", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Singleton<Game>.Instance, args[1]);
		}
		// StartupGameState's initialisation ends with the settings load.
		GameStateManager.OnPostGameStateInitialisation += state => Debug.Log("Host: " + state.GetType().Name + " initialised");
		LoadFirstScene();
		GameState shown = null;
		for (int frame = 0; frame < frames && !Application.IsQuitRequested; frame++)
		{
			EngineLoop.RunFrame();
			if (GameStateManager.GetActiveGameState() != shown)
			{
				shown = GameStateManager.GetActiveGameState();
				Debug.Log("Host: switched to " + shown?.GetType().Name);
			}
			// About sixty frames a second, so the template loader's worker thread keeps pace with game time.
			Thread.Sleep(16);
		}
		return 0;
	}

	/// <summary>
	/// The first scene's objects: a bare root for each game state, switched off, with the two nodes the states look up,
	/// the game state manager handed those roots before it awakes, the lighting rig whose lights the
	/// settings switch, the engine events hub, the debug switches as a release scene sets them, and
	/// the object carrying InitialiseGame. Returns the state roots by state name.
	/// </summary>
	public static Dictionary<string, GameObject> LoadFirstScene()
	{
		Dictionary<string, GameObject> roots = new Dictionary<string, GameObject>();
		foreach (Type type in typeof(GameState).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GameState)) && !t.IsAbstract))
		{
			GameObject root = new GameObject(type.Name);
			// Switched off as in the scene: GameStateManager switches a state's root on as it sets it.
			root.SetActive(false);
			new GameObject("0. User Interface").transform.SetParent(root.transform);
			new GameObject("1. World").transform.SetParent(root.transform);
			roots.Add(type.Name, root);
		}

		GameObject manager = new GameObject("GameStateManager");
		manager.SetActive(false);
		manager.AddComponent<GameStateManager>().SetRootGameStateInformation(roots);
		manager.SetActive(true);

		// A light for each of LightingManager's serialized light fields, as the scene assigns them.
		GameObject lighting = new GameObject("LightingManager");
		lighting.SetActive(false);
		LightingManager lightingManager = lighting.AddComponent<LightingManager>();
		foreach (FieldInfo field in typeof(LightingManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Light)))
		{
			GameObject light = new GameObject(field.Name);
			light.transform.SetParent(lighting.transform);
			field.SetValue(lightingManager, light.AddComponent<Light>());
		}
		lighting.SetActive(true);

		new GameObject("UnityEvents").AddComponent<UnityEvents>();
		// The map debug switches off: the location outline is built.
		new GameObject("DebugManager").AddComponent<DebugManager>().MapDebugOptions.DisableLocationOutline = false;

		new GameObject("InitialiseGame").AddComponent<InitialiseGame>();
		return roots;
	}
}
