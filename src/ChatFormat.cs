/// <summary>
/// Where a description is shown: in a deadnaut's backstory or in the library; read by name from
/// the description views.
/// </summary>
public enum ChatFormat
{
	BACKSTORY,
	LIBRARY
}
