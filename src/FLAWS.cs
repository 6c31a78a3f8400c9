/// <summary>
/// Backstory flaws that the chaos manager can trigger on a mission; read by name from
/// vwTemplateBackstoryFlaws.
/// </summary>
public enum FLAWS
{
	ATTENTION_SEEKER,
	BAD_VIBES,
	MEMORY_LAPSE,
	PORCELAIN,
	SELECTIVE_DEAFNESS,
	SHORT_CIRCUIT,
	SIGNAL_TO_NOISE,
	SIPHON,
	STIMULATED,
	SUSPICION
}
