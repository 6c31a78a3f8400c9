using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds the databases in a folder of their own and loads the templates into the game's
/// RootTemplateManager the way StartupGameState does, once for the tests below.
/// </summary>
public class TemplateLoadFixture : IDisposable
{
	public readonly string DataPath;
	public readonly RootTemplateManager Manager;
	public readonly string LoadLog;

	public TemplateLoadFixture()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "database-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);

		DatabaseManager.Initialise();
		Manager = Singleton<RootTemplateManager>.Instance;
		LoadLog = TemplateLoader.Load(Manager);
	}

	public void Dispose()
	{
		try
		{
			Directory.Delete(DataPath, true);
		}
		catch (IOException)
		{
			// The Core connection stays open after the load; the folder is in the temp area.
		}
	}
}

/// <summary>
/// Runs RootTemplateManager.Initialise(1) and drives the engine loop until the manager raises
/// OnTemplateInitialisationComplete. Returns what the load logged.
/// </summary>
public static class TemplateLoader
{
	class CompletionFlag
	{
		public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

		public void OnComplete()
		{
			Done.Set();
		}
	}

	public static string Load(RootTemplateManager manager)
	{
		CompletionFlag flag = new CompletionFlag();
		manager.OnTemplateInitialisationComplete += flag.OnComplete;
		try
		{
			return EnginePart.Logged(() =>
			{
				manager.Initialise(new int[] { 1 });
				EnginePart.RunUntil(() => flag.Done.IsSet, 60);
			});
		}
		finally
		{
			manager.OnTemplateInitialisationComplete -= flag.OnComplete;
		}
	}
}

public class DatabaseTests : IClassFixture<TemplateLoadFixture>
{
	readonly TemplateLoadFixture fixture;

	public DatabaseTests(TemplateLoadFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void TemplatesLoadFromTheCoreDatabase()
	{
		RootTemplateManager rtm = fixture.Manager;

		// The worker logs each step; the roster is the last one, so every Core step ran.
		Assert.True(fixture.LoadLog.Contains("RTM: roster loaded"), "The load stopped early:\n" + fixture.LoadLog);

		// Every story has its enemy, its locations, its threat vector and its event cards.
		foreach (CampaignTemplate story in rtm.campaigns.CampaignTemplateLookup.Values)
		{
			Assert.Single(story.enemyTypesByWeight);
			Assert.NotEmpty(story.locationTypesByWeight);
			Assert.NotEmpty(story.threatVectorWeights);
			Assert.NotEmpty(story.eventCardTemplateDeck);
		}
		Assert.NotEmpty(rtm.campaigns.PeripheralMissionLookup[PeripheralMissionTypes.DISTRESS_PASSIVE].eventCardTemplateDeck);
		Assert.NotEmpty(rtm.campaigns.PeripheralMissionLookup[PeripheralMissionTypes.POD_DISCOVER].eventCardTemplateDeck);

		Assert.All(rtm.cultures.aspectIDLookup.Values, aspect => Assert.NotNull(aspect.WordGenerator));
	}
}
