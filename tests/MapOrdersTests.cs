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
		Point point = location.GetAvailableCellsInPartition(location.StartingPartition).Where(cell => crew.All(member => Point.Distance(cell, member.ModelPosition) >= 2f))
			.OrderBy(cell => crew.Min(member => Point.Distance(cell, member.ModelPosition))).First();
		EnemyAgentGameEntity enemy = PlaceEnemy(point);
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
	/// goes out a little away from an enemy whom the crew cannot see and scans it, but not an unseen
	/// enemy beyond its reach, and the blast strikes a door at the cursor, each for the item's power.
	/// The crew member's intuition finds an unseen enemy near them only once 20 seconds have passed
	/// since the location loaded.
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
		// On the map the crew panel shows the selected crew member's item in the selected slot: the
		// weapon icon is lit only when that item takes a weapon mount.
		ArtifactGameModel slotItem = CharacterBezelWorldControl.CurrentEquipItem;
		TextureViewControl weaponIcon = UnityEngine.Object.FindObjectsOfType<TextureViewControl>().Single(x => x.name == "weaponSlotsTexture");
		Assert.Equal(slotItem != null && slotItem.GetAttachPointsRequired().GetValueOrDefault(ArtifactTemplateManager.AttachmentTypes.WEAPONS) > 0 ? 1f : 0.75f, weaponIcon.MaterialBlockAlpha);
		DeadnautAgentGameEntity pinger = CrewMember(cards[0]);
		DeadnautAgentGameEntity blaster = CrewMember(cards[1]);
		int sensorPower = pinger.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING).GetPowerUseActive();
		int blasterPower = blaster.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK).GetPowerUseActive();
		Assert.True(sensorPower > 0 && blasterPower > 0);

		// An enemy in the next room, within two units of the pinger and out of the crew's sight; the
		// ping is aimed half a unit from it, within the unit the booster's range of 20 gives the
		// sweep, and a second unseen enemy stands three units from where it is aimed.
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		float loaded = TimeManager.TimeInMilliseconds;
		List<DeadnautAgentGameEntity> crew = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();
		// No enemy of the mission's comes between the crew and their orders, and the crew only return
		// fire, so none fires on the enemies the ping shows.
		EnginePart.DeleteEnemies();
		foreach (DeadnautAgentGameEntity member in crew)
			member.SetReactionRule((int)AttackerReactionRules.ReturnFire);
		// The sensor reaches two units, so the pinger is put, as the debug key does, on a free cell of
		// the hatch room about a unit from the rooms beyond it.
		List<Point> beyondHatchRoom = location.Partitions.Values.Where(x => x != location.StartingPartition).SelectMany(x => location.GetAvailableCellsInPartition(x)).ToList();
		EnginePart.PressKey(KeyCode.Alpha1 + cards[0].OrderID);
		location.TeleportSelectedDeadnautsToCursor(location.GetAvailableCellsInPartition(location.StartingPartition).Where(cell => !crew.Any(x => x.ModelPosition == cell))
			.OrderBy(cell => Mathf.Abs(beyondHatchRoom.Min(other => Point.Distance(cell, other)) - 6f)).First());
		List<Point> unseen = beyondHatchRoom.Where(cell => !crew.Any(x => location.AreWorldPointsVisible(x.transform.position, location.ModelToWorldPosition(cell), out bool diagonal))).ToList();
		Point hidden = unseen.Where(cell => Vector3.Distance(location.ModelToWorldPosition(cell), pinger.transform.position) < 2f)
			.OrderBy(cell => Vector3.Distance(location.ModelToWorldPosition(cell), pinger.transform.position)).First();
		EnemyAgentGameEntity enemy = PlaceEnemy(hidden);
		Vector3 aim = enemy.transform.position + (pinger.transform.position - enemy.transform.position).normalized * 0.5f;
		EnemyAgentGameEntity beyond = PlaceEnemy(unseen.OrderBy(cell => Mathf.Abs(Vector3.Distance(location.ModelToWorldPosition(cell), aim) - 3f)).First());
		// No intuition in the first 20 seconds.
		Assert.DoesNotContain(true, Enumerable.Range(0, 1000).Select(x => SenseManager.TrySense(pinger)).ToList());

		float reserve = 0f;
		log += EnginePart.Logged(() =>
		{
			EnginePart.PressKey(KeyCode.Alpha1 + cards[0].OrderID);
			EnginePart.PointAt(aim);
			reserve = UseMode<PingInteractionMode>(pinger);
			AssertSpent(sensorPower, reserve, pinger);
			EnginePart.RunGameTime(() => false, 3);
		});
		Assert.Equal(1f, knowledge.StatTracker.GetTotalSumOfStat(StatTracker.Stats.SENSOR_PINGS));
		Assert.True(PingSpecialEffect.IsScannedEntity(enemy));
		Assert.False(PingSpecialEffect.IsScannedEntity(beyond));
		enemy.Delete();
		beyond.Delete();

		// The blaster is put beside the nearest closed door, square to it, as the debug key does, so
		// no wall beside the door takes the shot; a door the pinged enemy began to open reads closed
		// while it swings, and the shot would pass through it.
		(DoorGameEntity door, Point front) = EntityManager.GetEntitiesOfType<DoorGameEntity>()
			.Where(x => x.DoorState == DoorGameEntity.DoorStates.Closed && !x.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating)
			.SelectMany(x => location.GetAccessiblePointsAroundPoint(location.WorldToModelPosition(x.transform.position), true, true).Select(cell => (x, cell)))
			.OrderBy(pair => Vector3.Distance(pair.x.transform.position, blaster.transform.position)).First();
		EnginePart.PressKey(KeyCode.Alpha1 + cards[1].OrderID);
		location.TeleportSelectedDeadnautsToCursor(front);
		float doorStrength = ((ICombatTarget)door).Health;
		log += EnginePart.Logged(() =>
		{
			EnginePart.PointAt(door.transform.position + Vector3.up * 0.05f);
			reserve = UseMode<ManualRangeAttackInteractionMode>(blaster);
			AssertSpent(blasterPower, reserve, blaster);
			EnginePart.RunGameTime(() => ((ICombatTarget)door).Health < doorStrength, 5);
		});

		Assert.True(((ICombatTarget)door).Health < doorStrength);

		// Once 20 seconds have passed, the intuition finds an unseen enemy in a room next to the
		// pinger's, at the chance the pinger's intuition gives.
		log += EnginePart.Logged(() => EnginePart.RunGameTime(() => TimeManager.TimeInMilliseconds - loaded > 20000f, 25));
		PartitionGameModel pingerRoom = location.GetGameModel<LocationGameModel>().DNRoomLookup.First(x => x.Value.Contains(pinger.GetGameModel<DeadnautAgentGameModel>())).Key;
		// The first attempt after the quiet start rolls; the next waits another 20 seconds.
		SenseManager.TrySense(pinger);
		EnemyAgentGameEntity sensed = PlaceEnemy(unseen.First(cell => SenseManager.GetConnectingRooms(pingerRoom).Contains(location.GetPartitionByModelPosition(cell).GetGameModel<PartitionGameModel>())));
		Assert.DoesNotContain(true, Enumerable.Range(0, 1000).Select(x => SenseManager.TrySense(pinger)).ToList());
		Assert.Contains(true, Enumerable.Range(0, 1000).Select(x => SenseManager.DoSense(pinger, SenseManager.Senses.ENEMY_NEAR)).ToList());
		Assert.Equal(GameEntity.SeenStates.Full, sensed.SeenState);
		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}

	/// <summary>An enemy of the mission's kind put on the cell.</summary>
	static EnemyAgentGameEntity PlaceEnemy(Point cell)
	{
		EnemyAgentGameModel model = new EnemyAgentGameModel(DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.Values.First());
		Assert.True(LocationGameEntity.CurrentLocation.CreateAndPlaceEnemy(cell, model, skipDeadnautCheck: true));
		return EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Single(x => x.GetGameModel<EnemyAgentGameModel>() == model);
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
		EnginePart.DeleteEnemies();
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
		// The short circuit is the crew's only flaw.
		EnginePart.ClearFlaws(ship.Deadnauts.Keys);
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
	/// A new player's first mission, the map's help closed as a player closes it: a crew member is
	/// selected by key and by a click; a held Tab shows the tags of their room; the stim of the first
	/// slot is taken; a middle click on another crew member casts the field on them; a right click
	/// across the room walks them there; a door's tag opens or closes the door, and a power
	/// controller's tag changes the power of its core.
	/// </summary>
	[Fact]
	public void ANewPlayerGivesOrdersOnTheMapOfTheFirstMission()
	{
		// The field needs a defense mount, which the shield suit has.
		string log = NewCampaignHolding("Base field", "Shield suit");
		List<CardViewControl> cards = CrewCards();
		EnginePart.CabinAwayFromMap();
		log += EnginePart.Logged(EnginePart.Deploy);
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		DeadnautAgentGameEntity caster = CrewMember(cards[0]);
		DeadnautAgentGameEntity other = CrewMember(cards[1]);
		// Random crew take flaws to pay for their training.
		Assert.Contains(Enumerable.Range(0, 10).Select(x => Singleton<RootTemplateManager>.Instance.rosterManager.GenerateRandomDeadnaut(false, new DeadnautAgentGameModel[0])), member => member.Flaws.Any());
		// The signal's glitches are switched off, as the debug key does, so no order is lost to a
		// weak signal, and no enemy interrupts the orders.
		GlitchManager.DisableGlitching = true;
		EnginePart.DeleteEnemies();
		System.Func<DeadnautAgentGameEntity> selected = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>;
		// An inner wall of the hatch room may hide its door, or the crew from each other, where they
		// start, so the crew member is put, as the debug key does, in front of the door, and the
		// other beside them.
		System.Func<Point, IEnumerable<Point>> besideInRoom = cell => location.GetAccessiblePointsAroundPoint(cell, true).Where(x => location.GetPartitionByModelPosition(x) == location.StartingPartition);
		Point front = EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(x => x.ConnectedPartitions.Contains(location.StartingPartition))
			.SelectMany(x => besideInRoom(location.WorldToModelPosition(x.transform.position))).First();
		EnginePart.PressKey(KeyCode.Alpha1 + cards[0].OrderID);
		location.TeleportSelectedDeadnautsToCursor(front);
		EnginePart.PressKey(KeyCode.Alpha1 + cards[1].OrderID);
		location.TeleportSelectedDeadnautsToCursor(besideInRoom(front).First());
		log += EnginePart.Logged(() => EnginePart.RunGameTime(() => false, 1));
		// Side by side, the crew member is not isolated.
		caster.GetGameModel<AgentGameModel>().UpdateSituationalFactors();
		Assert.Equal(0, caster.GetGameModel<AgentGameModel>().SituationEnvironment[AgentManager.SituationFactors.ISOLATION]);
		// The power controller farthest from the crew with a free cell beside it, and where there is
		// one a free cell beyond it too: from there a crew member steps onto the controller (a walk
		// stops short of a cell before a blocked one).
		System.Func<GameEntity, Point> cellOf = x => location.WorldToModelPosition(x.transform.position);
		(PowerControllerGameEntity controller, Point beside) = EntityManager.GetEntitiesOfType<PowerControllerGameEntity>().Where(x => !location.IsPointBlocked(cellOf(x)))
			.SelectMany(x => location.GetAccessiblePointsAroundPoint(cellOf(x), true, true).Select(near => (x, near)))
			.OrderBy(pair => location.IsPointBlocked(new Point(2 * cellOf(pair.x).X - pair.near.X, 2 * cellOf(pair.x).Y - pair.near.Y)))
			.ThenByDescending(pair => Vector3.Distance(pair.x.transform.position, caster.transform.position)).First();
		PartitionGameEntity controllerRoom = location.GetPartitionForWorldPosition(controller.transform.position);
		int corePower = location.GetPowerInCore(controllerRoom);

		log += EnginePart.Logged(() =>
		{
			EnginePart.PressKey(KeyCode.Alpha1 + cards[1].OrderID);
			Assert.Same(other, selected());
			EnginePart.ClickAt(caster.transform.position, 0);
			Assert.Same(caster, selected());

			// The tags of the hatch room show while the pointer is over it; with the pointer off the
			// ship, only a held Tab shows them.
			List<IGameEntityInteractable> tagged = UnityEngine.Object.FindObjectsOfType<TagViewControl>().Where(x => x.AttachedGameObject != null).Select(x => x.AttachedGameObject.GetComponent<GameEntity>())
				.Where(x => x is DoorGameEntity door ? door.ConnectedPartitions.Contains(location.StartingPartition) : location.GetPartitionForWorldPosition(x.transform.position) == location.StartingPartition)
				.Cast<IGameEntityInteractable>().Where(x => x.CheckInteractionVisibility()).ToList();
			Assert.NotEmpty(tagged);
			EnginePart.ClickAt(new Vector3(-20f, 0f, 0f), 0);
			Assert.DoesNotContain(tagged, x => x.CheckInteractionVisibility());
			Input.SetKey(KeyCode.Tab, true);
			EngineLoop.RunFrame(0.1f);
			Assert.All(tagged, x => Assert.True(x.CheckInteractionVisibility()));
			Input.SetKey(KeyCode.Tab, false);
			EngineLoop.RunFrame(0.1f);

			EnginePart.Click(EnginePart.StimSlotButton(0));
			Assert.Contains(caster.GetGameModel<DeadnautAgentGameModel>().Buffs, x => x is StimBuff);
			EnginePart.ClickAt(other.transform.position, 2);
			Assert.True(CastFieldsActivity.IsEntityFielded(other));

			// A right click on a free cell of the room in the pointer's sight, two cells along a row or a
			// column, walks the crew member there (or beside it, where furniture stops the walk short).
			// In frames of a tenth of a second a walk crosses into a cell exactly on its edge and may
			// look at the cell after it, so a walk that turns beside a blocked cell stops short: the
			// crew member is first put, as the debug key does, where a straight walk over free cells
			// ends nearest the door (not in front of it, where the click meets the door), and away from
			// the camera, so they do not stand in the pointer's way.
			HashSet<Point> open = new HashSet<Point>(location.GetAvailableCellsInPartition(location.StartingPartition));
			open.ExceptWith(EntityManager.GetEntitiesOfType<AgentGameEntity>().Where(x => x != caster).Select(x => x.ModelPosition));
			HashSet<Point> free = new HashSet<Point>(FloorInSight(location.StartingPartition));
			free.IntersectWith(open);
			Vector3 camera = CameraManager.Camera.transform.position;
			(Point from, Point across) = open.SelectMany(cell => new[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) }
				.Where(step => open.Contains(cell + step) && free.Contains(cell + step * 2) && cell + step * 2 != front).Select(step => (from: cell, across: cell + step * 2)))
				.Where(pair => Along(location.ModelToWorldPosition(pair.from) - location.ModelToWorldPosition(pair.across), camera - location.ModelToWorldPosition(pair.across)) <= 0f)
				.OrderBy(pair => Point.Distance(pair.across, front)).First();
			location.TeleportSelectedDeadnautsToCursor(from);
			EnginePart.ClickAt(location.ModelToWorldPosition(across), 1);
			Assert.True(caster.Activities.IsPerformingActivity<MoveActivity>());
			EnginePart.RunGameTime(() => !caster.Activities.IsPerformingActivity<MoveActivity>(), 20);
			Assert.InRange(Point.Distance(caster.ModelPosition, across), 0f, 1.5f);

			// The tagged door of the room nearest the crew member opened, or closed, by its tag.
			DoorGameEntity door = null;
			EnginePart.RunGameTime(() => (door = EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(x => x.ConnectedPartitions.Contains(location.StartingPartition)
				&& UnityEngine.Object.FindObjectsOfType<TagViewControl>().Any(tag => tag.AttachedGameObject == x.gameObject))
				.OrderBy(x => Vector3.Distance(x.transform.position, caster.transform.position)).FirstOrDefault()) != null, 5);
			DoorGameEntity.DoorStates doorState = door.DoorState;
			Assert.True(GivenUntilDone(() => EnginePart.ClickTag(door.gameObject), () => door.DoorState != doorState, 90));

			// The other crew member, put beside the power controller as the debug key does, clicks
			// its tag and the first option it offers.
			EnginePart.PressKey(KeyCode.Alpha1 + cards[1].OrderID);
			location.TeleportSelectedDeadnautsToCursor(beside);
			EnginePart.RunGameTime(() => UnityEngine.Object.FindObjectsOfType<TagViewControl>().Any(x => x.AttachedGameObject == controller.gameObject), 5);
			Assert.True(GivenUntilDone(() =>
			{
				EnginePart.ClickTag(controller.gameObject);
				EnginePart.ClickTag(controller.gameObject, UnityEngine.Object.FindObjectsOfType<TagViewControl>().First(x => x.AttachedGameObject == controller.gameObject && x.Text != "power").Text);
			}, () => location.GetPowerInCore(controllerRoom) != corePower, 10));

			// A tag taken away, as a blown door's or a searched artifact's is, takes its open option list with it.
			EnginePart.ClickTag(controller.gameObject);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<TagViewControl>(), x => x.AttachedGameObject == controller.gameObject && x.Text != "power");
			TagViewControl.UntagGameObject(controller.gameObject);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<TagViewControl>(), x => x.AttachedGameObject == controller.gameObject);
		});

		Assert.DoesNotContain("Exception: ", log);
		EngineLoop.Reset();
	}

	/// <summary>
	/// On the map of the first mission, D pans the game camera, Z orbits it a quarter turn about
	/// what it looks at, and the wheel over the map zooms it in a step; the power overlay's button
	/// shows the power network and hides it again.
	/// </summary>
	[Fact]
	public void TheMapCameraPansOrbitsAndZoomsAndAnOverlayToggles()
	{
		string log = EnginePart.StartMission(DebugManager.CampaignConfigs.ENHANCED);
		Transform camera = CameraManager.Camera.transform;
		bool powerShown = NodeGameEntity.GetNodeGraphVisibility<PowerNodeGameEntity>();
		ButtonWorldControl overlay = EnginePart.OverlayButton(OverlaysInteractionHandler.Overlays.PowerNodes);
		log += EnginePart.Logged(() =>
		{
			// The pointer over the middle of the map, away from its panning edges.
			EnginePart.PointAt(LocationGameEntity.CurrentLocation.StartingPartition.transform.position);
			EnginePart.RunGameTime(() => false, 1);
			Vector3 position = camera.position;
			Input.SetKey(KeyCode.D, true);
			EnginePart.RunGameTime(() => false, 0.5f);
			Input.SetKey(KeyCode.D, false);
			EngineLoop.RunFrame(0.1f);
			Assert.True(Along(camera.position - position, camera.right) > 0.1f);

			Vector3 facing = Level(camera.forward);
			EnginePart.PressKey(KeyCode.Z);
			EnginePart.RunGameTime(() => false, 1);
			Assert.InRange(Along(Level(camera.forward), facing), -0.01f, 0.01f);

			position = camera.position;
			Input.SetAxis("Mouse ScrollWheel", 1f);
			EnginePart.RunGameTime(() => false, 1);
			Assert.True(Along(camera.position - position, camera.forward) > 1f);

			EnginePart.Click(overlay);
			Assert.NotEqual(powerShown, NodeGameEntity.GetNodeGraphVisibility<PowerNodeGameEntity>());
			EnginePart.RunGameTime(() => false, 1);
			EnginePart.Click(overlay);
			Assert.Equal(powerShown, NodeGameEntity.GetNodeGraphVisibility<PowerNodeGameEntity>());
		});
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

	/// <summary>The cells of the room whose floor the pointer's ray over them meets first: nothing stands on them.</summary>
	static IEnumerable<Point> FloorInSight(PartitionGameEntity room)
	{
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		return location.GetAvailableCellsInPartition(room).Where(cell => Physics.Raycast(CameraManager.Camera.ScreenPointToRay(CameraManager.Camera.WorldToScreenPoint(location.ModelToWorldPosition(cell))),
			out RaycastHit hit, 2048f) && hit.collider.gameObject == room.gameObject);
	}

	/// <summary>
	/// An order given until it is carried out, at most three times, as a player gives it again when
	/// a crew member stops short of it; gives whether it was carried out.
	/// </summary>
	static bool GivenUntilDone(System.Action order, System.Func<bool> done, float seconds)
	{
		for (int attempt = 0; attempt < 3 && !done(); attempt++)
		{
			order();
			EnginePart.RunGameTime(done, seconds);
		}
		return done();
	}

	/// <summary>How far the move goes along the direction, of unit length.</summary>
	static float Along(Vector3 move, Vector3 direction)
	{
		return move.x * direction.x + move.y * direction.y + move.z * direction.z;
	}

	/// <summary>The direction turned level, of unit length.</summary>
	static Vector3 Level(Vector3 direction)
	{
		return new Vector3(direction.x, 0f, direction.z).normalized;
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
		// The crew carry no flaws, so no order is ignored or undone by one.
		EnginePart.ClearFlaws(SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().AllDeadnauts);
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
