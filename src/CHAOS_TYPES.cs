/// <summary>
/// The kinds of chaos event; ChaosManager.TryTrigger tries each in this order.
/// </summary>
public enum CHAOS_TYPES
{
	FLAW,
	REL_EVENT,
	TRAP
}
