using UnityEngine;

/// <summary>
/// An entity drawing power from the ship. A negative level marks damaged power, zero no power.
/// </summary>
public interface IGameEntityPowered
{
	float CurrentPowerLevel { get; }

	/// <summary>
	/// Offset from the entity's position, in world space, where power lines attach.
	/// </summary>
	Vector3 PowerPointWorldOffset { get; }
}
