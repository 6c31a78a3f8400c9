using System.Collections.Generic;
using System.Linq;
using Combat;
using UnityEngine;
using Xunit;

/// <summary>
/// Orders on a loaded mission: a fight through the agents' own activities, the ping and the manual
/// blast through the map's interaction modes, a remote hack from a console, and the mission's
/// hazards.
/// </summary>
[EnginePart.NoExceptionLogged]
public class MapOrdersTests
{
	/// <summary>
	/// An enemy of the mission's kind comes into the hatch room, where the crew only return fire.
	/// It builds awareness of the crew until it sees them, closes in and claws at one; the crew
	/// member it strikes fires back, until one of them falls.
	/// </summary>
	[Fact]
	public void ACrewMemberAndAnEnemyInSightFightUntilOneFalls()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		List<DeadnautAgentGameEntity> crew = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();
		// The crew return fire only, as the reaction rule buttons set it.
		foreach (DeadnautAgentGameEntity member in crew)
			member.SetReactionRule((int)AttackerReactionRules.ReturnFire);
		EnemyAgentGameModel enemyModel = new EnemyAgentGameModel(DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.Values.First());
		Point point = location.GetAvailableCellsInPartition(location.StartingPartition).Where(cell => crew.All(member => Point.Distance(cell, member.ModelPosition) >= 2f))
			.OrderBy(cell => crew.Min(member => Point.Distance(cell, member.ModelPosition))).First();
		Assert.True(location.CreateAndPlaceEnemy(point, enemyModel, skipDeadnautCheck: true));
		EnemyAgentGameEntity enemy = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Single(x => x.GetGameModel<EnemyAgentGameModel>() == enemyModel);
		Assert.DoesNotContain(crew, member => enemy.CanSeeGameEntity(member));
		// The claw strikes one blow at a time, with a pause between.
		Assert.True(((ICombatAttacker)enemy).GetAttack().BaseDelay > 0f);

		bool seen = false;
		log += EnginePart.Logged(() => EnginePart.RunGameTime(() =>
		{
			seen |= crew.Any(member => enemy.CanSeeGameEntity(member));
			return enemy.IsDead || crew.Any(member => member.IsDead);
		}, 90));

