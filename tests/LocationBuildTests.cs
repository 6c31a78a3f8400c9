using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[EnginePart.NoExceptionLogged]
public class LocationBuildTests
{
	/// <summary>
	/// Ships of every kind and size, built in a new campaign's domain: the mission starts in the
	/// hatch room, rooms lie on the route to the destination (where sentinels and enemies are
	/// placed by criticality), the power grid has several cores to share the power among, and the
	/// corridors are the one-cell strips the entities are built from.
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
			}
		}
		UnityEngine.EngineLoop.Reset();
	}
}
