/// <summary>
/// Accepts only templates flagged as trinkets and keeps that template.
/// </summary>
public class TrinketProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (!template.isTrinket)
		{
			return false;
		}
		this.template = template;
		return true;
	}
}
