/*
 * A one-shot manual ranged attack mode. It shows an attack cursor that moves freely within a range
 * overlay around the crew member, and Attack fires a projectile at the cursor and then ends the
 * mode. A static per-crew cooldown links Attack to CanDeadnautFire.
 */
using UnityEngine;
using System.Collections.Generic;

public class ManualRangeAttackInteractionMode : InteractionMode
{
    /// <summary>
    /// The cooldown table is shared by every instance and keyed by crew member; each value is the
    /// game time at which that member may fire again.
    /// </summary>
    private static Dictionary<DeadnautAgentGameEntity, float> attackDelay = new Dictionary<DeadnautAgentGameEntity, float>();

    /// <summary>
    /// The visual range is multiplied by this: a visual range of 4 gives an overlay range of 11, so
    /// the cursor is kept within 5.5 units.
    /// </summary>
    private const float rangeModifier = 2.75f;

    /// <summary>
    /// Returns false for a destroyed or null member, for a member with no attack item, and for a
    /// member failing the power check (with a NoPower sound when allowed). Otherwise it returns
    /// true when no cooldown is recorded or once game time reaches the recorded one.
    /// </summary>
    public static bool CanDeadnautFire(DeadnautAgentGameEntity deadnaut)
    {
        if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
        {
            return false;
        }

        ArtifactGameModel artifactGameModel = deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);

        if(artifactGameModel == null)
        {
            return false;
        }

        // can the deadnaut attack? Report back if needed
        if (!deadnaut.UsePowerForItem(artifactGameModel, true))
        {
            SoundEmitter soundEmitter = deadnaut.GetComponent<SoundEmitter>();
            if (soundEmitter.CanPlaySound("NoPower"))
            {
                soundEmitter.PlaySound("NoPower", 0f, 0.5f, CameraManager.Camera.transform, false);
            }
            return false;
        }

        float delay = 0f;
        if (!attackDelay.TryGetValue(deadnaut, out delay))
        {
            return true;
        }
        if (TimeManager.Time >= delay)
        {
            return true;
        }

        return false;
    }

    private DeadnautAgentGameEntity deadnaut;
    private Transform deadnautTransform;

    public ManualRangeAttackInteractionMode(DeadnautAgentGameEntity attackingDeadnaut)
    {
        deadnaut = attackingDeadnaut;
        deadnautTransform = deadnaut.transform;
    }

    public void Attack()
    {
        Vector3 targetPosition = GameEntityInteractionsRenderer.InteractionCursorPosition;
        // The target is lifted to the member's height so the projectile travels level.
        targetPosition.y = deadnaut.transform.position.y;

        Vector3 direction = (targetPosition - deadnaut.transform.position).normalized;

        Combat.ICombatAttacker combatAttacker = deadnaut as Combat.ICombatAttacker;        
        Combat.Attack attack = deadnaut.CreateAttackForAgent();
        attack.SetAttackPenetrationAndDamage(deadnaut.GetDamagePenetrationsForAttack(), deadnaut.GetDamageEffectsForAttack());

        Combat.Projectile projectile = new Combat.Projectile(attack, combatAttacker, null, combatAttacker.Position, targetPosition) { OnHitAtDestination = true };
        Combat.Projectile.RegisterProjectile(projectile);

        // The old entry is removed first because Dictionary.Add throws on an existing key. Firing
        // at time 100 with BaseDelay 2 makes CanDeadnautFire true again from time 102.
        attackDelay.Remove(deadnaut);
        attackDelay.Add(deadnaut, TimeManager.Time + attack.BaseDelay);

        // The shot ends the mode, which deactivates it and resets the cursor and overlay.
        GameEntityInteractionsRenderer.ClearInteractionMode();
    }

    public override void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour)
    {
        cursor = GameEntityInteractionsRenderer.Cursors.Attack;
        // Free behaviour makes the renderer stop tracking partitions, so the cursor follows the
        // mouse anywhere within the clamped range.
        cursorBehaviour = GameEntityInteractionsRenderer.CursorBehaviours.Free;        
    }

    public override void EnableRangeOverlay(out System.Func<float> rangeProvider, out System.Func<Vector3> overlayOriginProvider)
    {
        rangeProvider = () => deadnaut.GetVisualRange() * rangeModifier;
        overlayOriginProvider = () => new Vector3(deadnaut.transform.position.x, 0f, deadnaut.transform.position.z);
    }
}
