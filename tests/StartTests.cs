using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in, the game's singletons and the databases are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	[Fact]
	public void TheStartReachesTheMainMenuWithTheTemplatesLoaded()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")));
		EngineLoop.Reset();
		Program.LoadFirstScene();

		Stopwatch watch = Stopwatch.StartNew();
		while (!(GameStateManager.GetActiveGameState() is MainMenuGameState) && watch.Elapsed < TimeSpan.FromSeconds(60))
		{
			EngineLoop.RunFrame();
			Thread.Sleep(5);
		}

		Assert.IsType<MainMenuGameState>(GameStateManager.GetActiveGameState());
		RootTemplateManager templates = Singleton<RootTemplateManager>.Instance;
		Assert.NotEmpty(templates.actions.registeredActions);
		Assert.NotEmpty(templates.campaigns.CampaignTemplateLookup);
		EngineLoop.Reset();
	}
}
