using System.Data.SQLite;
using UnityEngine;
using Xunit;

[EnginePart.NoExceptionLogged]
public class PauseTests
{
	/// <summary>
	/// Escape on the map pauses time under the escape menu with the map kept running; Escape again
	/// resumes, and the map's mission checks go on: the objective met, extraction is allowed. From the
	/// map the menu's abandon button asks first, and the second click clears the saved session and
	/// rewinds to the main menu.
	/// </summary>
	[Fact]
	public void EscapePausesTheMapKeepingItsChecksAndAbandonRewindsToTheMainMenu()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);

		EnginePart.PressKey(KeyCode.Escape);
		Assert.True(GameStateManager.IsGameStateActive<EscapeMenuGameState>());
		Assert.True(TimeManager.IsTimePaused);
		// The menu's screen and lights settle before it takes the key again.
		EnginePart.RunGameTime(() => !TransitionManager.AreTransitionsRunning, 15);
		log += EnginePart.Logged(() => EnginePart.PressKey(KeyCode.Escape));
		Assert.True(GameStateManager.IsGameStateActive<MapGameState>());
		Assert.False(TimeManager.IsTimePaused);
		MissionTests.MeetObjectives(DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission);
		EnginePart.RunGameTime(() => MapGameState.CanDeadnautsBeExtracted, 10);
		Assert.True(MapGameState.CanDeadnautsBeExtracted);

		// A campaign saved in the session database, as a game in progress leaves it.
		SQLiteConnection session = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
		session.Open();
		new SQLiteCommand("INSERT INTO session_domains (template_id) VALUES (1); INSERT INTO session_missions (is_complete) VALUES (0);", session).ExecuteNonQuery();
		session.Close();
		Assert.Equal(RootTemplateManager.SaveGameStates.GAME_IN_PROGRESS, Singleton<RootTemplateManager>.Instance.GetSaveGameState());

		EnginePart.RunGameTime(() => !TransitionManager.AreTransitionsRunning, 15);
		EnginePart.PressKey(KeyCode.Escape);
		EnginePart.RunGameTime(() => !TransitionManager.AreTransitionsRunning, 15);
		ExitGameMenuButton abandon = GameObject.Find("EscapeMenuExitButton").GetComponent<ExitGameMenuButton>();
		Assert.Equal("ABANDON GAME", abandon.GetComponent<ButtonViewControl>().Text);
		log += EnginePart.Logged(() =>
		{
			EnginePart.Click(abandon);
			Assert.Equal("ARE YOU SURE?", abandon.GetComponent<ButtonViewControl>().Text);
			EnginePart.Click(abandon);
			EnginePart.RunGameTime(() => GameStateManager.IsGameStateActive<MainMenuGameState>(), 2);
		});

		Assert.True(GameStateManager.IsGameStateActive<MainMenuGameState>());
		Assert.Null(DomainGameEntity.CurrentDomain);
		Assert.False(LocationGameEntity.IsLocationLoaded);
		Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_NO_GAME_IN_PROGRESS, Singleton<RootTemplateManager>.Instance.GetSaveGameState());
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}
}
