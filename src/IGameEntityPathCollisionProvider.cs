using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Supplies the model points blocked by path colliders, for path finding.
/// </summary>
public interface IGameEntityPathCollisionProvider
{
	HashSet<Point> GetBlockedPoints();
}
