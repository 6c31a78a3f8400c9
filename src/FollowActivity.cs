/*
 * Keeps an agent trailing another by reissuing lane-0 MoveActivity orders toward the target's
 * current position. OnStart records the follower, turns any duration into an absolute deadline and
 * issues the first move; each update then either re-targets the move when farther than 0.25 units
 * or cancels movement when close. Ending and removal both clear MoveActivity entries from the
 * list.
 */
using UnityEngine;

public class FollowActivity : Activity<AgentGameEntity>
{
    private AgentGameEntity follower;
    private AgentGameEntity target;
    /// <summary>
    /// -1 means no time limit; any other value is a length added to the start time.
    /// </summary>
    private float duration = -1f;

    public FollowActivity(AgentGameEntity agentToFollow, float followDuration = -1f)
    {
        target = agentToFollow;
        duration = followDuration;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.2f;
        startDelay = 0f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(duration != -1f)
        {
            // Turns the relative length into a deadline: a duration of 5 started at time 10 ends
            // the follow once time reaches 15.
            duration = time + duration;
        }

        follower = activityTarget;

        MoveActivity move = new MoveActivity(target.transform.position, false, 1f, false);
        list.Add(move, lane: 0, addRule: ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(duration != -1f && time >= duration)
        {
            return true;
        }

        if(target == null || follower == null)
        {
            return true;
        }

        Vector3 targetPosition = target.transform.position;
        Vector3 currentPosition = follower.transform.position;
        float distance = Vector3.Distance(currentPosition, targetPosition);
        if (distance > 0.25f)
        {
            MoveActivity move = new MoveActivity(targetPosition, false, 1f, false);
            list.Add(move, lane: 0, addRule: ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }
        else
        {
            // Within 0.25 units the follower stops instead of nudging onto the target.
            list.RemoveAllActivitiesOfType<MoveActivity>();
        }

        return false;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        OnRemove(list, activityTarget);
    }

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        list.RemoveAllActivitiesOfType<MoveActivity>();
    }
}
