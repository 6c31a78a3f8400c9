using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entity the player can tag and give orders on: its tag text, the options its tag offers, the
/// game states it is shown in and the interactions agents can carry out on it from the points next
/// to it.
/// </summary>
public interface IGameEntityInteractable
{
	bool IsInteractable { get; }

	bool IsCursorInteractorOnly { get; }

	/// <summary>
	/// Offset from the entity's position, in world space, where the tag and hack lines attach.
	/// </summary>
	Vector3 InteractorWorldOrigin { get; }

	IInteraction DefaultInteraction { get; }

	IEnumerable<IInteraction> GetPossibleInteractions();

	/// <summary>
	/// The model points an agent can stand on to interact; a partition given narrows them to that
	/// partition's cells.
	/// </summary>
	IEnumerable<Point> GetAccessiblePoints(PartitionGameEntity activePartition);

	string UpdateInteractionText();

	/// <summary>
	/// Carries out the chosen tag option. Returns the sub-options to show next, or null.
	/// </summary>
	string[] ProcessInteractionOption(string option);

	Type[] GetValidGameStates();

	void OnInteractionMouseOver();

	void OnInteractionMouseExit();

	bool CheckInteractionVisibility();
}
