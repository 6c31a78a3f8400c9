using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A fresh scene, with the game's statics of a new process, the templates loaded from the core
/// database into the game's RootTemplateManager, and the engine events running; cleared again
/// afterwards so the next class starts from an empty scene.
/// </summary>
public class FreshTemplatesFixture : IDisposable
{
	public FreshTemplatesFixture()
	{
		EnginePart.RestoreInitialStatics();
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N")));
		DatabaseManager.Initialise();
		TemplateLoader.Load(Singleton<RootTemplateManager>.Instance);
		new GameObject("Unity events").AddComponent<UnityEvents>();
		TimeManager.StartTime();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}
}
