/// <summary>
/// Pairs two opposing culture aspects, low and high, as one named, typed culture dimension.
/// </summary>
public class CultureDimension
{
    public int id;

    public CultureManager.AgentCultureDimensions dimensionType;

    public string name;

    public CultureAspect lowAspect { get; set; }

    public CultureAspect highAspect { get; set; }
}
