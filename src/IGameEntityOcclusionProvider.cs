using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Supplies the model points blocked by occluders, for line of sight.
/// </summary>
public interface IGameEntityOcclusionProvider
{
	HashSet<Point> GetOccludedPoints();
}
