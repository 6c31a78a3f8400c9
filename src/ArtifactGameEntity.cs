using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// An artifact placed in a ship's rooms: consoles, furniture, cover, clue holders and loot. The
/// entity's model is the ArtifactGameModel placed at its point of the location; the hatch is the
/// one artifact entity without a model.
/// </summary>
public class ArtifactGameEntity : GameEntity, IGameEntityInteractable, IGameEntityInvestigateable, IGameEntityPathCollider
{
	private const string interactKeyword = "interact";
	private const string investigateKeyword = "investigate";
	private const string downloadKeyword = "download";
	private const string hackKeyword = "hack";
	private const string coverKeyword = "cover";

	/// <summary>
	/// Consoles are the artifacts a deadnaut jacks into the ship's network from; the network lines
	/// are drawn to artifacts of this name too.
	/// </summary>
	private const string consoleName = "Console";

	private static Type[] validGameStates;

	private bool investigated = false;

	/// <summary>
	/// The partition the artifact stands in, or null while no location is loaded.
	/// </summary>
	public PartitionGameEntity OccupiedPartition
	{
		get
		{
			if (!LocationGameEntity.IsLocationLoaded)
			{
				return null;
			}
			return LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
		}
	}

	/// <summary>
	/// Places an entity for every piece of furniture in the location's model. Power controllers
	/// get their own entity; doors, corpses, sentinels, spawners, start markers and mysterious
	/// artifacts are placed by their own entities.
	/// </summary>
	public static void AddArtifactsToLocation(LocationGameEntity location)
	{
		Dictionary<Point, ArtifactGameModel> furniture = location.GetFurnitureAtPoints();
		Dictionary<Point, ArtifactGameModel> powerControllers = location.GetPowerControllersAtPoints();

		foreach (KeyValuePair<Point, ArtifactGameModel> kvp in furniture)
		{
			// A point outside every partition has no room to show the artifact in.
			if (location.GetPartitionForModelPoint(kvp.Key) == null)
			{
				continue;
			}

			Vector3 position = location.ModelToWorldPosition(kvp.Key);
			if (powerControllers.ContainsKey(kvp.Key))
			{
				EntityManager.GetNewGameEntityForWorld<PowerControllerGameEntity>(location.ArtifactAnchor.transform, position, kvp.Value);
			}
			else
			{
				ArtifactGameEntity artifact = EntityManager.GetNewGameEntityForWorld<ArtifactGameEntity>(location.ArtifactAnchor.transform, position, kvp.Value);
				ArtifactUserInterfaceObject artifactUserInterfaceObject = artifact.GetUserInterfaceObject<ArtifactUserInterfaceObject>();
				if (artifactUserInterfaceObject != null)
				{
					artifactUserInterfaceObject.PickVariantMesh();
				}
			}
		}
	}

	/// <summary>
	/// Takes a destroyed or removed artifact out of the current location's model, so its point is
	/// free again. A null artifact, or no loaded location, does nothing.
	/// </summary>
	public static void RemovePlacedArtifactFromLocation(ArtifactGameModel artifact)
	{
		if (artifact == null || !LocationGameEntity.IsLocationLoaded)
		{
			return;
		}
		LocationGameEntity.CurrentLocation.RemoveArtifactFromModel(artifact);
	}

	/// <summary>
	/// The HACK manipulation challenge of the entity's artifact. False, with a challenge of 0, when
	/// the entity has no artifact model or the artifact cannot be hacked.
	/// </summary>
	public static bool GetHackChallenge(GameEntity entity, out int challenge)
	{
		challenge = 0;
		ArtifactGameModel model = entity.GetGameModel<ArtifactGameModel>();
		if (model == null)
		{
			return false;
		}
		return model.GetManipulations().TryGetValue(ActionManager.ACTIONS.HACK, out challenge);
	}

	public override void ResetGameEntity()
	{
		// A pooled artifact comes back for a new placement, so its clues are unexamined again.
		investigated = false;
	}

