/*
 * Lets a deadnaut fire a sensor ping at a point picked with the cursor. CanDeadnautPing gates
 * entry: the deadnaut must exist, hold an active ping item and have power for it. While active,
 * the mode shows a free ping cursor and a range overlay. Ping plays the effect, counts it and ends
 * the mode.
 */
using System;
using UnityEngine;

public class PingInteractionMode : InteractionMode
{
    private const float rangeModifier = 0.5f;
    private DeadnautAgentGameEntity deadnaut;
    private Transform deadnautTransform;
    
    public PingInteractionMode(DeadnautAgentGameEntity pingingDeadnaut)
    {
        this.deadnaut = pingingDeadnaut;
        this.deadnautTransform = this.deadnaut.transform;
    }
    
    public void Ping()
    {
        // The effect targets wherever the interaction cursor sits at the moment Ping runs.
        Vector3 interactionCursorPosition = GameEntityInteractionsRenderer.InteractionCursorPosition;
        ArtifactGameModel artifactGameModel = this.deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
        PingSpecialEffect pingSpecialEffect = new PingSpecialEffect(interactionCursorPosition,
                                                                    this.deadnaut,
                                                                    LocationGameEntity.CurrentLocation,
                                                                    false);
        pingSpecialEffect.Play();
        // Each ping adds 1 to this deadnaut's SENSOR_PINGS stat in the current domain's tracker.
        DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this.deadnaut.GetGameModel<DeadnautAgentGameModel>(), 
                                                                              StatTracker.Stats.SENSOR_PINGS, 
                                                                              1f);
        // Clearing the mode last means a single Ping call ends ping mode.
        GameEntityInteractionsRenderer.ClearInteractionMode();
    }
    /// <summary>
    /// Returns false for a null or destroyed deadnaut, for one with no active ping item, or when
    /// UsePowerForItem refuses. Only that last case tries the NoPower sound, and only if the
    /// emitter currently allows it.
    /// </summary>
    public static bool CanDeadnautPing(DeadnautAgentGameEntity deadnaut)
    {
        if(MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
            return false;

        ArtifactGameModel artifactGameModel = deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
        if(artifactGameModel == null) return false;
        if(!deadnaut.UsePowerForItem(artifactGameModel, true))
        {
            SoundEmitter soundEmitter = deadnaut.GetComponent<SoundEmitter>();
            if(soundEmitter.CanPlaySound("NoPower"))
            {
                soundEmitter.PlaySound("NoPower", 0.0f, 0.5f, CameraManager.Camera.transform, false);
            }
            return false;
        }
        return true;
    }
    public override void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour)
    {
        cursor = GameEntityInteractionsRenderer.Cursors.Ping;
        cursorBehaviour = GameEntityInteractionsRenderer.CursorBehaviours.Free;
    }
    public override void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider)
    {
        ArtifactGameModel pinger = this.deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
        // The overlay radius is a quarter of the item's range, rangeModifier 0.5 times a further
        // 0.5: a range of 20 shows as 5. The item is captured once here, but its range is re-read
        // on each call.
        rangeProvider = () => pinger.GetRange(true) * rangeModifier * 0.5f;
        // The origin follows the deadnaut's live position, flattened to height 0.
        overlayOriginProvider = () => new Vector3(this.deadnaut.transform.position.x, 0f, this.deadnaut.transform.position.z);
    }
}
