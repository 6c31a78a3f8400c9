using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[EnginePart.NoExceptionLogged]
public class LocationBuildTests
{
	/// <summary>
	/// Ships of every kind and size, built in a new campaign's domain: the mission starts in the
	/// hatch room, rooms lie on the route to the destination (where sentinels and enemies are
	/// placed by criticality), the power grid has several cores to share the power among, the
	/// corridors are the one-cell strips the entities are built from, and the furniture leaves every
	/// room's floor in one piece.
	/// </summary>
	[Fact]
	public void ShipsHaveAHatchRoomRoomsOnTheRouteSeveralPowerCoresAndOneCellCorridors()
	{
		EnginePart.StartAtMainMenu();
		EnginePart.StartNewCampaign(DebugManager.CampaignConfigs.ENHANCED);
		SectorGameModel sector = SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>();

		foreach (LocationTemplate template in Singleton<RootTemplateManager>.Instance.places.LocationIDLookup.Values)
		{
			for (int build = 0; build < 25; build++)
			{
				LocationGameModel ship = new LocationGameModel(template, sector, build / 24f);

				Assert.Equal(new[] { ship.MissionOrigin }, ship.HatchRooms);
				Dictionary<PartitionGameModel, float> criticality = ship.GetPartitionCriticality(ship.MissionOrigin, ship.MissionDestination);
				Assert.Contains(criticality, room => !room.Key.partitionForm.IsJoiningPartition && room.Key != ship.MissionOrigin &&
					room.Key != ship.MissionDestination && room.Value > 0);
				Assert.True(ship.PowerCoreDistribution.Count > 1);
				Assert.All(ship.Partitions.Where(p => p.partitionForm.IsJoiningPartition), corridor => Assert.Equal(1f, Math.Min(corridor.w, corridor.h)));
				// No furniture cuts a room in two or walls a cell in: the cells of a room that nothing
				// blocks (a power control is stepped on) are joined along rows and columns.
				foreach (PartitionGameModel room in ship.Partitions.Where(p => !p.partitionForm.IsJoiningPartition))
				{
					List<Point> open = ship.PartitionPoints[room].Where(cell => !ship.ArtifactPositions.TryGetValue(cell, out ArtifactGameModel item)
						|| item.Profile == ArtifactTemplateManager.FurnitureProfiles.NONE || item.GetHackableStates().Contains(HackableStates.BOOST_POWER)).ToList();
					HashSet<Point> joined = new HashSet<Point> { open[0] };
					for (int added = 1; added > 0; )
						added = open.Where(cell => !joined.Contains(cell) && joined.Any(x => Point.Distance(x, cell) == 1f)).ToList().Count(joined.Add);
					Assert.Equal(open.Count, joined.Count);
				}
			}
		}
		UnityEngine.EngineLoop.Reset();
	}
}
