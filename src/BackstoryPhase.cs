/// <summary>
/// An age band [minAge, maxAge) with a cost and yearsAdded, keying a character's recorded backstory
/// options.
/// </summary>
public class BackstoryPhase
{
    public int phaseId { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public int cost { get; set; }
    public int minAge { get; set; }
    public int maxAge { get; set; }
    public int yearsAdded { get; set; }
}
