/// <summary>
/// The ways a campaign's threat spreads; read by name from vwTemplateCampaignStoriesVectors.
/// </summary>
public enum ThreatVectors
{
	ARTIFACTS,
	PORTAL,
	PATHOGEN,
	INVASION
}
