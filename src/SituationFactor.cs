/// <summary>
/// Data record tying a situation factor type to name, description and id.
/// </summary>
public class SituationFactor
{
	public AgentManager.SituationFactors type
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
	public int id
	{
		get;
		set;
	}
	public SituationFactor()
	{
	}
}
