/*
 * Makes a Deadnaut's interface play a passive ping, with delay 2 and a random 0–1 start delay so
 * agents fall out of step; it never finishes itself.
 */
using System;

public class PassivePingActivity : Activity<AgentGameEntity>
{
	public PassivePingActivity()
	{
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 2f;
		startDelay = UnityEngine.Random.Range(0f, 1f);
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		DeadnautAgentUserInterfaceObject userInterfaceObject = activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
		userInterfaceObject.DoPassivePing();
		return false;
	}
}
