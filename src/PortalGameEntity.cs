/*
 * A portal is a combat target created at enemy spawner points inside accessible rooms. It replaces
 * each hit with a small fixed amount, and when its 100 health runs out it removes its artifact
 * from the location model, starts a fade-out of its mesh and recycles itself. It registers no
 * attackers, and it reports no attacker as hostile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PortalGameEntity : GameEntity, Combat.ICombatTarget
{
	/// <summary>
	/// At 3.6 to 4.4 per hit, 23 to 28 hits bring it to zero.
	/// </summary>
	float health = 100f;

	#region ICombatTarget members

	/// <summary>
	/// One empty array shared by all portals; AddAttacker and RemoveAttacker ignore their input, so
	/// it stays empty.
	/// </summary>
	static Combat.ICombatAttacker[] portalAttackersCache = new Combat.ICombatAttacker[0];
	IEnumerable<Combat.ICombatAttacker> Combat.ICombatTarget.Attackers { get { return portalAttackersCache; } }

	void Combat.ICombatTarget.AddAttacker(Combat.ICombatAttacker attacker) { }

	void Combat.ICombatTarget.RemoveAttacker(Combat.ICombatAttacker attacker) { }

	Combat.Defence Combat.ICombatTarget.GetDefence()
	{
		// A default defence is returned with both parameters set to zero.
		Combat.DefaultDefence defence = new Combat.DefaultDefence();
		defence.SetDefenceParameters(0, 0);
		return defence;
	}

	void Combat.ICombatTarget.TakeDamage(float damage)
	{
		GetUserInterfaceObject<PortalUserInterfaceObject>().DoTakeDamageFlash();

		// the incoming damage is replaced by a fixed, slightly randomised amount
		damage = 4 * Random.Range(0.9f, 1.1f);

		// Clamped at 0 so IsValidTarget reports false from the first hit that empties health.
		health = Mathf.Max(0, health - damage);
		if (health <= 0)
		{
			// remove the portal's artifact from the model - it is now destroyed
			if (GameModel != null) {
				LocationGameEntity.CurrentLocation.RemoveArtifactFromModel(GetGameModel<ArtifactGameModel>());
			}

			LocationUserInterfaceObject location = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
			PortalUserInterfaceObject userInterfaceObject = this.GetUserInterfaceObject<PortalUserInterfaceObject>();
			location.PlayFadeOutAnimationForMeshAndMaterial(
				userInterfaceObject.GetComponent<MeshFilter>().sharedMesh,
				userInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial,
				userInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"),
				userInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"),
				userInterfaceObject.transform.position,
				userInterfaceObject.transform.rotation);

			// The fade-out is started from mesh, material values and transform read before Recycle
			// is called.
			Recycle(false);
		}
	}

	void Combat.ICombatTarget.ApplyAttackEffects(Combat.Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Combat.Projectile projectile)
	{
	}

	bool Combat.ICombatTarget.IsValidTarget
	{
		get
		{
			if (health <= 0)
			{
				return false;
			}

			// Also invalid once the entity manager no longer holds this entity.
			if (!EntityManager.DoesEntityExist(this))
			{
				return false;
			}

			return true;
		}
	}

	Vector3 Combat.ICombatTarget.Position
	{
		get
		{
			return transform.position;
		}
	}

	bool Combat.ICombatTarget.DoHitCheck(Combat.Projectile projectile)
	{
		return DoHitCheckOnGameEntity(projectile);
	}
	float Combat.ICombatTarget.Health
	{
		get
		{
			return health;
		}
	}

	bool Combat.ICombatTarget.IsHostileToAttacker(Combat.ICombatAttacker attacker)
	{
		return false;
	}
	#endregion

	/// <summary>
	/// Spawner points without a valid substitute cell are skipped, as are cells in partitions
	/// flagged as corridors or not accessible. The same position set is handed to every
	/// substitution check.
	/// </summary>
	public static void AddPortalsToLocation(LocationGameEntity location)
	{
		var spawners = location.GetEnemySpawnersAtPoints();
		var modelPositions = new HashSet<Point>();
		
		foreach (var pair in spawners)
		{
			Point modelPoint = pair.Key;
			ArtifactGameModel artifact = pair.Value;

			Point validPoint = Point.Empty;
			if (!location.CheckAndSubstitutePlacementPoint(modelPoint, out validPoint, modelPositions))
            {
                continue;
            }
            
			PartitionGameEntity partition = location.GetPartitionForModelPoint(validPoint);
			if (partition.IsCorridor || !partition.IsAccessible)
            {
                continue;
            }

			EntityManager.GetNewGameEntityForWorld<PortalGameEntity>(
				location.EntityAnchor.transform,
				location.ModelToWorldPosition(validPoint),
				artifact);
		}
	}

	/// <summary>
	/// Reveals the portal's visuals, then has the first deadnaut that can see it react.
	/// </summary>
	public override void OnFirstSightingByPlayer()
	{
		PortalUserInterfaceObject uiOb = GetUserInterfaceObject<PortalUserInterfaceObject>();
		uiOb.RevealPortal();

        IEnumerable<DeadnautAgentGameEntity> deadnauts = this.GetGameEntitiesVisibleTo().OfType<DeadnautAgentGameEntity>();
        if (deadnauts.Any())
		{
			deadnauts.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.PORTAL_REVEALED);
		}
	}
}
