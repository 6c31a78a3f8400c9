/*
 * Makes a one-shot check: if the agent can see the given enemy, an AttackActivity on that enemy is
 * queued in lane 0 under UniqueAndOverwrite; the activity then ends.
 */
using UnityEngine;

public class EngageEnemyActivity : Activity<AgentGameEntity>
{
    private EnemyAgentGameEntity enemyToEngage;

    public EngageEnemyActivity(EnemyAgentGameEntity enemy)
    {
        enemyToEngage = enemy;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 0.05f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (activityTarget.CanSeeGameEntity(enemyToEngage))
        {
            AttackActivity attack = new AttackActivity(enemyToEngage);
            list.Add(attack, lane: 0, addRule: ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }
        // Ends after its first update whether or not the enemy was seen, so it never waits for
        // sight.
        return true;
    }
}
