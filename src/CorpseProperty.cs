/// <summary>
/// Accepts only templates flagged as corpses and keeps that template; referenceAgent is not set
/// here.
/// </summary>
public class CorpseProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public AgentGameModel referenceAgent { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (!template.isCorpse)
		{
			return false;
		}
		this.template = template;
		return true;
	}
}
