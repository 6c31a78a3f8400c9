/*
 * Sets up the session database in a fresh data folder, writes campaign rows into it through
 * Execute, and checks which state GetSaveGameState reports after each step.
 */
using System;
using System.Data.SQLite;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// What the Continue button of the main menu asks: is there a campaign to carry on in the Session
/// database?
/// </summary>
public class SaveGameStateTests
{
	[Fact]
	public void ACompleteCampaignOrASecondDomainIsNoGameInProgress()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "save-state-" + Guid.NewGuid().ToString("N"));
		// A new folder for each run keeps databases from earlier runs out of the checks.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
		DatabaseManager.Initialise();
		RootTemplateManager rtm = Singleton<RootTemplateManager>.Instance;
		string session = Path.Combine(dataPath, "Session.db");

		Execute(session, "INSERT INTO session_domains VALUES(NULL, 1, 'Domain', '')");
		// With every mission marked complete, the single domain counts as a finished campaign.
		Execute(session, "INSERT INTO session_missions (name, is_complete) VALUES('First', 1), ('Second', 1)");
		Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_CAMPAIGN_COMPLETE, rtm.GetSaveGameState());

		// The complete missions stay, so the multiple-domains state is reported ahead of the
		// complete one.
		Execute(session, "INSERT INTO session_domains VALUES(NULL, 1, 'Another', '')");
		Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_MULTIPLE_DOMAINS, rtm.GetSaveGameState());
	}

	static void Execute(string file, string sql)
	{
		// Each call opens and disposes its own connection, so nothing stays open when
		// GetSaveGameState reads the file.
		using (SQLiteConnection con = new SQLiteConnection("Data Source=" + file))
		{
			con.Open();
			using (SQLiteCommand cmd = con.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}
	}
}
