using System.Collections.Generic;


public class PartitionTemplate : ModelTemplate
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public PlacesTemplateManager.PartitionTypes partitionType { get; set; }
    public bool important { get; set; }
    public int layoutId { get; set; }
    public string layoutName { get; set; } // only used to identify the layout in thd DB.
    public int width { get; set; } // layout width. Useful when trying to calculate placement for creating corridors and junctions
    public int height { get; set; }

    /// <summary>
    /// Each array is indexed 0 for the minimum and 1 for the maximum.
    /// </summary>
    public Dictionary<ArtifactTemplate, int[]> artifactsMinMax = new Dictionary<ArtifactTemplate, int[]>(); // index 0 = min, index 1 = max

    public Dictionary<CrewBranch, int> crewBranchWeight = new Dictionary<CrewBranch, int>(); // A weight for crew branch.
}
