/// <summary>
/// Data record tying a motility type to id, name and description.
/// </summary>
public class Motility
{
	public int id;

	public CharacteristicsManager.AgentMotilities type
	{
		get;
		set;
	}
	public string name
	{
		get;
		set;
	}
	public string desc
	{
		get;
		set;
	}
	public Motility()
	{
	}
}
