/*
 * Lets the player order a selected deadnaut to walk to this entity and investigate it, and reports
 * clues from the entity's artifact model. The interaction text is taken from the model's
 * manipulations and cached. Whether the interaction shows depends on the entity's visibility to
 * deadnauts, the partition state on the map, and its seen state. A static helper spawns one such
 * entity for each corpse artifact in a location and binds that artifact model to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;

public class AlienAgentGameEntity : AgentGameEntity, IGameEntityInteractable, IGameEntityInvestigateable
{
	public AlienAgentGameEntity()
	{			
	}

	
	bool IGameEntityInteractable.IsInteractable
	{
		get
		{
			return true;
		}
	}
	private string interactorText;
	string IGameEntityInteractable.UpdateInteractionText()
	{
		// Built on the first call only, so later calls return the cached text even if the model's
		// manipulations change.
		if (interactorText == null)
		{
			Dictionary<ActionManager.ACTIONS, int> manipulations = GetGameModel<ArtifactGameModel>().GetManipulations();
			// The text is whichever dictionary key enumerates first, and with no manipulations it
			// is the literal string "null".
			if (manipulations.Count > 0)
				interactorText = manipulations.Keys.First().ToString();
			else
				interactorText = "null";
		}
		return interactorText;
	}

	string[] IGameEntityInteractable.ProcessInteractionOption(string option)
	{
		// With no deadnaut selected nothing is ordered, and every path returns null.
		DeadnautAgentGameEntity selectedAgentGameEntity = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (selectedAgentGameEntity != null)
		{
			// A deadnaut that cannot take orders only flashes its disconnect icon, if it has one,
			// and gets no activities.
			if (GlitchManager.CanDeadnautReceiveOrders(selectedAgentGameEntity) == false)
			{
				AgentDisconnectUISpecialEffect uiSpecialEffect = selectedAgentGameEntity.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
				if (uiSpecialEffect != null)
				{
					uiSpecialEffect.FlashDisconnectIcon();
				}
				return null;
			}

			MoveActivity newMoveActivity = new MoveActivity(transform.position, false, 1.0f, false);
			InvestigateClueActivity newInvestigateActivity = new InvestigateClueActivity(this, false);
			// The move to this entity's position is added with last argument 0 and the
			// investigation with 1, so the deadnaut walks here and then investigates.
			selectedAgentGameEntity.Activities.Add(newMoveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
			selectedAgentGameEntity.Activities.Add(newInvestigateActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
		}
		return null;
	}

	bool IGameEntityInteractable.IsCursorInteractorOnly
	{
		get { throw new NotImplementedException(); }
	}

	IInteraction IGameEntityInteractable.DefaultInteraction
	{
		get { throw new NotImplementedException(); }
	}

	IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Static, so every instance shares the one array built lazily in GetValidGameStates.
	/// </summary>
	private static Type[] validGameStates;
	IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
	{
		throw new NotImplementedException();
	}

	Vector3 IGameEntityInteractable.InteractorWorldOrigin
	{
		get { return new Vector3(0, 0); }
	}

	Type[] IGameEntityInteractable.GetValidGameStates()
	{
		// Filled once, and every caller then receives the same array object.
		if (validGameStates == null)
		{
			validGameStates = new Type[1];
			validGameStates[0] = typeof(MapGameState);
		}
		return validGameStates;
	}

	void IGameEntityInteractable.OnInteractionMouseOver() { }
	void IGameEntityInteractable.OnInteractionMouseExit() { }

	
	bool IGameEntityInvestigateable.HasClue
	{
		get
		{
			ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
			// A missing artifact model counts as having no clue.
			return model != null && model.GetClues().Count > 0;
		}
	}

	private bool investigated = false;

	void IGameEntityInvestigateable.CluesFound()
	{
		// Removes the entity's tag and sets the flag that IsInvestigated and Investigated read.
		TagViewControl.UntagGameObject(gameObject);
		investigated = true;
	}

	Vector3 IGameEntityInvestigateable.Position { get { return transform.position; } }
	ArtifactGameModel IGameEntityInvestigateable.Model { get { return GetGameModel<ArtifactGameModel>(); } }
	bool IGameEntityInvestigateable.IsInvestigated { get { return investigated; } }

	bool IGameEntityInteractable.CheckInteractionVisibility()
	{
		if (GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
		{
			return false;
		}

		bool isMapState = GameStateManager.IsGameStateActive<MapGameState>();
		// On the map, the entity shows only when its partition is the active, previous active or
		// revealed partition.
		if (isMapState && GameEntityInteractionsRenderer.ActivePartition != OccupiedPartition && GameEntityInteractionsRenderer.PreviousActivePartition != OccupiedPartition && GameEntityInteractionsRenderer.RevealedPartition != OccupiedPartition)
		{
			return false;
		}
		// Past the visibility and partition checks, the interaction shows only once the entity has
		// been fully seen.
		return SeenState == GameEntity.SeenStates.Full;
	}

	public void GenerateAlien(AgentTemplate alienTemplate)
	{
		AlienAgentGameModel model = new AlienAgentGameModel();
		// The model is assigned before FromTemplate fills it, and FinaliseGeneration runs last.
		AssignModel(model);
		model.FromTemplate(alienTemplate, null);
		FinaliseGeneration();
	}

	public static void AddCorpsesToLocation(LocationGameEntity location)
	{
		LocationGameModel locationModel = location.GetGameModel<LocationGameModel>();
		foreach  (KeyValuePair<Point, ArtifactGameModel> pair in locationModel.ArtifactPositions)
		{
			ArtifactGameModel artifactModel = pair.Value;
			// Artifacts without a CorpseProperty get no entity.
			if (artifactModel.HasComponentProperty(typeof(CorpseProperty)) == false)
				continue;
			Vector3 wp = location.ModelToWorldPosition(pair.Key);
			// The height is set to the anchor's, so the corpse sits level with the location's
			// entity anchor.
			wp.y = location.EntityAnchor.transform.position.y;
			AlienAgentGameEntity newCorpse = EntityManager.GetNewGameEntityForWorld<AlienAgentGameEntity>(location.EntityAnchor.transform, wp, null, null);
			newCorpse.AssignModel(artifactModel);
		}
	}

	public bool Investigated
	{
		get { return investigated; }
	}
}
