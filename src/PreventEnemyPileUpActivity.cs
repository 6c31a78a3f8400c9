using System.Linq;
using UnityEngine;
using Combat;

/// <summary>
/// Keeps idle enemies with a live target from standing on the same spot as another enemy.
/// </summary>
public class PreventEnemyPileUpActivity : Activity<AgentGameEntity>
{
    public PreventEnemyPileUpActivity() : base()
    {

    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // If agent is moving, ignore.
        if (activityTarget.IsMoving)
        {
            return false;
        }

        var activityTargetAsAttacker = activityTarget as ICombatAttacker;

        // If the agent has a direct target, move them so they're NOT in the same position as another agent.
        // This is so two melee combat agents don't end up hitting the same target at the same time.
        if (activityTargetAsAttacker.GetCurrentTarget(out ICombatTarget target))
        {
            if (target.IsValidTarget)
            {
                // Only stationary enemies within 0.1 units count as stacked; moving ones may still
                // be passing through.
                var agentExists = EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>().Any(x => x != activityTarget && Vector3.Distance(x.transform.position, activityTarget.transform.position) <= 0.1f && !(x as AgentGameEntity).IsMoving);

                if (agentExists)
                {
                    var adjacentAvailablePosition = Vector3.zero;
                    if (GetClosestMeleeCombatPositionsAroundTarget(activityTargetAsAttacker, target, out adjacentAvailablePosition))
                    {
                        var move = new MoveActivity(adjacentAvailablePosition, true, 1f, true);
                        list.Add(move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Picks the free spot nearest the attacker on a 0.125-unit ring around the target, at
    /// 30-degree steps.
    /// </summary>
    private bool GetClosestMeleeCombatPositionsAroundTarget(ICombatAttacker attacker, ICombatTarget target, out Vector3 position)
    {
        position = Vector3.zero;
        using (var availablePoints = new PooledList<Vector3>()) 
        {
            for (int i = 1; i <= 12; i++)
            {
                var angleDegrees = i * 30f;
                var initialPosition = target.Position;
                // A zero vector has no direction to rotate or normalise, so a tiny offset stands
                // in to keep the ring shape.
                if (initialPosition == Vector3.zero)
                {
                    initialPosition = new Vector3(0.001f, 0, 0.001f);
                }
                // Rotating the target's own position vector gives twelve directions spaced 30
                // degrees apart, e.g. i = 3 is 90 degrees.
                var rotatedPosition = Quaternion.AngleAxis(angleDegrees, Vector3.up) * initialPosition;
                var normalizedPosition = rotatedPosition.normalized;
                normalizedPosition = target.Position + normalizedPosition * 0.125f;
                // Keeps the candidate on the target's floor height.
                normalizedPosition.y = target.Position.y;

                // Check location's current blocked status (no models, doors, etc.).
                if (!LocationGameEntity.CurrentLocation.IsPositionBlocked(normalizedPosition))
                {
                    availablePoints.Add(normalizedPosition);
                }

                Debug.DrawLine(target.Position, normalizedPosition, Color.magenta, 30f);
            }

            // Check each enemy agent's position and remove from the list any overlaps.
            var enemies = EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>();
            // Only stationary enemies within 1 unit of the target can occupy ring points, so
            // others are skipped.
            foreach (EnemyAgentGameEntity enemy in enemies)
            {
                // List is now empty.
                if (availablePoints.Count == 0)
                {
                    return false;
                }

                // Ignore ourselves or the enemy.
                if (enemy == attacker || enemy == target)
                {
                    continue;
                }

                // Ignore enemy's currently moving.
                if (enemy.IsMoving)
                {
                    continue;
                }

                // If the enemy is more than 1 unit away from the target, ignore.
                if (Vector3.Distance(target.Position, enemy.transform.position) > 1f)
                {
                    continue;
                }

                // Check available points against enemies.
                for (int i = availablePoints.Count - 1; i >= 0; i--)
                {
                    if (Vector3.Distance(availablePoints[i], enemy.transform.position) <= 0.1f)
                    {
                        availablePoints.RemoveAt(i);
                    }
                }
            }

            if (availablePoints.Count == 0)
            {
                // If still no available points, return now.
                return false;
            }
            else 
            {
                if ((attacker as GameEntity) == null)
                {
                    return false;
                }
                position = availablePoints.OrderBy(x => Vector3.Distance(x, attacker.Position)).First();

                return true;
            }   
        }
    }
}
