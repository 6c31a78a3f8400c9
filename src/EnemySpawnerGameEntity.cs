/*
 * Runs an endless coroutine that spawns enemies through the current location's portals. Each pass
 * asks the location to spawn an enemy from a random portal and plays that portal's spawn sound,
 * then waits a randomised delay. The coroutine is registered as a lifetime coroutine, so recycling
 * the entity stops it. The static helper creates a spawner under the location's anchor only when
 * the location reports at least one spawner point.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EnemySpawnerGameEntity : GameEntity
{
	/// <summary>
	/// Base wait between spawns; the random term adds -0.5 to 1.5 seconds, so the default 2 gives
	/// waits between 1.5 and 3.5 seconds.
	/// </summary>
	[SerializeField]
	private float spawnDelay = 2f;
	
	protected override void OnStart()
	{
		this.StartEntityLifetimeCoroutine(this.SpawnEnemies());
	}
	
	private IEnumerator SpawnEnemies()
	{
		while (true)
		{
			// Spawn an enemy using portal mechanism
			LocationGameEntity location = LocationGameEntity.CurrentLocation;
			if (location != null)
			{
				ArtifactGameModel enemyPortal = location.SpawnEnemyFromRandomPortal();
				if (enemyPortal != null)
				{
					PortalGameEntity portalEntity = EntityManager.ModelToEntity<PortalGameEntity>(enemyPortal);
					if (portalEntity != null)
					{
						PortalUserInterfaceObject portalUI = portalEntity.GetUserInterfaceObject<PortalUserInterfaceObject>();
						portalUI.PlayPortalSpawnSound();
					}
				}
			}
			
			// Wait with some randomness
			yield return new WaitForSeconds(this.spawnDelay + UnityEngine.Random.Range(-0.5f, 1.5f));
		}
	}
	
	public static void AddEnemySpawnerToLocation(LocationGameEntity location)
	{
		Dictionary<Point, ArtifactGameModel> spawners = location.GetEnemySpawnersAtPoints();
		if (spawners.Count > 0)
		{
			EntityManager.GetNewGameEntityForWorld<EnemySpawnerGameEntity>(location.EntityAnchor.transform);
		}
	}
}
