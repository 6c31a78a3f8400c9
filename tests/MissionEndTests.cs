using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A mission's end on the map, the crew lost or the ship destroyed, and what the crew say on the way.
/// </summary>
public class MissionEndTests
{
	/// <summary>
	/// The ship's structure worn down to 10 everywhere: the ship is destroyed and the game is over.
	/// </summary>
	[Fact]
	public void TheShipsDestructionEndsTheGame()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);
		foreach (PartitionGameModel partition in LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Partitions)
			partition.StructuralIntegrity = 10;
		log += EnginePart.Logged(() => EnginePart.RunGameTime(() => GameStateManager.IsGameStateActive<GameOverGameState>(), 60));

		Assert.True(GameStateManager.IsGameStateActive<GameOverGameState>());
		Assert.False(LocationGameEntity.IsLocationLoaded);
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}

	/// <summary>
	/// Badly wounded and ill at ease where they stand, the crew speak of each other's wounds and of
	/// their own unease, among their other remarks: every remark in the transcript has its words.
	/// </summary>
	[Fact]
	public void TheTranscriptHoldsNoEmptyRemark()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);
		Mission mission = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission;
		foreach (DeadnautAgentGameEntity member in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
		{
			member.SetHealth(member.MaximumHealth / 5);
			AgentGameModel model = member.GetGameModel<AgentGameModel>();
			model.UpdateSituationalFactors();
			foreach (AgentManager.SituationFactors factor in model.SituationPreference.Keys.ToList())
				model.SituationPreference[factor] = 1 - model.SituationEnvironment[factor];
		}
		System.Func<ChatEntry, bool> othersWounds = entry => entry.ChatType == ChatType.OTHER_HEALTH_REPORT_NEAR_DEATH;
		System.Func<ChatEntry, bool> ownUnease = entry => entry.ChatType.ToString().StartsWith("SELF_ENVIRO_");
		log += EnginePart.Logged(() => EnginePart.RunGameTime(() => mission.ChatLog.Any(othersWounds) && mission.ChatLog.Any(ownUnease), 600));

		Assert.Contains(mission.ChatLog, entry => othersWounds(entry));
		Assert.Contains(mission.ChatLog, entry => ownUnease(entry));
		Assert.All(mission.Transcript, line => Assert.DoesNotMatch(": $", line));
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}
}
