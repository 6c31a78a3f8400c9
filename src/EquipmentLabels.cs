/// <summary>
/// What kind of equipment an artifact is, used to describe and show it; read by name from
/// vwTemplateArtifactEquipmentLabels and stored by name in session_artifacts.
/// </summary>
public enum EquipmentLabels
{
	PISTOL,
	KNIFE,
	AXE,
	SCATTER,
	SMALL_RIFLE,
	SMALL_BEAM,
	SMALL_BLASTER,
	LG_RIFLE,
	LG_BEAM,
	LG_BLASTER,
	WPN_SUIT,
	SHIELD_SUIT,
	SENS_SUIT,
	TECH_SUIT,
	ACTIVE_SHIELD,
	PASSIVE_SHIELD,
	ACTIVE_SENSOR,
	PASSIVE_SENSOR,
	STIM
}
