/// <summary>
/// The level a description is written for; read by name from the description views.
/// </summary>
public enum RelativeDescriptionQualifiers
{
	LOW,
	MED,
	HIGH,
	NEG,
	POS,
	NONE,
	VARIES
}
