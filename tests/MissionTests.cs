using System.Collections.Generic;
using System.Linq;
using Combat;
using UnityEngine;
using Xunit;

[EnginePart.NoExceptionLogged]
public class MissionTests
{
	/// <summary>
	/// On a new campaign the introduction's jump, the scan and the deploy button's deployment load
	/// the first mission through MapGameState.PrepareNextMission: the ship's outline snapshot, the
	/// crew in the hatch room with its hatch, every door on its door model, the power controllers,
	/// the network and power nodes, the enemies and the watchers placed. The crew stand on the
	/// ship's model as soon as it is loaded.
	/// </summary>
	[Theory]
	[MemberData(nameof(NewCampaignTests.Stories), MemberType = typeof(NewCampaignTests))]
	public void TheDeploymentLoadsTheMissionOnItsShip(DebugManager.CampaignConfigs story)
	{
		EnginePart.StartAtMainMenu();
		int crewOnLoad = 0;
		GameStateManager.OnPostGameStateActivation += state =>
		{
			if (state is MapGameState)
				crewOnLoad = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Deadnauts.Count;
		};
		string log = EnginePart.Logged(() =>
		{
			EnginePart.StartNewCampaign(story);
			EnginePart.ClosePopup();
			EnginePart.Deploy();
		});

		Assert.DoesNotContain("Exception: ", log);
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		LocationGameModel ship = location.GetGameModel<LocationGameModel>();
		Assert.Same(DomainGameEntity.CurrentDomain.CurrentCampaign.Missions[0].Location, ship);
		Assert.Equal(new[] { location.StartingPartition.GetGameModel<PartitionGameModel>() }, ship.HatchRooms);
		Assert.False(string.IsNullOrEmpty(DomainGameEntity.GetGameStateData("locationSnapshot0")));
		Assert.Equal(3, crewOnLoad);
		Assert.Equal(3, EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Count(crew => crew.OccupiedPartition == location.StartingPartition));
		Assert.Single(EntityManager.GetEntitiesOfType<ArtifactGameEntity>(), hatch => hatch.GetUserInterfaceObject<ArtifactUserInterfaceObject>().IsHatch && hatch.OccupiedPartition == location.StartingPartition);

		List<DoorGameEntity> doors = EntityManager.GetEntitiesOfType<DoorGameEntity>().ToList();
		Assert.NotEmpty(doors);
		Assert.All(doors, door => Assert.Contains(door.GetGameModel<ArtifactGameModel>(), ship.ArtifactPositions.Values));
		Assert.Equal(location.GetDoorsAtPoints().Count, doors.Count);
		Assert.Equal(ship.GetPowerControllersAtPoints().Count, EntityManager.GetEntitiesOfType<PowerControllerGameEntity>().Count());
		Assert.True(ship.PowerCoreDistribution.Count > 1);
		Assert.NotEmpty(EntityManager.GetEntitiesOfType<NetworkNodeGameEntity>());
		Assert.NotEmpty(EntityManager.GetEntitiesOfType<PowerNodeGameEntity>());
		Assert.NotEmpty(EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>());
		Assert.Equal(ship.Enemies.Count, EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Count());
		Assert.Equal(Mathf.Max(1, ship.PartitionsAccessibleRoomsAndCorridors.Count / 10), EntityManager.GetEntitiesOfType<WatcherGameEntity>().Count());
		EngineLoop.Reset();
	}

