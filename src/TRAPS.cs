/// <summary>
/// Traps a mission can set off through its trap triggers.
/// </summary>
public enum TRAPS
{
	SUBSPACE,
	ALARM,
	AMBUSH,
	DARKNESS,
	SECURITY_OVERDRIVE,
	LOCKDOWN,
	POWER_DRAIN,
	SELF_DESTRUCT
}
