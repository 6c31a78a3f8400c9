/// <summary>
/// Plain data holder for a crew branch's id, name, description and layout progression.
/// </summary>
public class CrewBranch
{
    public int id { get; set; }

    public string name { get; set; }

    public string desc { get; set; }

    public int layoutProgression { get; set; }
}
