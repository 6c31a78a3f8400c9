/*
 * Defines interactions that an agent applies to a target entity. The generic base constructor asks
 * the subclass for a texture name and loads that texture from Resources under Textures, using a
 * per-type static cache. SetInteractor stores the target, and IInteraction.Apply forwards it with
 * the chosen position to ApplyInteraction. The close-door interaction queues a move to the
 * interaction point and a close-door activity.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CloseDoorGameEntityInteraction : GameEntityInteraction<DoorGameEntity>
{
	public override void OnInitialisation(out string interactionTextureName)
	{
		interactionTextureName = "closedoor";
	}
	
	public override void ApplyInteraction(AgentGameEntity agent, DoorGameEntity interactor, UnityEngine.Point interactionPoint)
	{
		DoorUserInterfaceObject userInterfaceObject = interactor.GetUserInterfaceObject<DoorUserInterfaceObject>();
		// Does nothing unless the door is open and its UI is not mid-animation.
		if (interactor.DoorState == DoorGameEntity.DoorStates.Open && !userInterfaceObject.IsAnimating)
		{
			// The model point is converted to world space through the current location.
			MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(interactionPoint), false, 1f, false);
			CloseDoorActivity activity = new CloseDoorActivity(interactor);
			agent.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
			agent.Activities.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
		}
	}
}

public abstract class GameEntityInteraction<T> : IInteraction where T : GameEntity
{
	private T interactorEntity;

	public abstract void OnInitialisation(out string interactionTextureName);

	public abstract void ApplyInteraction(AgentGameEntity agent, T interactor, UnityEngine.Point interactionPoint);

    /// <summary>
    /// Calls the abstract OnInitialisation before any subclass constructor body runs, so overrides
    /// must not depend on subclass fields.
    /// </summary>
    public GameEntityInteraction()
    {
        string textureName;
		this.OnInitialisation(out textureName);

		// An empty or null name skips loading and leaves the texture null.
		if (!string.IsNullOrEmpty(textureName) && 
		    !GameEntityInteraction<T>.interactionTextureCache.TryGetValue(textureName, out this.interactionTexture))
		{
			this.interactionTexture = Resources.Load<Texture2D>("Textures/" + textureName);
			GameEntityInteraction<T>.interactionTextureCache.Add(textureName, this.interactionTexture);
			if (this.interactionTexture == null)
			{
				throw new Exception("Interaction texture does not exist: " + textureName);
			}
		}
    }

	/// <summary>
	/// Static fields in a generic class are separate per closed type, so each T has its own cache;
	/// keys compare by ordinal, so names are case-sensitive.
	/// </summary>
	private static Dictionary<string, Texture2D> interactionTextureCache = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

	public void SetInteractor(T interactor)
	{
		this.interactorEntity = interactor;
	}

	public Texture2D InteractionTexture
	{
		get
		{
			return this.interactionTexture;
		}
	}

	private Texture2D interactionTexture;
	
	/// <summary>
	/// Passes whatever SetInteractor last stored, which is null if it was never called.
	/// </summary>
	void IInteraction.Apply(AgentGameEntity agent, UnityEngine.Point validPosition)
	{
		this.ApplyInteraction(agent, this.interactorEntity, validPosition);
	}
}

public class GameEntityInteractionsProcessor : MonoBehaviourBase
{
}
