/// <summary>
/// The goals a mission can set; each has a line in Mission.GoalDescription.
/// </summary>
public enum MissionGoalTypes
{
	ENTER_ROOMS,
	KILL_ALL_PORTALS,
	KILL_ALL_ARTIFACTS,
	INVESTIGATE_ALL,
	KILL_THREATS,
	KILL_SPECIFIC,
	ACCUMULATE_KNOWLEDGE,
	RECOVER_LOG,
	PURIFY
}