	/// <summary>
	/// The objective met and the crew in the hatch room, the extract button's extraction brings the
	/// ship back to MidMission: the first mission complete, the next waypoint revealed, the market
	/// restocked and the wounded healed. The second mission's extraction ends the demo in game over,
	/// whose screen shows the campaign report.
	/// </summary>
	[Fact]
	public void ExtractionGoesOnToTheNextMissionThenTheDemoEnds()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);
		Campaign campaign = DomainGameEntity.CurrentDomain.CurrentCampaign;
		KnowledgeManager knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
		Transform starMap = GameObject.Find("Library/Star Map").transform;
		List<ArtifactGameModel> market = knowledge.GetMarketItems().ToList();
		DeadnautAgentGameEntity wounded = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().First();
		wounded.SetHealth(wounded.MaximumHealth / 2);
		Assert.Equal(1, Waypoints(starMap));
		// A door blown apart goes back to the pool, and comes out whole on the next ship.
		DoorGameEntity blown = EntityManager.GetEntitiesOfType<DoorGameEntity>().First();
		log += EnginePart.Logged(() =>
		{
			((ICombatTarget)blown).TakeDamage(1000f);
			EnginePart.RunGameTime(() => !EntityManager.GetEntitiesOfType<DoorGameEntity>().Contains(blown), 10);
		});
		Assert.DoesNotContain(blown, EntityManager.GetEntitiesOfType<DoorGameEntity>());

		log += EnginePart.Logged(() => ExtractWithObjectiveMet(campaign.CurrentMission));

		Assert.True(GameStateManager.IsGameStateActive<MidMissionGameState>());
		Assert.False(LocationGameEntity.IsLocationLoaded);
		Assert.Equal(1, campaign.CurrentMissionIndex);
		Assert.Equal(2, Waypoints(starMap));
		Assert.NotEmpty(knowledge.GetMarketItems().Except(market));
		Assert.Equal(wounded.MaximumHealth, wounded.Health);

		// The next course: the deploy button shows the star map, the course is plotted, the deploy
		// button jumps and the deployment loads the second mission.
		log += EnginePart.Logged(() =>
		{
			EnginePart.Click<DeployDeadnautsButton>();
			EnginePart.Click<PlotCourseButton>();
			EnginePart.Click<DeployDeadnautsButton>();
			EnginePart.Deploy();
		});
		Assert.Same(campaign.Missions[1].Location, LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>());
		Assert.Contains(blown, EntityManager.GetEntitiesOfType<DoorGameEntity>());
		Assert.All(EntityManager.GetEntitiesOfType<DoorGameEntity>(), door => Assert.Equal(100f, ((ICombatTarget)door).Health));

		log += EnginePart.Logged(() => ExtractWithObjectiveMet(campaign.CurrentMission));

		Assert.True(GameStateManager.IsGameStateActive<GameOverGameState>());
		// The game over screen's campaign report, made before the domain was unloaded.
		string report = null;
		CampaignReportWorldControl.Instance.RegisterViewControlForData<string>("campaignStats", stats => report = stats);
		log += EnginePart.Logged(() => EnginePart.RunGameTime(() => report != null, 10));
		Assert.Contains("Threats killed: ", report);
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}

	/// <summary>The mission's objectives taken as met; the extract button once extraction is allowed, and the extraction run.</summary>
	static void ExtractWithObjectiveMet(Mission mission)
	{
		MeetObjectives(mission);
		EnginePart.RunGameTime(() => MapGameState.CanDeadnautsBeExtracted, 10);
		EnginePart.Click<ExtractDeadnautsButton>();
		EnginePart.RunGameTime(() => !TransitionManager.DoingExtraction, 30);
	}

	/// <summary>The mission's objectives taken as met.</summary>
	internal static void MeetObjectives(Mission mission)
	{
		mission.KnowledgeTarget = null;
		mission.KillAllPortals = mission.KillAllArtifacts = mission.KillAllThreats = mission.RecoverShipLog = mission.InvestigateAllClues = mission.Purify = false;
		mission.KillSpecificEnemy.Clear();
		mission.EnterRooms.Clear();
	}

	static int Waypoints(Transform starMap)
	{
		int shown = 0;
		for (int i = 0; i < starMap.childCount; i++)
			shown += starMap.GetChild(i).gameObject.activeSelf ? 1 : 0;
		return shown;
	}
}
