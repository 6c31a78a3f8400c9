using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Publishes the end-of-campaign report: the campaign status, the successful missions, the squad's
/// stats and the most valuable crew member, whose portrait the report shows.
/// </summary>
public class CampaignReportDataDelegate : DataDelegate
{
	private StatTracker.EndGameData endGameData;

	private string mvpName;
	private Texture2D mvpPortrait;
	private Vector4 mvpImageData = new Vector4(1f, 1f, 0f, 0f);

	public CampaignReportDataDelegate()
		: base()
	{
	}

	public override void InitialiseDataDelegates()
	{
		endGameData = null;

		CreateDataDelegate<string>("campaignStatus", () =>
		{
			StatTracker.EndGameData data = GetEndGameData();
			return data != null ? data.GetStatusTextAsBlock() : string.Empty;
		});
		CreateDataDelegate<string>("campaignMissions", () =>
		{
			StatTracker.EndGameData data = GetEndGameData();
			return data != null ? data.SuccessfulMissions : string.Empty;
		});
		CreateDataDelegate<string>("campaignStats", () =>
		{
			StatTracker.EndGameData data = GetEndGameData();
			return data != null ? data.GetStatListAsBlock() : string.Empty;
		});
		CreateDataDelegate<string>("campaignMVPName", () =>
		{
			if (string.IsNullOrEmpty(mvpName))
			{
				return string.Empty;
			}

			return "Most valuable asset: " + mvpName;
		});
	}

	/// <summary>
	/// The report exists only at the end of a game: SetMVP builds it on entering the game win or
	/// game over state, and it counts as won in the game win state. At any other time there is no
	/// report.
	/// </summary>
	private StatTracker.EndGameData GetEndGameData()
	{
		bool gameWon = GameStateManager.IsGameStateActive<GameWinGameState>();

		if (!gameWon && !GameStateManager.IsGameStateActive<GameOverGameState>())
		{
			return null;
		}

		return endGameData;
	}

	/// <summary>
	/// Builds the report, picks the most valuable crew member and keeps their portrait. It has to run
	/// while the domain and the crew's entities still exist, because the portrait is taken from the
	/// crew member's interface object.
	/// The crew member who dealt the most damage is picked; with no damage dealt, the first living
	/// crew member, or failing that the first of the squad.
	/// </summary>
	public void SetMVP()
	{
		// A report read before this point is dropped, so the next read builds it for this ending.
		endGameData = null;
		mvpName = null;
		mvpPortrait = null;
		mvpImageData = new Vector4(1f, 1f, 0f, 0f);

		if (DomainGameEntity.CurrentDomain == null)
		{
			return;
		}

		StatTracker statTracker = DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker;
		// The report reads the domain, so it is built now, before the ending unloads it.
		endGameData = new StatTracker.EndGameData(statTracker, GameStateManager.IsGameStateActive<GameWinGameState>());

		List<AgentGameModel> squad = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().sectors
			.SelectMany(s => s.AllDeadnauts)
			.Distinct()
			.ToList();

		if (squad.Count == 0)
		{
			return;
		}

		AgentGameModel mvp = null;

		if (statTracker != null)
		{
			string bestName = statTracker.GetAgentWithMaxOfStat(StatTracker.Stats.DAMAGE_ON_ENEMY, true);
			mvp = squad.FirstOrDefault(x => x.FullName == bestName);
		}

		if (mvp == null)
		{
			mvp = squad.FirstOrDefault(x => !x.IsDead) ?? squad[0];
		}

		mvpName = mvp.FullName;

		DeadnautAgentGameModel deadnaut = mvp as DeadnautAgentGameModel;
		if (deadnaut == null)
		{
			return;
		}

		string filename = string.Empty;
		if (!string.IsNullOrEmpty(deadnaut.PortraitFileName))
		{
			CharacterGenerationGameState.ParsePortraitFilename(deadnaut.PortraitFileName, out filename, out mvpImageData);
		}

		// The portrait on the crew member's interface object is the one shown in game; the saved
		// file is the fallback.
		DeadnautAgentGameEntity entity = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()
			.FirstOrDefault(x => x.GetGameModel<DeadnautAgentGameModel>() == deadnaut);

		if (entity != null)
		{
			DeadnautAgentUserInterfaceObject uiObject = entity.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
			if (uiObject != null)
			{
				mvpPortrait = uiObject.LinkedPortraitTexture;
			}
		}

		if (mvpPortrait == null && !string.IsNullOrEmpty(filename))
		{
			Texture2D loaded;
			if (UserResourcesManager.LoadResource(filename, out loaded))
			{
				mvpPortrait = loaded;
			}
		}
	}

	/// <summary>
	/// Null when no portrait was found, in which case imageData is the uncropped default.
	/// </summary>
	public Texture2D GetMVPPortrait(out Vector4 imageData)
	{
		imageData = mvpImageData;

		return mvpPortrait;
	}
}
