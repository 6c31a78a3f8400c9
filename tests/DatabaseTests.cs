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
	static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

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

		TextWriter consoleOut = Console.Out;
		TextWriter consoleError = Console.Error;
		StringWriter log = new StringWriter();
		TextWriter capture = TextWriter.Synchronized(log);
		Console.SetOut(capture);
		Console.SetError(capture);
		try
		{
			manager.Initialise(new int[] { 1 });
			Stopwatch watch = Stopwatch.StartNew();
			while (!flag.Done.IsSet)
			{
				if (watch.Elapsed > Timeout)
				{
					throw new TimeoutException("Templates did not finish loading:\n" + log);
				}
				EngineLoop.RunFrame();
				flag.Done.Wait(10);
			}
		}
		finally
		{
			Console.SetOut(consoleOut);
			Console.SetError(consoleError);
			manager.OnTemplateInitialisationComplete -= flag.OnComplete;
		}
		return log.ToString();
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

		Assert.Equal(9, rtm.actions.registeredActions.Count);
		Assert.Equal(5, rtm.cultures.dimensions.Count);
		Assert.Equal(11, rtm.characteristics.dimensions.Count);

		Assert.Equal(4, rtm.artifacts.slotTypes.Count);
		Assert.Equal(6, rtm.artifacts.detectionTypes.Count);
		Assert.Equal(9, rtm.artifacts.damageEffects.Count);
		Assert.Equal(4, rtm.artifacts.damageMethods.Count);
		Assert.Contains(rtm.artifacts.ArtifactTemplates, a => a.name == "Bridge console" && a.zones.Any());
		Assert.NotEmpty(rtm.artifacts.templatesWithDoorProperties());
		Assert.NotEmpty(rtm.artifacts.templatesWithPowerControlProperties());
		Assert.NotEmpty(rtm.artifacts.templatesWithStartMarkerProperties());
		Assert.NotEmpty(rtm.artifacts.templatesWithControllerProperties());
		Assert.NotEmpty(rtm.artifacts.templatesWithSpawnerProperties());

		Assert.Equal(5, rtm.backstory.RegisteredPhases.Count);
		Assert.NotEmpty(rtm.backstory.RegisteredTrainers);
		Assert.Equal(10, rtm.backstory.RegisteredFlaws.Count);

		AgentTemplate deadnaut = rtm.agents.DeadnautTemplate;
		Assert.Equal("Deadnaut", deadnaut.name);
		Assert.Equal(4, deadnaut.MinMaxAttributes.Count);
		Assert.NotEmpty(deadnaut.accessibleArtifacts);
		AgentTemplate host = rtm.agents.GetBaseAgentTemplatesOfClass(AgentTemplate.AgentClasses.HOST).Single();
		Assert.Equal(5, host.cultureBiases.Count);

		Assert.Equal(9, rtm.places.PartitionLayoutTypeLookup.Count);
		Assert.Equal(18, rtm.places.PartitionFormTypeLookup.Count);
		Assert.Equal(4, rtm.places.LocationIDLookup.Count);
		Assert.Single(rtm.places.SectorIDLookup);
		Assert.Single(rtm.places.DomainIDLookup);

		// Every story has its enemy, its locations, its threat vector and its event cards.
		Assert.Equal(5, rtm.campaigns.CampaignTemplateLookup.Count);
		foreach (CampaignTemplate story in rtm.campaigns.CampaignTemplateLookup.Values)
		{
			Assert.Single(story.enemyTypesByWeight);
			Assert.NotEmpty(story.locationTypesByWeight);
			Assert.NotEmpty(story.threatVectorWeights);
			Assert.NotEmpty(story.eventCardTemplateDeck);
		}
		Assert.NotEmpty(rtm.campaigns.PeripheralMissionLookup[PeripheralMissionTypes.DISTRESS_PASSIVE].eventCardTemplateDeck);
		Assert.NotEmpty(rtm.campaigns.PeripheralMissionLookup[PeripheralMissionTypes.POD_DISCOVER].eventCardTemplateDeck);

		Assert.Equal(17, rtm.themedWordGenerators.Count);
		Assert.All(rtm.cultures.aspectIDLookup.Values, aspect => Assert.NotNull(aspect.WordGenerator));
	}

	[Fact]
	public void RosteredCharacterIsSavedReloadedAndDeleted()
	{
		RootTemplateManager rtm = fixture.Manager;
		BackstoryPhase phase = rtm.backstory.RegisteredPhasesIDLookup[3];
		BackstoryTrainer trainer = rtm.backstory.RegisteredTrainersIDLookup[1];
		BackstoryFlaw flaw = rtm.backstory.RegisteredFlawsIDLookup[2];

		DeadnautAgentGameModel recruit = new DeadnautAgentGameModel();
		recruit.template = rtm.agents.DeadnautTemplate;
		recruit.FirstName = "Mara";
		recruit.SecondName = "Okonkwo";
		recruit.age = 31;
		recruit.gender = AgentTemplate.Genders.FEMALE;
		recruit.VAWGBase[AgentTemplate.Attributes.VIGOR] = 3;
		recruit.VAWGBase[AgentTemplate.Attributes.ACUITY] = 4;
		recruit.VAWGBase[AgentTemplate.Attributes.WITS] = 2;
		recruit.VAWGBase[AgentTemplate.Attributes.GRIT] = 5;
		recruit.SituationPreference[AgentManager.SituationFactors.COMBAT] = 1;
		recruit.SituationPreference[AgentManager.SituationFactors.DEATH] = 0;
		recruit.PortraitFileName = "portrait-mara.png";
		recruit.BackstoryOptions.Add(phase, new List<BackstoryOption> { trainer, flaw });

		// Save
		Assert.True(rtm.rosterManager.AssignToRoster(recruit, true));
		int rosterId = rtm.rosterManager.GetRosterIDLookup().Single(kvp => kvp.Value == recruit).Key;
		Assert.True(rosterId >= 1);

		// Leaving character generation writes the roster to its file.
		DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.User);
		Assert.Equal(1L, CountInUserFile("SELECT count(*) FROM rostered_crew WHERE roster_id = @id", rosterId));

		// Reload through a second manager's template load, which reads the roster back.
		RootTemplateManager reloaded = ReloadTemplates("Reloaded templates");
		DeadnautAgentGameModel loaded;
		Assert.True(reloaded.rosterManager.GetRosterIDLookup().TryGetValue(rosterId, out loaded));
		Assert.Equal("Mara", loaded.FirstName);
		Assert.Equal("Okonkwo", loaded.SecondName);
		Assert.Equal(31, loaded.age);
		Assert.Equal(AgentTemplate.Genders.FEMALE, loaded.gender);
		Assert.Equal(recruit.template.id, loaded.template.id);
		Assert.Equal(4, loaded.VAWGBase[AgentTemplate.Attributes.ACUITY]);
		Assert.Equal(5, loaded.VAWGBase[AgentTemplate.Attributes.GRIT]);
		Assert.Equal(1, loaded.SituationPreference[AgentManager.SituationFactors.COMBAT]);
		Assert.Equal(0, loaded.SituationPreference[AgentManager.SituationFactors.DEATH]);
		Assert.Equal(-1, loaded.SituationPreference[AgentManager.SituationFactors.ISOLATION]);
		Assert.Equal("portrait-mara.png", loaded.PortraitFileName);
		Assert.True(reloaded.rosterManager.IsActive(loaded));
		KeyValuePair<BackstoryPhase, List<BackstoryOption>> options = loaded.BackstoryOptions.Single();
		Assert.Equal(3, options.Key.phaseId);
		Assert.Contains(options.Value, o => o is BackstoryTrainer && ((BackstoryTrainer)o).trainerId == 1);
		Assert.Contains(options.Value, o => o is BackstoryFlaw && ((BackstoryFlaw)o).flawId == 2);

		// Delete: the member goes, and its backstory rows with it.
		rtm.rosterManager.DeleteFromRoster(recruit);
		Assert.Equal(0L, CountInUserDatabase("SELECT count(*) FROM rostered_crew WHERE roster_id = @id", rosterId));
		Assert.Equal(0L, CountInUserDatabase("SELECT count(*) FROM rostered_crew_backstory_trainers WHERE rostered_dn = @id", rosterId));
		Assert.Equal(0L, CountInUserDatabase("SELECT count(*) FROM rostered_crew_backstory_flaws WHERE rostered_dn = @id", rosterId));

		RootTemplateManager reloadedAgain = ReloadTemplates("Reloaded templates again");
		Assert.False(reloadedAgain.rosterManager.GetRosterIDLookup().ContainsKey(rosterId));
	}

	// A second manager loads everything again, the roster included. The first load leaves the
	// Core connection open, and the second opens it again, so it is closed first.
	static RootTemplateManager ReloadTemplates(string name)
	{
		DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Core).Close();
		RootTemplateManager manager = new GameObject(name).AddComponent<RootTemplateManager>();
		string log = TemplateLoader.Load(manager);
		Assert.True(log.Contains("RTM: roster loaded"), "The reload stopped early:\n" + log);
		return manager;
	}

	// Counts through the connection the game uses, which sees the in-memory roster.
	static long CountInUserDatabase(string sql, int id)
	{
		SQLiteConnection con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
		con.Open();
		try
		{
			return Count(con, sql, id);
		}
		finally
		{
			con.Close();
		}
	}

	// Counts in the roster file itself.
	long CountInUserFile(string sql, int id)
	{
		using (SQLiteConnection con = new SQLiteConnection("Data Source=" + Path.Combine(fixture.DataPath, "User.db")))
		{
			con.Open();
			return Count(con, sql, id);
		}
	}

	static long Count(SQLiteConnection con, string sql, int id)
	{
		using (SQLiteCommand cmd = con.CreateCommand())
		{
			cmd.CommandText = sql;
			cmd.Parameters.AddWithValue("@id", id);
			return (long)cmd.ExecuteScalar();
		}
	}
}
