/// <summary>
/// How well a group of deadnauts gets on, from their average relationship.
/// </summary>
public enum REL_STATUS
{
	LOW,
	MED,
	HIGH
}
