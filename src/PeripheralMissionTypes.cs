/// <summary>
/// Missions outside the campaign's threat; read by name, case-sensitively, from
/// vwTemplateCampaignPeripheralMissionsAndLocations.
/// </summary>
public enum PeripheralMissionTypes
{
	CARGO_DROP,
	CARGO_PICKUP,
	DISTRESS_PASSIVE,
	POD_DISCOVER
}
