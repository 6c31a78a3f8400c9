public partial class RootTemplateManager
{
	/// <summary>
	/// What GetSaveGameState finds in the session database: one domain with a mission still to
	/// play, or why there is no game to continue.
	/// </summary>
	public enum SaveGameStates
	{
		GAME_IN_PROGRESS,
		ERROR_NO_GAME_IN_PROGRESS,
		ERROR_MULTIPLE_DOMAINS,
		ERROR_CAMPAIGN_COMPLETE
	}
}