	#region Options
	private bool IsConsole
	{
		get
		{
			ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
			return model != null && model.name == consoleName;
		}
	}

	/// <summary>
	/// Low furniture, half or quarter height, is cover an agent can crouch behind.
	/// </summary>
	private bool ProvidesCover
	{
		get
		{
			ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
			if (model == null)
			{
				return false;
			}
			switch (model.Profile)
			{
				case ArtifactTemplateManager.FurnitureProfiles.HALF_CENTRE:
				case ArtifactTemplateManager.FurnitureProfiles.HALF_SIDE:
				case ArtifactTemplateManager.FurnitureProfiles.QUARTER_CENTRE:
				case ArtifactTemplateManager.FurnitureProfiles.QUARTER_SIDE:
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Clues on an artifact that can be downloaded from are downloaded rather than investigated.
	/// </summary>
	private bool IsDownload
	{
		get
		{
			ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
			return model != null && model.GetManipulations().ContainsKey(ActionManager.ACTIONS.DOWNLOAD);
		}
	}

	private List<string> GetOptions()
	{
		List<string> options = new List<string>();
		IGameEntityInvestigateable investigateable = this;
		if (investigateable.HasClue && !investigated)
		{
			options.Add(IsDownload ? downloadKeyword : investigateKeyword);
		}
		if (IsConsole)
		{
			options.Add(hackKeyword);
		}
		if (ProvidesCover)
		{
			options.Add(coverKeyword);
		}
		return options;
	}

	private Point ModelPosition
	{
		get { return LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position); }
	}

	/// <summary>
	/// Finds the point next to the artifact the agent can reach first.
	/// </summary>
	private bool GetAccessPoint(AgentGameEntity agent, out Point accessPoint)
	{
		return LocationGameEntity.CurrentLocation.GetClosestAccessiblePointNextToPointFromPoint(agent.ModelPosition, ModelPosition, out accessPoint);
	}
	#endregion

	#region IGameEntityInteractable
	bool IGameEntityInteractable.IsInteractable
	{
		get { return GetOptions().Count > 0; }
	}

	bool IGameEntityInteractable.IsCursorInteractorOnly
	{
		get { return false; }
	}

	Vector3 IGameEntityInteractable.InteractorWorldOrigin
	{
		get { return new Vector3(0, 0.115f, 0); }
	}

	IInteraction IGameEntityInteractable.DefaultInteraction
	{
		get
		{
			if (!ProvidesCover)
			{
				return null;
			}
			UseCoverGameEntityInteraction interaction = new UseCoverGameEntityInteraction();
			interaction.SetInteractor(this);
			return interaction;
		}
	}

	IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
	{
		IInteraction defaultInteraction = (this as IGameEntityInteractable).DefaultInteraction;
		if (defaultInteraction == null)
		{
			return new IInteraction[0];
		}
		return new IInteraction[] { defaultInteraction };
	}

	IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
	{
		IEnumerable<Point> points = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(ModelPosition, true);
		if (activePartition != null)
		{
			// When a partition is active, only access points inside that partition are offered.
			points = points.Intersect(LocationGameEntity.CurrentLocation.GetAllCellsInPartition(activePartition));
		}
		return points;
	}

	/// <summary>
	/// A single option is shown as it is; several are gathered under one tag that lists them.
	/// </summary>
	string IGameEntityInteractable.UpdateInteractionText()
	{
		List<string> options = GetOptions();
		if (options.Count == 1)
		{
			return options[0];
		}
		return interactKeyword;
	}

	string[] IGameEntityInteractable.ProcessInteractionOption(string option)
	{
		if (option == null)
		{
			return null;
		}
		option = option.ToLower();

		List<string> options = GetOptions();
		if (option == interactKeyword)
		{
			return options.Count > 0 ? options.ToArray() : null;
		}
		// An option no longer on offer, such as clues examined since the tag was drawn, does nothing.
		if (!options.Contains(option))
		{
			return null;
		}

		DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut) || deadnaut.IsDead)
		{
			return null;
		}

		// An agent that can't receive orders gets its disconnect icon flashed and no activities are
		// queued.
		if (!GlitchManager.CanDeadnautReceiveOrders(deadnaut))
		{
			AgentDisconnectUISpecialEffect disconnectUI = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
			if (disconnectUI != null)
			{
				disconnectUI.FlashDisconnectIcon();
			}
			return null;
		}

		Point accessPoint;
		if (!GetAccessPoint(deadnaut, out accessPoint))
		{
			// Can't find an accessible point next to the artifact
			return null;
		}

		switch (option)
		{
			case investigateKeyword:
			case downloadKeyword:
				{
					// The agent walks next to the artifact first and then examines it.
					MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(accessPoint), false);
					InvestigateClueActivity investigateActivity = new InvestigateClueActivity(this, option == downloadKeyword);
					deadnaut.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
					deadnaut.Activities.Add(investigateActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
					break;
				}
			case hackKeyword:
				{
					// The hack starts once the agent stands next to the console.
					MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(accessPoint), false);
					InitiateHackActivity hackActivity = new InitiateHackActivity(this);
					deadnaut.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
					deadnaut.Activities.Add(hackActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
					break;
				}
			case coverKeyword:
				{
					(this as IGameEntityInteractable).DefaultInteraction.Apply(deadnaut, accessPoint);
					break;
				}
		}

		deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED);
		return null;
	}

	Type[] IGameEntityInteractable.GetValidGameStates()
	{
		if (validGameStates == null)
		{
			validGameStates = new Type[] { typeof(MapGameState) };
		}
		return validGameStates;
	}

	void IGameEntityInteractable.OnInteractionMouseOver() { }
	void IGameEntityInteractable.OnInteractionMouseExit() { }

	bool IGameEntityInteractable.CheckInteractionVisibility()
	{
		if (GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
		{
			return false;
		}
		// On the map, the tag shows only when the artifact's partition is the active, previous
		// active or revealed partition.
		PartitionGameEntity partition = OccupiedPartition;
		if (GameStateManager.IsGameStateActive<MapGameState>() && GameEntityInteractionsRenderer.ActivePartition != partition && GameEntityInteractionsRenderer.PreviousActivePartition != partition && GameEntityInteractionsRenderer.RevealedPartition != partition)
		{
			return false;
		}
		return SeenState == GameEntity.SeenStates.Full;
	}
	#endregion

	#region IGameEntityInvestigateable
	bool IGameEntityInvestigateable.HasClue
	{
		get
		{
			ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
			// A missing model counts as having no clue rather than throwing.
			return model != null && model.GetClues().Count > 0;
		}
	}

	bool IGameEntityInvestigateable.IsInvestigated
	{
		get { return investigated; }
	}

	ArtifactGameModel IGameEntityInvestigateable.Model
	{
		get { return GetGameModel<ArtifactGameModel>(); }
	}

	Vector3 IGameEntityInvestigateable.Position
	{
		get { return transform.position; }
	}

	void IGameEntityInvestigateable.CluesFound()
	{
		investigated = true;
		// The tag goes once nothing is left to do with the artifact.
		if (GetOptions().Count == 0)
		{
			TagViewControl.UntagGameObject(gameObject);
		}
	}
	#endregion

	#region IGameEntityPathCollider
	/// <summary>
	/// Placed furniture blocks its point; the hatch, with no model, and flat artifacts do not.
	/// </summary>
	bool IGameEntityPathCollider.IsCollidable
	{
		get
		{
			ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
			return model != null && model.Profile != ArtifactTemplateManager.FurnitureProfiles.NONE;
		}
	}

	bool IGameEntityPathCollider.IsStatic
	{
		get { return true; }
	}

	/// <summary>
	/// Before a location loads there is no model grid, so Point.Empty is reported.
	/// </summary>
	Point IGameEntityPathCollider.Position
	{
		get { return LocationGameEntity.IsLocationLoaded ? ModelPosition : Point.Empty; }
	}
	#endregion
}
