/*
 * Wraps another activity as an order that waits until Execute is called and its optional condition
 * holds, then adds that activity to lane 0 of the list and stays alive until it finishes. A
 * movement order ends itself and clears lane 2 if a different move is already performing.
 */
using System;
using UnityEngine;

public class AgentOrderActivity : Activity<AgentGameEntity>
{
    private Activity<AgentGameEntity> activityToStart;
    private System.Func<bool> waitCondition;

    private int priority;
    private Vector3 target;
    private string orderName;

    private bool execute = false;
    private bool executed = false;

    /// <summary>
    /// A null waitForCondition is replaced with one that always returns true, so the first call to
    /// Execute arms the order.
    /// </summary>
    public AgentOrderActivity(Activity<AgentGameEntity> orderActivity, string name, Vector3 targetPosition, System.Func<bool> waitForCondition = null)
    {
        this.activityToStart = orderActivity;
        this.orderName = name;
        this.target = targetPosition;

        if (waitForCondition == null)
        {
            this.waitCondition = () => { return true; };
        }
        else
        {
            this.waitCondition = waitForCondition;
        }
    }

    public Activity<AgentGameEntity> ActivityToStart
    { get { return this.activityToStart; } }

    public Vector3 Position
    { get { return this.target; } }

    public string OrderName
    { get { return this.orderName; } }

    public bool HasExecuted
    { get { return executed; } }

    /// <summary>
    /// Arms the order only if the condition is true at call time; a caller that gets false must
    /// call again later, and calls after the activity has been added do nothing.
    /// </summary>
    public void Execute()
    {
        if (this.executed) return;

        if (this.waitCondition())
            this.execute = true;
    }

    public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
        blocking = false;
        delay = 0.05f;
        startDelay = 0f;
    }

    public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        MoveActivity moveUnderway = list.GetPerformingActivity<MoveActivity>(-1);

        // Trying to move while another movement order is underway - cancel the move.
        if (moveUnderway != null && this.activityToStart is MoveActivity && moveUnderway != this.activityToStart)
        {
            list.ClearLane(2);
            return true;
        }

        if (this.executed)
        {
            if (this.activityToStart.HasFinished) return true;
        }
        else if (this.execute)
        {
            // The activity is added once with UniqueAndOverwrite; setting executed then switches
            // OnUpdate to watching HasFinished instead.
            list.Add(this.activityToStart, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
            this.executed = true;
        }

        return false;
    }
}
