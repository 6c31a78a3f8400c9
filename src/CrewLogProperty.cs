/// <summary>
/// Accepts a template when its name contains "crew" in any letter case and stores it; CrewLog is
/// not set here.
/// </summary>
public class CrewLogProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public CrewLog CrewLog { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.name.ToLower().Contains("crew"))
		{
			this.template = template;
			return true;
		}
		return false;
	}
}
