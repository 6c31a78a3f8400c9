/*
 * Makes a clicked waypoint the active mission, using the index given earlier through
 * SetWaypointIndex.
 */
using UnityEngine;

public class CampaignWaypointClick : ViewControlInputHandler
{
	private int waypointIndex;

	public void SetWaypointIndex(int index)
	{
		waypointIndex = index;
	}
	
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		// Any mouse button counts, and the index stays 0 until it is set.
		LibraryWorldControl.ActiveMissionIndex = waypointIndex;
		
		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
