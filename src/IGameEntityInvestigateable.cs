using UnityEngine;

/// <summary>
/// An entity whose artifact model may carry clues that an agent finds by investigating it.
/// </summary>
public interface IGameEntityInvestigateable
{
	bool HasClue { get; }

	bool IsInvestigated { get; }

	ArtifactGameModel Model { get; }

	Vector3 Position { get; }

	/// <summary>
	/// Called once an agent has examined the entity, whether or not anything was found.
	/// </summary>
	void CluesFound();
}
