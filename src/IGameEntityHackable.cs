using UnityEngine;

/// <summary>
/// An entity that can be hacked from the ship's network during map hacking.
/// </summary>
public interface IGameEntityHackable
{
	bool CanBeHacked { get; }

	bool IsHacked { get; }

	/// <summary>
	/// How hard the hack is; the HACK manipulation challenge of the entity's artifact, scaled by
	/// the entity.
	/// </summary>
	float HackChallengeScore { get; }

	/// <summary>
	/// What is left of the hack's cost; it runs down while the hack is in progress.
	/// </summary>
	float HackResistance { get; set; }

	/// <summary>
	/// The partition whose network node the hack goes through.
	/// </summary>
	PartitionGameEntity OccupiedPartition { get; }

	bool UseHackPositionOverride { get; }

	Vector3 HackPositionOverride { get; }

	void OnSuccessfulHack(float hackSkill);

	void OnUndoneHack();

	void ResetHack();
}
