/*
 * Has an agent open a door, hacking it first if it is locked. OnStart either switches an unlocked
 * door, showing a Deadnaut a progress ring, or sets a hack time of at least 0.1 on a locked one.
 * OnUpdate counts that time down, unlocks and opens the door once the hack is over, and finishes
 * when the door is open. Removing the activity mid-hack cancels the hack.
 */
using UnityEngine;

public class OpenDoorActivity : Activity<AgentGameEntity>
{
	public OpenDoorActivity(DoorGameEntity targetDoor)
	{
		this.door = targetDoor;
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0f;
		startDelay = 0f;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		DoorUserInterfaceObject doorUserInterfaceObject = this.door.GetComponent<DoorUserInterfaceObject>();
		// Nothing is started when the door is already open, animating or being hacked; OnUpdate
		// then only waits for it to be Open.
		if (this.door.DoorState == DoorGameEntity.DoorStates.Closed && !doorUserInterfaceObject.IsAnimating && !this.door.IsBeingManuallyHacked)
		{
			if (!this.door.IsLocked)
			{
				DeadnautAgentGameEntity deadnautAgentGameEntity = activityTarget as DeadnautAgentGameEntity;
				if (deadnautAgentGameEntity != null)
				{
					// The ring lasts the door animation time plus 0.15, covering the whole
					// opening.
					deadnautAgentGameEntity.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().ShowRingProgressBarForSeconds(doorUserInterfaceObject.DoorTime + 0.15f);
					this.door.SetInteractingDeadnaut(deadnautAgentGameEntity);
				}
				doorUserInterfaceObject.SwitchDoorState(false);
			}
			else
			{
				float hackTime = NetworkNodeGameEntity.CalculateHackChallengeStartingTime(this.door, activityTarget as DeadnautAgentGameEntity);
				this.door.SetUnlockTime(Mathf.Max(0.1f, hackTime));
			}
		}
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Read before this update can unlock the door, so a locked door that is Open on the same
		// update is counted in DOORS_HACKED.
		bool isLocked = this.door.IsLocked;
		// previousTickTime is 0 before the first update, so that update only records the time and
		// never subtracts a bogus interval.
		if (this.door.IsBeingManuallyHacked && this.previousTickTime > 0f)
		{
			float unlockTime = this.door.UnlockTime;
			// Counts down by the game time between updates and clamps at 0, so the stored time
			// never goes negative.
			unlockTime = Mathf.Max(0f, unlockTime - (time - this.previousTickTime));
			this.door.SetUnlockTime(unlockTime);
			if (!this.door.IsBeingManuallyHacked)
			{
				this.door.ManuallyUnlockDoor();
				this.door.GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState(false);
				if (activityTarget is DeadnautAgentGameEntity)
				{
					this.door.SetLastInteractionTimestamp(time);
				}
			}
		}
		this.previousTickTime = time;
		if (this.door.DoorState == DoorGameEntity.DoorStates.Open)
		{
			if (activityTarget is DeadnautAgentGameEntity)
			{
				this.door.SetLastInteractionTimestamp(time);
				if (isLocked)
				{
					DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(activityTarget.GetGameModel<AgentGameModel>(), StatTracker.Stats.DOORS_HACKED, 1f);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Zeroes the unlock time if removed mid-hack, so the hack is not left hanging on the door.
	/// </summary>
	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		if (this.door.IsBeingManuallyHacked)
		{
			this.door.SetUnlockTime(0f);
		}
	}

	private DoorGameEntity door;

	private float previousTickTime;
}
