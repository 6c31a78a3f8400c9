using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// A mission's end on the map, the crew lost or the ship destroyed, and what the crew say on the way.
/// </summary>
[EnginePart.NoExceptionLogged]
public class MissionEndTests
{
	/// <summary>
	/// The crew lost on the map, a shot of theirs still in flight, ends the game: the game over
	/// screen shows the campaign's report and its button goes back to the main menu. A second
	/// campaign lost there shows its own report.
	/// </summary>
	[Fact]
	public void ACrewLostTwiceShowsEachCampaignsReport()
	{
		EnginePart.StartAtMainMenu();
		string report = null;
		CampaignReportWorldControl.Instance.RegisterViewControlForData<string>("campaignStatus", status => report = status);
		string log = "";
		for (int campaign = 0; campaign < 2; campaign++)
		{
			string ship = null;
			log += EnginePart.Logged(() =>
			{
				EnginePart.StartNewCampaign(DebugManager.CampaignConfigs.ENHANCED);
				EnginePart.ClosePopup();
				EnginePart.Deploy();
				ship = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location.Name;
				// The crew's objects, reused in the second campaign, carry their new members' names.
				Assert.All(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>(), member => Assert.Equal(member.GetGameModel<AgentGameModel>().FullName, member.FullName));
				UnderFire();
				foreach (DeadnautAgentGameEntity member in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList())
					member.SetHealth(0);
				EnginePart.RunGameTime(() => GameStateManager.IsGameStateActive<GameOverGameState>(), 10);
				EnginePart.RunGameTime(() => !string.IsNullOrEmpty(report), 10);
			});
			Assert.True(GameStateManager.IsGameStateActive<GameOverGameState>());
			Assert.Contains("Squad lost on " + ship, report);

			// The screen takes the click once its transitions are over.
			log += EnginePart.Logged(() =>
			{
				EnginePart.RunGameTime(() => !TransitionManager.AreTransitionsRunning, 10);
				EnginePart.Click<ReturnToMainMenuFromGameOver>();
			});
			Assert.True(GameStateManager.IsGameStateActive<MainMenuGameState>());
			report = null;
		}
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}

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
	/// their own unease, and one put into a room named once, as the debug key does, speaks of entering
	/// it, among their other remarks: every remark in the transcript has its words, all filled in.
	/// </summary>
	[Fact]
	public void TheTranscriptHoldsNoEmptyRemark()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);
		Mission mission = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission;
		// No fight cuts the crew's chatter short.
		EnginePart.DeleteEnemies();
		// No flaw sends a crew member off on an errand of its own, away from the one they speak of.
		EnginePart.ClearFlaws(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Deadnauts.Keys);
		foreach (DeadnautAgentGameEntity member in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
		{
			member.SetHealth(member.MaximumHealth / 5);
			AgentGameModel model = member.GetGameModel<AgentGameModel>();
			model.UpdateSituationalFactors();
			foreach (AgentManager.SituationFactors factor in model.SituationPreference.Keys.ToList())
				model.SituationPreference[factor] = 1 - model.SituationEnvironment[factor];
		}
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		DeadnautAgentGameEntity explorer = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().First();
		// The room is not the mission's objective, which would end the chatter with the mission.
		PartitionGameEntity namedOnce = location.Partitions.Values.First(x => x.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored && x.GetGameModel<PartitionGameModel>().FullName.StartsWith("the ")
			&& x.GetGameModel<PartitionGameModel>() != mission.Location.MissionDestination);
		UserInterfaceManager.SelectGameObject(explorer.gameObject);
		location.TeleportSelectedDeadnautsToCursor(location.GetAvailableCellsInPartition(namedOnce).First());
		System.Func<ChatEntry, bool> othersWounds = entry => entry.ChatType == ChatType.OTHER_HEALTH_REPORT_NEAR_DEATH;
		System.Func<ChatEntry, bool> ownUnease = entry => entry.ChatType.ToString().StartsWith("SELF_ENVIRO_");
		System.Func<ChatEntry, bool> entering = entry => entry.ChatType == ChatType.ROOM_DISCOVER;
		log += EnginePart.Logged(() => EnginePart.RunGameTime(() => mission.ChatLog.Any(othersWounds) && mission.ChatLog.Any(ownUnease) && mission.ChatLog.Any(entering), 1200));

		Assert.Contains(mission.ChatLog, entry => othersWounds(entry));
		Assert.Contains(mission.ChatLog, entry => ownUnease(entry));
		Assert.Contains(mission.ChatLog, entry => entering(entry));
		Assert.All(mission.Transcript, line => Assert.DoesNotMatch(": $|%[A-Z_]+%|(?i)\\bthe the\\b", line));
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}

	/// <summary>
	/// An enemy comes into the hatch room at its far end in the crew's sight (an inner wall of the room
	/// may hide the rest), until the crew fire on it.
	/// </summary>
	static void UnderFire()
	{
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		List<DeadnautAgentGameEntity> crew = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();
		// The mission's own enemies are taken away: a passive ping still sweeping an unseen enemy when
		// its crew member falls reads their scan, which is gone with them.
		EnginePart.DeleteEnemies();
		EnemyAgentGameModel enemy = new EnemyAgentGameModel(DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.Values.First());
		Point point = location.GetAvailableCellsInPartition(location.StartingPartition)
			.Where(cell => crew.Any(member => location.AreWorldPointsVisible(member.transform.position, location.ModelToWorldPosition(cell), out bool doorway) && !doorway))
			.OrderByDescending(cell => crew.Min(member => Point.Distance(cell, member.ModelPosition))).First();
		Assert.True(location.CreateAndPlaceEnemy(point, enemy, skipDeadnautCheck: true));
		IList inFlight = (IList)typeof(Combat.Projectile).GetField("projectiles", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		EnginePart.RunGameTime(() => inFlight.Count > 0, 90);
		Assert.NotEmpty(inFlight);
	}
}
