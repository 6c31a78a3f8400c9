using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static EnginePart;
using Phases = CharacterGenerationGameState.Phases;

/// <summary>
/// The crew roster screen, driven through its buttons' handlers in a scene run to the main menu.
/// </summary>
[EnginePart.NoExceptionLogged]
public class RosterTests : IDisposable
{
	[Fact]
	public void AValidCharacterIsKeptAndComesBackWhileAnInvalidOneIsDeleted()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "roster-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
		RosterScene scene = RosterScene.Load();
		scene.EnterRoster();

		Click(scene.CreateNew);
		CharacterGenerator mary = CharacterGenerationGameState.CurrentCharacter;
		// A typed double space is taken, and the name box closes.
		scene.TypeName("mary  ann");
		Assert.False(scene.NameBox.gameObject.activeSelf);
		Assert.Equal("Mary Ann", CharacterGenerationGameState.GetName());
		scene.TypeName("mary ann smith");
		Assert.Equal("Mary", mary.DeadnautInProgress.FirstName);
		Assert.Equal("Ann Smith", mary.DeadnautInProgress.SecondName);
		Click(scene.ChangeGender);
		Click(scene.RaiseVigor);
		Assert.Equal(2, CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor));

		// Birth and childhood: an option each. A chosen option shows as selected.
		BackstoryOption birthOption = Choose(scene, Phases.Birth, option => !(option is BackstoryTrainer));
		Assert.Equal(CharacterGenerationGameState.OptionStates.Selected, CharacterGenerationGameState.GetOptionState(birthOption));
		Click(scene.NextPhase);
		Choose(scene, Phases.Childhood, option => !(option is BackstoryTrainer));
		Click(scene.NextPhase);

		// The same trainer in young adulthood and early career; going back a phase keeps the first.
		BackstoryOption trainer = Choose(scene, Phases.YoungAdult, option => option is BackstoryTrainer);
		Click(scene.NextPhase);
		Choose(scene, Phases.EarlyCareer, option => option == trainer);
		Click(scene.PreviousPhase);
		Assert.Equal(Phases.YoungAdult, CharacterGenerationGameState.CurrentPhase);
		Assert.Same(trainer, CharacterGenerationGameState.CurrentTrainerForPhase);
		Click(scene.NextPhase);
		Choose(scene, Phases.EarlyCareer, option => option == trainer);
		Assert.True(CharacterGenerationGameState.IsValidCharacter());

		// A second character, left unnamed, is not valid.
		Click(scene.CreateNew);
		scene.LeaveRoster();

		Assert.Equal(new[] { "Mary|Ann Smith|MALE|2" }, ReadUserFile(dataPath, "SELECT first_name || '|' || second_name || '|' || gender || '|' || vigor FROM rostered_crew"));

		// The next start loads her back, with her trainer in both phases.
		RosterScene.Load();
		DeadnautAgentGameModel loaded = Singleton<RootTemplateManager>.Instance.rosterManager.GetRoster().Single();
		Assert.Equal("Mary Ann Smith", loaded.FullName);
		int trainerId = ((BackstoryTrainer)trainer).trainerId;
		Assert.Equal(2, loaded.BackstoryOptions.Values.Count(options => options.OfType<BackstoryTrainer>().Any(t => t.trainerId == trainerId)));
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}

	/// <summary>
	/// Picks the first available option of the phase's list that matches, as the player clicks it.
	/// </summary>
	static BackstoryOption Choose(RosterScene scene, Phases phase, Func<BackstoryOption, bool> match)
	{
		Assert.Equal(phase, CharacterGenerationGameState.CurrentPhase);
		ContainerViewControl list = scene.OptionLists[phase];
		RunUntil(() => list.ControlsToObjects.Count > 0);
		BackstoryOption option = list.ControlsToObjects.Values.Cast<BackstoryOption>().First(option =>
			match(option) && CharacterGenerationGameState.GetOptionState(option) == CharacterGenerationGameState.OptionStates.Available);
		Hover(list, entry => entry == option, click: true);
		// The lists take the choice on their next update.
		RunGameTime(() => false, 1);
		return option;
	}

	static string[] ReadUserFile(string dataPath, string sql)
	{
		using (SQLiteConnection con = new SQLiteConnection("Data Source=" + Path.Combine(dataPath, "User.db")))
		{
			con.Open();
			using (SQLiteCommand cmd = con.CreateCommand())
			{
				cmd.CommandText = sql;
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					var rows = new System.Collections.Generic.List<string>();
					while (reader.Read())
					{
						rows.Add(reader.GetString(0));
					}
					return rows.ToArray();
				}
			}
		}
	}
}
