/// <summary>
/// Deadnaut skills; read by name from vwSkillsAndAttributes.
/// </summary>
public enum Skills
{
	INVESTIGATION,
	COMBAT,
	PROTECTION,
	DETECTION,
	INTUITION,
	STEALTH,
	HACKING,
	COHESION
}
