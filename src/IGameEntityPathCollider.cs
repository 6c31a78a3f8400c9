using UnityEngine;

/// <summary>
/// An entity that blocks paths through its model point while it is collidable. A static collider
/// never moves from its point.
/// </summary>
public interface IGameEntityPathCollider
{
	bool IsCollidable { get; }

	bool IsStatic { get; }

	Point Position { get; }
}
