/// <summary>
/// Data holder for one culture trait: id, category, name, description and themed word generator.
/// </summary>
public class CultureAspect
{
    public int id;

    public CultureManager.AgentCultureAspects aspectType;

    public string name;

    public string desc;

    public TextGenerator.ThemedWords WordGenerator { get; set; }
}
