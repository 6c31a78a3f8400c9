/// <summary>
/// What a hack tool is built to improve; MarketManager picks one at random when none is given.
/// </summary>
public enum HackEffects
{
	FIREWALL_STRENGTH,
	SCRAMBLE_POWER,
	TRAVEL_SPEED
}
