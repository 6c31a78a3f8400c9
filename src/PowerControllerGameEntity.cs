/*
 * Models a power controller that sits in a location partition. The first time the player sights
 * it, it reads the artifact model to decide whether it starts damaged, and that damaged/repaired
 * state then gates the menu options, hack-mode visibility and the reported power level. Choosing
 * "power" opens an increase/decrease/repair submenu. In map-hacking mode a choice starts a hack,
 * and the boost direction is stored for OnSuccessfulHack. Otherwise the selected agent is ordered
 * to walk to the controller, and a callback later changes the partition's core power or repairs
 * the artifact.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class PowerControllerGameEntity : GameEntity, IGameEntityHackable, IGameEntityInteractable, IGameEntityPowered
{
    /// <summary>
    /// Serialized default only; OnFirstSightingByPlayer overwrites it from the artifact model on
    /// the first sighting.
    /// </summary>
    [SerializeField]
    private bool isDamaged = false;
    /// <summary>
    /// Property which returns true if the power controller is damaged (and therefore broken).
    /// </summary>
    public bool IsDamaged
    {
        get
        {
            return this.isDamaged;
        }
    }

    [SerializeField]
    private bool isRepaired = false;
    /// <summary>
    /// Property which returns true if the power controller is damaged, but repaired.
    /// </summary>
    public bool IsRepaired
    {
        get
        {
            return this.isRepaired;
        }
    }

    private const string powerKeyword = "power";
    private const string boostPowerKeyword = "increase";
    private const string reducePowerKeyword = "decrease";
    private const string repairKeyword = "repair";

    /// <summary>
    /// Guards the damage check so it runs once; later sightings keep the state, so a completed
    /// repair is not undone.
    /// </summary>
    private bool isRepairStateSet = false;

    /// <summary>
    /// When set, OnUpdate consumes it once and stretches the controller's partition as a visual
    /// marker.
    /// </summary>
    public bool showReferencePartition = false;

    /// <summary>
    /// Reveals the user interface object on every call; only the damaged/repaired state is limited
    /// to the first call.
    /// </summary>
    public override void OnFirstSightingByPlayer()
    {
        PowerControllerUserInterfaceObject controllerUserObject = this.GetUserInterfaceObject<PowerControllerUserInterfaceObject>();
        controllerUserObject.Reveal();

        // The controller may be damaged. Check the artifact's functionality level for this.
        if (!isRepairStateSet)
        {
            this.isRepairStateSet = true;
            ArtifactGameModel artifactModel = this.GetGameModel<ArtifactGameModel>();
            
            // A working controller is also flagged repaired, so isRepaired reads true for every
            // usable controller; power options, visibility and CurrentPowerLevel all depend on
            // that.
            this.isDamaged = false;
            this.isRepaired = true;
            
            // A non-functional artifact system leaves the controller damaged and unrepaired until
            // the repair callback runs.
            if (!artifactModel.IsSystemFunctional())
            {
                this.isDamaged = true;
                this.isRepaired = false;
            }
        }
    }

    #region IGameEntityInteractable Members
    bool IGameEntityInteractable.IsInteractable { get { return true; } }
    /// <summary>
    /// Returns the same "power" keyword that ProcessInteractionOption matches to open the submenu.
    /// </summary>
    string IGameEntityInteractable.UpdateInteractionText()
    {
        return PowerControllerGameEntity.powerKeyword;
    }

    /// <summary>
    /// Returns the submenu array for "power". For increase, decrease and repair it starts a hack or
    /// issues an agent order and returns null; an unmatched option also returns null.
    /// </summary>
    string[] IGameEntityInteractable.ProcessInteractionOption(string option)
    {
        bool hacking = false;
        bool repair = false;
        bool boost = false;

        // Get the core output, check if boosting or reducing
        LocationGameModel locationModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
        int corePower = LocationGameEntity.CurrentLocation.GetPowerInCore(partition);
        // Boost is offered while the core is below its maximum and reduce while it is above its
        // minimum. Example: with min 1, max 5 and core 3, both are offered; at 5 only decrease is
        // offered.
        bool isBoosted = corePower < locationModel.MaxPossibleCoreOutput;
        bool isReduced = corePower > locationModel.MinPossibleCoreOutput;

        // Decide what to do based on the option chosen
        switch (option.ToLower())
        {
            case powerKeyword:
                // The submenu needs a selected agent and no hack already running on this
                // controller; otherwise nothing is shown.
                if (!NetworkNodeGameEntity.IsGameEntityBeingHacked(this) && UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>() != null)
                {
                    PooledList<string> options = new PooledList<string>();
                    // Equivalent to !isDamaged || isRepaired: power can only be changed through a
                    // working or repaired controller.
                    if (!this.isDamaged || (this.isDamaged && this.isRepaired))
                    {
                        if (isBoosted)
                        {
                            options.Add(PowerControllerGameEntity.boostPowerKeyword);
                        }
                        if (isReduced)
                        {
                            options.Add(PowerControllerGameEntity.reducePowerKeyword);
                        }
                    }
                    // Repair is listed whenever isRepaired is false; this never happens for an
                    // undamaged controller after its first sighting.
                    if (!this.isRepaired)
                    {
                        options.Add(PowerControllerGameEntity.repairKeyword);
                    }
                    return options.ToArray();
                }
                return null;

            case PowerControllerGameEntity.boostPowerKeyword:
                // Here "hacking" just means an action was chosen; the game state below decides
                // between a hack and an agent order.
                hacking = true;
                boost = true;
                break;

            case PowerControllerGameEntity.reducePowerKeyword:
                hacking = true;
                boost = false;
                break;

            case PowerControllerGameEntity.repairKeyword:
                hacking = true;
                repair = true;
                break;
        }
        if (hacking)
        {
            bool isMapHacking = GameStateManager.IsGameStateActive<MapHackingGameState>();
            // In hacking mode the power change is deferred to OnSuccessfulHack, which reads
            // boostOnHack; repair leaves boost false.
            if (isMapHacking)
            {
                NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
                this.hackSet = true;
                this.boostOnHack = boost;
            }
            else
            {
                DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
                if (!MonoBehaviourBase.IsNullOrDestroyed(deadnaut) && !deadnaut.IsDead)
                {
                    // An agent that cannot take orders only flashes its disconnect icon, and
                    // nothing is queued.
                    if (!GlitchManager.CanDeadnautReceiveOrders(deadnaut))
                    {
                        // Trigger disconnect icon
                        AgentDisconnectUISpecialEffect disconnectUI = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
                        if (disconnectUI != null)
                        {
                            disconnectUI.FlashDisconnectIcon();
                        }
                        return null;
                    }
                    // The agent can receive orders - proceed to give orders to change power
                    MoveActivity moveActivity = new MoveActivity(this.transform.position);
                    // The move to the controller's position is queued so the agent travels there;
                    // the interaction activity below targets the same position.
                    deadnaut.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

                    // Insert a GenericInteractionActivity which when invoked will adjust the core power or repair the controller.
                    System.Action interactionCallback = () =>
                    {
                        SoundEmitter soundEmitter = this.GetComponent<SoundEmitter>();

                        if (!repair)
                        {
                            LocationGameEntity locationGameEntity = LocationGameEntity.CurrentLocation;
                            // The core power changes even when no sound can play; the sound and
                            // the agent reaction are tied together and are skipped together.
                            locationGameEntity.AdjustPowerToCore(partition, boost);

                            if (soundEmitter != null && boost && soundEmitter.CanPlaySound("PowerUp"))
                            {
                                soundEmitter.PlaySound("PowerUp", 0.0f, 0.75f);

                                if (!MonoBehaviourBase.IsNullOrDestroyed(deadnaut) && !deadnaut.IsDead)
                                {
                                    deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.POWER_CHANGE_BOOST, null);
                                }
                            }
                            else if (soundEmitter != null && !boost && soundEmitter.CanPlaySound("PowerDown"))
                            {
                                soundEmitter.PlaySound("PowerDown", 0.0f, 0.75f);

                                if (!MonoBehaviourBase.IsNullOrDestroyed(deadnaut) && !deadnaut.IsDead)
                                {
                                    deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.POWER_CHANGE_REDUCE, null);
                                }
                            }
                        }
                        else
                        {
                            ArtifactGameModel artifactGameModel = this.GetGameModel<ArtifactGameModel>();
                            // Marks the artifact system functional and sets isRepaired, while
                            // isDamaged stays true; the damaged-and-repaired pair is what
                            // re-enables the power options.
                            artifactGameModel.SetSystemFunctional(true);
                            this.isRepaired = true;

                            if (soundEmitter != null && soundEmitter.CanPlaySound("Repair"))
                            {
                                soundEmitter.PlaySound("Repair", 0.0f, 0.75f);
                            }

                            if (!MonoBehaviourBase.IsNullOrDestroyed(deadnaut) && !deadnaut.IsDead)
                            {
                                deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.POWER_REPAIR, null);
                            }
                        }
                    };
                    GenericInteractionActivity genericInteractionActivity = new GenericInteractionActivity(this, this.transform.position, interactionCallback);
                    deadnaut.Activities.Add(genericInteractionActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
                    deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Interaction is only valid on the map and in map hacking.
    /// </summary>
    System.Type[] IGameEntityInteractable.GetValidGameStates()
    {
        return new System.Type[] 
        {
            typeof(MapGameState),
            typeof(MapHackingGameState)
        };
    }

    void IGameEntityInteractable.OnInteractionMouseOver()
    {
        // In hacking mode, hovering registers this controller as the current hack target, and
        // OnInteractionMouseExit clears it.
        if (GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            NetworkNodeUserInterfaceObject.SetCurrentHackableEntity(this);
        }
    }

    void IGameEntityInteractable.OnInteractionMouseExit()
    {
        if (GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            NetworkNodeUserInterfaceObject.ClearCurrentHackableEntity();
        }
    }

    bool IGameEntityInteractable.IsCursorInteractorOnly
    {
        get
        {
            return false;
        }
    }

    IInteraction IGameEntityInteractable.DefaultInteraction
    {
        get
        {
            return null;
        }
    }

    IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
    {
        return null;
    }

    IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
    {
        return null;
    }

    /// <summary>
    /// Local-space offsets along the controller's right, up and forward axes.
    /// </summary>
    private Vector3 interactionOffsets = new Vector3(0f, 0.09f, 0.09f);
    Vector3 IGameEntityInteractable.InteractorWorldOrigin
    {
        get {
            // Rotates the local offsets into world axes but does not add transform.position, so
            // the result is an offset, not an absolute point.
            return (this.transform.right * this.interactionOffsets.x) + (this.transform.up * this.interactionOffsets.y) + (this.transform.forward * this.interactionOffsets.z);
        }
    }
    #endregion

    #region IGameEntityHackable Members
    /// <summary>
    /// Recomputes the partition from the current position, applies the direction stored when the
    /// hack began, then drops hack resistance to zero.
    /// </summary>
    void IGameEntityHackable.OnSuccessfulHack(float hackSkill)
    {
        LocationGameEntity locationGameEntity = LocationGameEntity.CurrentLocation;
        PartitionGameEntity partition = locationGameEntity.GetPartitionForWorldPosition(this.transform.position);
        locationGameEntity.AdjustPowerToCore(partition, this.boostOnHack);
        (this as IGameEntityHackable).HackResistance = 0f;
    }

    void IGameEntityHackable.OnUndoneHack() { }

    PartitionGameEntity IGameEntityHackable.OccupiedPartition
    {
        get
        {
            LocationGameEntity locationGameEntity = LocationGameEntity.CurrentLocation;
            return locationGameEntity.GetPartitionForWorldPosition(this.transform.position);
        }
    }

    bool IGameEntityHackable.UseHackPositionOverride
    {
        get
        {
            return false;
        }
    }

    Vector3 IGameEntityHackable.HackPositionOverride
    {
        get
        {
            return this.transform.position;
        }
    }

    bool IGameEntityHackable.IsHacked
    {
        get
        {
            return false;
        }
    }

    float IGameEntityHackable.HackChallengeScore
    {
        get
        {
            int challengeRating = 0;
            // The challenge rating comes from ArtifactGameEntity through an out parameter and is
            // returned as a float.
            ArtifactGameEntity.GetHackChallenge(this, out challengeRating);
            return (float)challengeRating;
        }
    }

    bool IGameEntityHackable.CanBeHacked
    {
        get
        {
            return true;
        }
    }

	bool IGameEntityInteractable.CheckInteractionVisibility() {
		if (GameStateManager.IsGameStateActive<MapHackingGameState>()) {
            // In hacking mode, only a damaged and unrepaired controller is hidden.
            if (this.isDamaged && !this.isRepaired)
            {
                return false;
            }
			return true;
		} else {
			// Outside hacking, the controller is shown only when agents can see it, and on the map
			// only when it is in the active, previously active or revealed partition.
			if(this.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible) {
				return false;
			}
			bool isMapActive = GameStateManager.IsGameStateActive<MapGameState>();
			PartitionGameEntity partitionOfEntity = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
			// On the map, the controller is hidden unless its partition matches the active,
			// previous or revealed partition in the interactions renderer.
			if(isMapActive && GameEntityInteractionsRenderer.ActivePartition != partitionOfEntity && GameEntityInteractionsRenderer.PreviousActivePartition != partitionOfEntity && GameEntityInteractionsRenderer.RevealedPartition != partitionOfEntity) {
				return false;
			}
			return true;
		}
    }

	void IGameEntityHackable.ResetHack() { }
	/// <summary>
	/// Auto-property storage; OnSuccessfulHack sets it to zero.
	/// </summary>
	float IGameEntityHackable.HackResistance { get; set; }
    #endregion

    #region IGameEntityPowered Members
    float IGameEntityPowered.CurrentPowerLevel
    {
        get
        {
            // Returns 1 when repaired and -1 otherwise, so an undamaged controller reports 1 once
            // its first sighting has set isRepaired.
            if (this.IsRepaired)
            {
                return 1.0f;
            }
            else
            {
                return -1.0f;
            }
        }
    }

    Vector3 IGameEntityPowered.PowerPointWorldOffset
    {
        get
        {
            // Same rotated offset as InteractorWorldOrigin, without the controller's position
            // added.
            return (this.transform.right * this.interactionOffsets.x) + (this.transform.up * this.interactionOffsets.y) + (this.transform.forward * this.interactionOffsets.z);
        }
    }
    #endregion

    private bool hackSet = false;
    /// <summary>
    /// Direction recorded when a hack is initiated in ProcessInteractionOption and consumed by
    /// OnSuccessfulHack.
    /// </summary>
    private bool boostOnHack = false;

    protected override void OnUpdate()
    {
        // Temporary partition highlighting
        if (this.showReferencePartition)
        {
            // Clearing the flag first makes the scale change happen once per request; the scale is
            // set to (1, 2, 1) absolutely, not multiplied.
            this.showReferencePartition = false;
            PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
            partition.transform.localScale = new Vector3(1f, 2f, 1f);
        }
    }
}