		Assert.DoesNotContain("Exception: ", log);
		Assert.True(seen);
		Assert.True(enemy.IsDead || crew.Any(member => member.IsDead));
		List<Encounter.Log.Record> records = Encounter.Log.Records.ToList();
		Encounter.Log.Record strike = records.First(record => record.AttackerAsAgent == enemy);
		Assert.Contains(strike.TargetAsAgent, crew);
		Assert.True(strike.Damage > 0f);
		Assert.Contains(records, shot => shot.AttackerAsAgent == strike.TargetAsAgent && shot.TargetAsAgent == enemy);
		EngineLoop.Reset();
	}

	/// <summary>
	/// With the active sensor and a blaster equipped on the ship's screens, the middle button puts
	/// the selected crew member's map in ping or blast mode and the left button uses it: the ping
	/// goes out and the blast strikes a door at the cursor, each for the item's power.
	/// </summary>
	[Fact]
	public void ThePingAndTheManualBlastSpendTheirItemsPower()
	{
		// The sensor needs a sensor mount, which the scout suit has.
		string log = NewCampaignHolding("Base active sensor", "Scout suit");
		KnowledgeManager knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
		List<CardViewControl> cards = CrewCards();
		EnginePart.Equip(cards[1], ArtifactTemplateManager.EquipTypes.PRIMARY, knowledge.GetKnownItems().First(item => item.name == "Blaster"));
		log += EnginePart.Logged(EnginePart.Deploy);
		DeadnautAgentGameEntity pinger = CrewMember(cards[0]);
		DeadnautAgentGameEntity blaster = CrewMember(cards[1]);
		int sensorPower = pinger.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING).GetPowerUseActive();
		int blasterPower = blaster.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK).GetPowerUseActive();
		Assert.True(sensorPower > 0 && blasterPower > 0);

		float reserve = 0f;
		log += EnginePart.Logged(() =>
		{
			EnginePart.PressKey(KeyCode.Alpha1 + cards[0].OrderID);
			EnginePart.PointAt(pinger.transform.position + Vector3.right * 0.4f);
			reserve = UseMode<PingInteractionMode>(pinger);
		});
		AssertSpent(sensorPower, reserve, pinger);
		Assert.Equal(1f, knowledge.StatTracker.GetTotalSumOfStat(StatTracker.Stats.SENSOR_PINGS));

		DoorGameEntity door = EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(x => x.DoorState == DoorGameEntity.DoorStates.Closed)
			.OrderBy(x => Vector3.Distance(x.transform.position, blaster.transform.position)).First();
		float doorStrength = ((ICombatTarget)door).Health;
		log += EnginePart.Logged(() =>
		{
			EnginePart.PressKey(KeyCode.Alpha1 + cards[1].OrderID);
			EnginePart.PointAt(door.transform.position);
			reserve = UseMode<ManualRangeAttackInteractionMode>(blaster);
			AssertSpent(blasterPower, reserve, blaster);
			EnginePart.RunGameTime(() => ((ICombatTarget)door).Health < doorStrength, 5);
		});

		Assert.DoesNotContain("Exception: ", log);
		Assert.True(((ICombatTarget)door).Health < doorStrength);
		EngineLoop.Reset();
	}

	/// <summary>
	/// The hack tool in the hand: the console's tag sends the crew member to it and into
	/// MapHackingGameState; there the tag of a locked door of the console's room is clicked, and the
	/// hack, paid for with the tool's power, unlocks and opens the door.
	/// </summary>
	[Fact]
	public void AConsoleHackOpensADoor()
	{
		// The tool needs a tech mount, which the hacker suit has.
		string log = NewCampaignHolding("Base hack tool", "Hacker suit");
		KnowledgeManager knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
		CardViewControl card = CrewCards()[0];
		log += EnginePart.Logged(EnginePart.Deploy);
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		DeadnautAgentGameEntity hacker = CrewMember(card);
		int toolPower = hacker.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK).GetPowerUseActive();
		// No enemy opens the door first.
		foreach (GameEntity entity in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Cast<GameEntity>().Concat(EntityManager.GetEntitiesOfType<SentinelGameEntity>()).ToList())
			entity.Delete();
		// A click on a tag also reaches the map under the pointer and selects a crew member standing
		// there, so the consoles are taken where the rest of the crew are not.
		IEnumerable<ArtifactGameEntity> consoles = EntityManager.GetEntitiesOfType<ArtifactGameEntity>().Where(x => x.GetGameModel<ArtifactGameModel>()?.name == "Console")
			.Where(x => !EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Any(crew => crew != hacker && Vector3.Distance(crew.transform.position, x.transform.position) < 0.6f))
			.OrderBy(x => Vector3.Distance(x.transform.position, hacker.transform.position)).ToList();

		ArtifactGameEntity console = null;
		DoorGameEntity door = null;
		float reserve = 0f;
		log += EnginePart.Logged(() =>
		{
			// Selected, and put beside a console the way the debug key does: the nearest console
			// from which a closed door of its room is seen near it, so the hack line is short and
			// seldom crosses a watcher; failing that, the console with the nearest such door.
			EnginePart.PressKey(KeyCode.Alpha1 + card.OrderID);
			System.Func<ArtifactGameEntity, Point> besideConsole = x => location.GetAccessiblePointsAroundPoint(location.WorldToModelPosition(x.transform.position), true, false).First();
			float doorDistance = float.MaxValue;
			foreach (ArtifactGameEntity candidate in consoles)
			{
				location.TeleportSelectedDeadnautsToCursor(besideConsole(candidate));
				System.Func<DoorGameEntity> seenDoor = () => EntityManager.GetEntitiesOfType<DoorGameEntity>()
					.Where(x => x.SeenOnceByPlayer && x.DoorState == DoorGameEntity.DoorStates.Closed && x.ConnectedPartitions.Contains(candidate.OccupiedPartition))
					.OrderBy(x => Vector3.Distance(x.transform.position, candidate.transform.position)).FirstOrDefault();
				EnginePart.RunGameTime(() => candidate.SeenOnceByPlayer && seenDoor() != null && Vector3.Distance(seenDoor().transform.position, candidate.transform.position) < 1.1f, 2);
				DoorGameEntity found = seenDoor();
				if (found != null && Vector3.Distance(found.transform.position, candidate.transform.position) < doorDistance)
				{
					door = found;
					console = candidate;
					doorDistance = Vector3.Distance(found.transform.position, candidate.transform.position);
				}
				if (doorDistance < 1.1f)
					break;
			}
			Assert.NotNull(door);
			location.TeleportSelectedDeadnautsToCursor(besideConsole(console));
			EnginePart.RunGameTime(() => false, 0.5f);
			// A console that is also cover lists its options, and the hack is picked.
			bool listsOptions = ((IGameEntityInteractable)console).UpdateInteractionText() != "hack";
			EnginePart.ClickTag(console.gameObject);
			if (listsOptions)
				EnginePart.ClickTag(console.gameObject, "hack");
			EnginePart.RunGameTime(GameStateManager.IsGameStateActive<MapHackingGameState>, 5);
			Assert.True(GameStateManager.IsGameStateActive<MapHackingGameState>());
			Assert.Same(hacker, MapHackingGameState.HackingDeadnaut);

			// A look at the network, and the door's tag clicked; an order lost to a glitch in the
			// signal, or a hack a watcher intercepts, is given again.
			EnginePart.RunGameTime(() => false, 0.5f);
			for (int attempt = 0; attempt < 6 && door.DoorState != DoorGameEntity.DoorStates.Open; attempt++)
			{
				Assert.True(GameStateManager.IsGameStateActive<MapHackingGameState>());
				float before = hacker.CurrentReserve;
				EnginePart.ClickTag(door.gameObject);
				if (!NetworkNodeGameEntity.IsGameEntityBeingHacked(door) && before == hacker.CurrentReserve)
				{
					EnginePart.RunGameTime(() => false, 1);
					continue;
				}
				reserve = before - hacker.CurrentReserve;
				EnginePart.RunGameTime(() => door.DoorState == DoorGameEntity.DoorStates.Open || !NetworkNodeGameEntity.IsGameEntityBeingHacked(door), 90);
				EnginePart.RunGameTime(() => door.DoorState == DoorGameEntity.DoorStates.Open, 1);
			}
		});

		Assert.InRange(reserve, 0.01f, toolPower);
		Assert.DoesNotContain("Exception: ", log);
		Assert.Equal(DoorGameEntity.DoorStates.Open, door.DoorState);
		Assert.False(door.IsLocked);
		Assert.Equal(1f, knowledge.StatTracker.GetTotalSumOfStat(StatTracker.Stats.DOORS_HACKED));
		EngineLoop.Reset();
	}

	/// <summary>
	/// A crew member has the short circuit flaw: the chaos poll sets it off, which cuts the power
	/// to their room and is spoken of. Rooms worn down to 15 structure sound the structure alarm,
	/// short of the ship's destruction.
	/// </summary>
	[Fact]
	public void TheChaosPollSetsOffAFlawAndLowStructureSoundsTheAlarm()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);
		LocationGameModel ship = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
		DeadnautAgentGameModel flawed = ship.Deadnauts.Keys.First();
		BackstoryManager backstory = Singleton<RootTemplateManager>.Instance.backstory;
		BackstoryFlaw shortCircuit = backstory.RegisteredFlaws.Single(flaw => flaw.flawType == FLAWS.SHORT_CIRCUIT);
		shortCircuit.ApplyBackstoryOption(backstory.RegisteredPhases.First(phase => shortCircuit.IsAvailable(phase, flawed)), flawed);
		PartitionGameModel room = ship.PointsToPartitions[ship.Deadnauts[flawed]];
		int power = ship.GetPowerInPartition(room);

		log += EnginePart.Logged(() => EnginePart.RunGameTime(() => ship.CampaignMission.Transcript.Any(line => line.Contains("short circuited")), 70));
		Assert.Contains(ship.CampaignMission.Transcript, line => line.Contains("short circuited"));
		Assert.True(ship.GetPowerInPartition(room) < power);

		Assert.False(StructureAlarm());
		foreach (PartitionGameModel partition in ship.Partitions)
			partition.StructuralIntegrity = 15;
		log += EnginePart.Logged(() => EnginePart.RunGameTime(StructureAlarm, 1));

		Assert.True(StructureAlarm());
		Assert.True(LocationGameEntity.IsLocationLoaded);
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}

	/// <summary>
	/// The crew member's power reserve fell by the item's power, less what the suit has recharged
	/// in the frames since.
	/// </summary>
	static void AssertSpent(int power, float reserveBefore, DeadnautAgentGameEntity user)
	{
		Assert.InRange(reserveBefore - user.CurrentReserve, 0.01f, power);
	}

	/// <summary>Whether the structure alarm is sounding.</summary>
	static bool StructureAlarm()
	{
		return (bool)typeof(UserInterfaceManager).GetField("playStuctureAlarm", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.GetValue(Singleton<UserInterfaceManager>.Instance);
	}

	/// <summary>
	/// A new campaign on the ship's screens, the item bought and equipped on the first crew card with
	/// the suit that mounts it; gives what the game logged.
	/// </summary>
	static string NewCampaignHolding(string itemName, string suitName)
	{
		EnginePart.StartAtMainMenu();
		EnginePart.ShipScreens();
		string log = EnginePart.Logged(() =>
		{
			EnginePart.StartNewCampaign(DebugManager.CampaignConfigs.ENHANCED);
			EnginePart.ClosePopup();
		});
		KnowledgeManager knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
		ArtifactGameModel item = Buy(knowledge, itemName);
		CardViewControl card = CrewCards()[0];
		EnginePart.Equip(card, ArtifactTemplateManager.EquipTypes.SUIT, knowledge.GetKnownItems().First(x => x.name == suitName));
		EnginePart.Equip(card, ArtifactTemplateManager.EquipTypes.PRIMARY, item);
		return log;
	}

	/// <summary>An item made from its template, offered on the market and bought into the arsenal.</summary>
	static ArtifactGameModel Buy(KnowledgeManager knowledge, string name)
	{
		ArtifactGameModel item = new ArtifactGameModel();
		item.FromTemplate(Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates.First(template => template.name == name));
		knowledge.AddItemToMarket(item);
		knowledge.ReceiveIncidentalKnowledge(item.Cost);
		knowledge.PurchaseItem(item);
		return item;
	}

	static List<CardViewControl> CrewCards()
	{
		return GameObject.FindGameObjectsWithTag("Cards").Select(x => x.GetComponent<CardViewControl>()).Where(x => x.HasLivingDeadnaut).OrderBy(x => x.OrderID).ToList();
	}

	static DeadnautAgentGameEntity CrewMember(CardViewControl card)
	{
		DeadnautAgentGameModel model = card.DockedGameObject.GetComponent<DeadnautAgentGameEntity>().GetGameModel<DeadnautAgentGameModel>();
		return EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Single(x => x.GetGameModel<DeadnautAgentGameModel>() == model);
	}

	/// <summary>
	/// The middle button held puts the map in the mode, which the left button uses; gives the
	/// crew member's power reserve just before the left click.
	/// </summary>
	static float UseMode<T>(DeadnautAgentGameEntity user) where T : InteractionMode
	{
		EngineLoop.RunFrame(0.1f);
		Input.SetMouseButton(2, true);
		EngineLoop.RunFrame(0.1f);
		Assert.True(GameEntityInteractionsRenderer.IsInteractionModeActive<T>());
		float reserve = user.CurrentReserve;
		Input.SetMouseButton(0, true);
		EngineLoop.RunFrame(0.1f);
		Input.SetMouseButton(0, false);
		Input.SetMouseButton(2, false);
		EngineLoop.RunFrame(0.1f);
		Assert.False(GameEntityInteractionsRenderer.IsInteractionModeActive());
		return reserve;
	}
}
