using UnityEngine;

/// <summary>
/// An entity that blocks line of sight through its model point while it is occluding.
/// </summary>
public interface IGameEntityOccluder
{
	bool IsOccluding { get; }

	Point Position { get; }
}
