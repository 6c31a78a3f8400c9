/*
 * Keeps a short per-agent memory that runs alongside other activities without blocking and never
 * finishes on its own. While the agent is moving, it records the doors whose cell the agent stands
 * on. Each update, it also drops an intended combat target that is no longer valid. Outside drags,
 * it resets the agent's attack reaction rule to ShootFirst.
 */
using System.Collections.Generic;
using Combat;
using UnityEngine;

public class MemoryActivity : Activity<AgentGameEntity>
{
    public MemoryActivity()
    {
    }

    public DoorGameEntity[] GetPassedDoors()
    {
        // Queue order is kept, so the array lists the older door first.
        return this.lastPassedDoors.ToArray();
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        bool isMoving = list.IsPerformingActivity<MoveActivity>();
            if (isMoving)
            {
                Point agentPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(activityTarget.transform.position);
                IEnumerable<GameEntity> doors = EntityManager.GetEntitiesOfType(typeof(DoorGameEntity));
                foreach (GameEntity gameEntity in doors)
                {
                    Point doorPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(gameEntity.transform.position);
                    if (agentPoint == doorPoint)
                    {
                        // lastDoor stops one door from being added again on every update while the
                        // agent stands in its cell. Crossing doors A, B then C leaves [B, C].
                        if (gameEntity != this.lastDoor)
                        {
                            if (this.lastPassedDoors.Count == doorMemoryLimit)
                            {
                                this.lastPassedDoors.Dequeue();
                            }
                            this.lastDoor = (DoorGameEntity)gameEntity;
                            this.lastPassedDoors.Enqueue(this.lastDoor);
                            // Only one door is recorded per update, even if several share the
                            // agent's cell.
                            break;
                        }
                    }
                }
            }
            if (this.IntendedCombatTarget != null && !this.IntendedCombatTarget.IsValidTarget)
            {
                this.IntendedCombatTarget = null;
            }
            // The reaction rule is left unchanged only while the agent is dragging; at any other
            // time it is reset on every update.
            if (!list.IsPerformingActivity<DragTargetActivity>())
            {
                (activityTarget as ICombatAttacker).CurrentAttackReactionRule = AttackerReactionRules.ShootFirst;
            }
            return false;
    }

    private const int doorMemoryLimit = 2;

    private Queue<DoorGameEntity> lastPassedDoors = new Queue<DoorGameEntity>();

    private DoorGameEntity lastDoor;

    public ICombatTarget IntendedCombatTarget;
}
