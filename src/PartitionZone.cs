/// <summary>
/// Record of one plan zone, including the symbol that stands for it in text plans.
/// </summary>
public class PartitionZone
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public string symbol { get; set; }

    public PlacesTemplateManager.PartitionZones zoneType { get; set; }
}
