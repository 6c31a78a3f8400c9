/// <summary>
/// The states a hackable component can be switched between; read by name from
/// vwTemplateComponentsHackStates. NOT_HACKABLE comes first, so a component with no hack state row
/// keeps it as its default and is passed over by the hack state lookups.
/// </summary>
public enum HackableStates
{
	NOT_HACKABLE,
	OPEN,
	CLOSED,
	SECURED_CLOSED_NONDIRECT,
	FRIENDLY,
	NOT_FRIENDLY,
	BOOST_POWER
}
